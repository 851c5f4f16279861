/*
 * Colours a timeline connector by its state. HIDDEN uses a transparent colour, so the line keeps
 * its layout slot while it is invisible, and a state outside these four keeps the old colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimelineLineItem : MonoBehaviour
{
	public enum TimelineLineState
	{
		HIDDEN,
		COMPLETED,
		CURRENT,
		LOCKED
	}

	public Image   lineImg;

	public void SetState(TimelineLineState state)
	{
		switch (state)
		{
			case TimelineLineState.HIDDEN:
				lineImg.color = UIConfig.UIColor.Transparent;
				break;
			case TimelineLineState.COMPLETED:
				lineImg.color = UIConfig.UIColor.Blue;
				break;
			case TimelineLineState.CURRENT:
				lineImg.color = UIConfig.UIColor.Orange;
				break;
			case TimelineLineState.LOCKED:
				lineImg.color = UIConfig.UIColor.Gray;
				break;
		}
	}
}
