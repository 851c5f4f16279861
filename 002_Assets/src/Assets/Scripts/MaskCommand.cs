/*
 * Shows or hides the tutorial mask as a tutorial step, making sure the mask panel exists first and
 * calling the callback only once the panel is ready and the change is made.
 */
using System;
using static JsonSerializable;

public class MaskCommand : TutorialCommand
{
	public string target;
	public bool hide;

	public MaskCommand()
		: base()
	{
	}

	public override void Serialize(IStreamSerializer s)
	{
		s.Serialize("target", ref target);
		s.Serialize("hide", ref hide);
	}

	// no target masks the whole screen
	public override void Execute(Action callback)
	{
		UIMgr.Instance.EnsurePanel<TutorialMaskPanel>(delegate(TutorialMaskPanel panel)
		{
			if (hide)
			{
				panel.Close();
			}
			else
			{
				TutorialMaskPanel.Show(target);
			}
			// The callback runs after both showing and hiding, so the tutorial moves on either
			// way.
			callback();
		});
	}

	public override string Info()
	{
		return string.Format("{0} target={1} hide={2}", base.Info(), target, hide);
	}
}
