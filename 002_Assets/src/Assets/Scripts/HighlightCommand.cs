/*
 * This tutorial command shows or hides every TutorialHighlight under its target, inactive ones
 * included. The hide flag is read from the command's serialized data, and a warning is logged when
 * no highlight is found.
 */
using UnityEngine;
using static JsonSerializable;

public class HighlightCommand : UITargetedCommand
{
	public bool hide;

	public HighlightCommand()
		: base()
	{
	}

	public override void Serialize(IStreamSerializer s)
	{
		base.Serialize(s);
		s.Serialize("hide", ref hide);
	}

	public override void ExecuteFor(GameObject target)
	{
		TutorialHighlight[] highlights = target.GetComponentsInChildren<TutorialHighlight>(true);
		if (highlights.Length == 0)
		{
			Debug.LogWarning("Tutorial - no highlight under target " + target.name);
		}
		for (int i = 0; i < highlights.Length; i++)
		{
			if (hide)
			{
				highlights[i].Hide();
			}
			else
			{
				highlights[i].Show();
			}
		}
	}
}
