/*
 * Highlights whichever InputField the EventSystem has selected by tinting its Image orange and
 * blanking its TextMeshPro placeholder. current, currentColor and placeholder remember the old
 * values for one field at a time. ResetCurrent restores them when selection moves to a non-input
 * object or to another field. The placeholder comes back only if the field is still empty. While
 * nothing is selected, the highlight stays.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class TextFieldHighlighter : SingletonMonoBehaviour<TextFieldHighlighter, DontCreateOnRequest>
{
	InputField current;
	Color currentColor;
	string placeholder;
	private void Update()
	{
		var eventSystem = EventSystem.current;
		if (eventSystem != null && eventSystem.currentSelectedGameObject != null)
		{
			var inputField = eventSystem.currentSelectedGameObject.GetComponent<InputField>();
			if (inputField == null)
			{
				ResetCurrent();
			}
			if (inputField != null && current != inputField)
			{
				// Restores the previous field before its saved color and placeholder are
				// overwritten by the new field's.
				ResetCurrent();
				current = inputField;
				if (current.placeholder != null)
				{
					var tmpro = current.placeholder.GetComponent<TextMeshProUGUI>();
					if (tmpro != null)
					{
						placeholder = tmpro.text;
						tmpro.text = string.Empty;
					}
				}
				var image = current.GetComponent<Image>();
				currentColor = image.color;
				image.color = UIConfig.UIColor.HighlightOrange;
			}
		}
	}

	void ResetCurrent()
	{
		if (current == null)
		{
			return;
		}

		var image = current.GetComponent<Image>();
		image.color = currentColor;
		if (current.placeholder != null)
		{
			var tmpro = current.placeholder.GetComponent<TextMeshProUGUI>();
			if (tmpro != null && string.IsNullOrEmpty(current.text))
			{
				tmpro.text = placeholder;
			}
		}
		current = null;
		placeholder = null;
	}
}
