/*
 * Locks the UI quietly and sets DisputeInfoPrefab's tutorial lock, then opens the special-offer
 * layout given by name. When that layout's callback fires, it clears both locks and then signals
 * completion.
 */
using JsonFx.Json;
using UnityEngine;
using static JsonSerializable;

public class ShowStorefrontCommand : TutorialCommand
{
	public string name;

	public ShowStorefrontCommand()
		: base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
		s.Serialize("name", ref name);
	}

	public override void Execute(System.Action callback)
	{
		UIMgr.Instance.LockUIQuiet();
		DisputeInfoPrefab.isLockedForTutorial = true;
		SpecialOfferPanel.OpenLayout( name, 
		    delegate() {
				UIMgr.Instance.IsUILocked = false;
				DisputeInfoPrefab.isLockedForTutorial = false;
				callback();
			});
	}
}
