/*
 * Raises OnDropped with the dragged object when something is dropped here, unless acceptDrops is
 * off or nothing is being dragged.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class DropTarget : MonoBehaviour, IDropHandler
{
	public bool acceptDrops = true;

	public event Action<GameObject> OnDropped;

	public void OnDrop(PointerEventData eventData)
	{
		if (!acceptDrops || eventData == null || eventData.pointerDrag == null)
		{
			return;
		}
		if (OnDropped != null)
		{
			OnDropped(eventData.pointerDrag);
		}
	}
}
