/*
 * A circular progress control with extra canvas groups for its progress and increment holders.
 */
using UnityEngine;

public class IncrementProgressControl : CircularProgressControl
{
	public CanvasGroup circularProgressHolderGroup;
	public CanvasGroup incrementHolderGroup;

	public RectTransform RectTransform
	{
		// This cast assumes the control sits on a UI object, which has a RectTransform.
		get { return (RectTransform)transform; }
	}
}
