/*
 * Reads the tutorial symbol from the "symbol" key and reports true when the character's stored
 * state for that tutorial is "completed".
 */
using UnityEngine;
using JsonFx.Json;
using static JsonSerializable;

public class TutorialSkippedCondition : TutorialCondition {
	public string tutorial;

	public TutorialSkippedCondition() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
		s.Serialize("symbol", ref tutorial);
	}
	
	public override void Poll(System.Action<bool> callback)
	{
		callback(Account.Instance.character.GetTutorialState(tutorial, false) == "completed");
	}
}
