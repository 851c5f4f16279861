/*
 * Runs a coroutine on the tutorial manager that waits each frame until the named panel exists and
 * is initialized. It then waits until the panel's Entered flag matches the requested operation,
 * and calls back.
 */
using System;
using System.Collections;
using static JsonSerializable;

public class WaitForPanelCommand : TutorialCommand
{
	public enum PanelOperation {
		Entered,
		Exited
	}

	public string panelName;
	public PanelOperation operation;

	public override void Serialize( IStreamSerializer s )
	{
		s.Serialize("panel", ref panelName);
		s.SerializeEnum( "operation", ref operation );
	}

	public override void Execute( Action callback )
	{
		TutorialManager.instance.StartCoroutine(WaitForPanel( callback ));
	}

	private IEnumerator WaitForPanel( Action callback )
	{
		UIPanel panel = UIMgr.Instance.FindPanelByName(panelName);
		bool shouldBeEntered = operation == PanelOperation.Entered;
		while ( panel == null || !panel.isInitialized ) {
			yield return null;
			panel = UIMgr.Instance.FindPanelByName(panelName);
		}

		// The panel is not looked up again here, so this loop watches the instance found above.
		while ( panel.Entered != shouldBeEntered ) {
			yield return null;
		}

		callback();
	}
}
