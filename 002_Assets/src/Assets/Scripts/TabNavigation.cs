/*
 * Moves UI selection on Tab to the selectable found below the current one. If that selectable is a
 * UnityEngine.UI InputField, it first receives a synthetic pointer click. Without a current
 * Selectable, the key does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class TabNavigation : MonoBehaviour
{
	public void Update()
	{
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			var system = EventSystem.current;
			if (system == null || system.currentSelectedGameObject == null)
			{
				return;
			}
			var selectable = system.currentSelectedGameObject.GetComponent<Selectable>();
			if (selectable == null)
			{
				return;
			}
			var previous = selectable.FindSelectableOnDown();
			if (previous != null)
			{
				var inputField = previous.GetComponent<InputField>();
				if (inputField != null)
				{
					inputField.OnPointerClick(new PointerEventData(system));
				}
				system.SetSelectedGameObject(previous.gameObject, new BaseEventData(system));
			}
		}
	}
}
