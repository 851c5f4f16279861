/*
 * Runs a coroutine on the tutorial manager that polls each frame, first for a ShipBattlePanel and
 * then for its action at index to be ready, before completing.
 */
using System;
using System.Collections;
using static JsonSerializable;

public class WaitForShipBattleActionCommand : TutorialCommand {
	public int index;

	public WaitForShipBattleActionCommand() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
		s.Serialize("index", ref index);
	}

	public override void Execute( Action callback )
	{
		TutorialManager.instance.StartCoroutine(WaitForAction( callback ));
	}

	private IEnumerator WaitForAction( Action callback )
	{
		ShipBattlePanel panel = UIMgr.Instance.FindPanel<ShipBattlePanel>();
		while ( panel == null ) {
			yield return null;
			panel = UIMgr.Instance.FindPanel<ShipBattlePanel>();
		}

		while ( !panel.IsActionReady(index) ) {
			yield return null;
		}

		callback();
	}

	/// <summary>
	/// This command reports that it supports immediate execution.
	/// </summary>
	public override bool SupportsImmediateExecution()
	{
		return true;
	}
}
