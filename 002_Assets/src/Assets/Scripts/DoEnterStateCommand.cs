using System;
using static JsonSerializable;

// on_restore_commands name it where the state's on_enter_commands run again (TutorialState.RestoreState puts them in its place)
public class DoEnterStateCommand : TutorialCommand
{
	public DoEnterStateCommand()
		: base()
	{
	}

	public override void Serialize(IStreamSerializer s)
	{
	}

	public override void Execute(Action callback)
	{
		callback();
	}
}
