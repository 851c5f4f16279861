/*
 * Base for commands aimed at UI objects. The single target, if set, and each name in targets are
 * passed with DoExecute to the manager's ExecuteCommandOnRegister, and the command completes at
 * once without waiting. DoExecute applies the subclass's ExecuteFor to each GameObject it
 * receives.
 */
using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;
using static JsonSerializable;

public abstract class UITargetedCommand : TutorialCommand
{
	public string ui_target;

	public List<string> ui_targets = new List<string>();

	protected UITargetedCommand() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
		s.Serialize("target", ref ui_target);
		s.SerializeList<List<string> >( "targets", ref ui_targets );
	}

	public override void Execute(System.Action callback)
	{
		if ( ui_target != null ) {
			TutorialManager.instance.ExecuteCommandOnRegister(ui_target, DoExecute);
		}
		for ( int i = 0; i < ui_targets.Count; i++ ) {
			TutorialManager.instance.ExecuteCommandOnRegister(ui_targets[i], DoExecute);
		}
		callback();
	}

	protected virtual void DoExecute(List<GameObject> targets)
	{
		for ( int i = 0; i < targets.Count; i++ ) {
			ExecuteFor(targets[i]);
		}
	}

	public abstract void ExecuteFor( GameObject target );

	public override string Info ()
	{
		// target_count counts the single target only when set, e.g. two list names plus a target
		// gives 3.
		return string.Format("{0} target={1} target_count={2}", base.Info (), ui_target, ui_targets.Count + ( ui_target != null ? 1 : 0 ));
	}
}
