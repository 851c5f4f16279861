/*
 * Tutorial condition with no serialized fields; polling reports the current character's
 * battleStations.HasCrew value.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public class BattleStationChangedCondition : TutorialCondition {

	public BattleStationChangedCondition() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
	}
	
	public override void Poll(Action<bool> callback)
	{
		Character character = Account.Instance.character;
		callback(character.battleStations.HasCrew);
	}
}
