/*
 * Tutorial condition with no serialized fields that reports true once the current character's open
 * packs list is null or empty.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public class BeholdChoiceCondition : TutorialCondition {

	public BeholdChoiceCondition() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
	}
	
	public override void Poll(Action<bool> callback)
	{
		Character character = Account.Instance.character;
		callback(character.openPacks == null || character.openPacks.Count == 0);
	}
}
