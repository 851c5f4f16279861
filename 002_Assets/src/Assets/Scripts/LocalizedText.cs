/*
 * Shows the localized string for Key in the sibling TextMeshProUGUI on Start, and again on SetKey
 * or Refresh.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalizedText : MonoBehaviour
{
	public string Key;

	void Start ()
	{
		Refresh();
	}

	public void SetKey(string key)
	{
		Key = key;
		Refresh();
	}

	public void Refresh()
	{
		GetComponent<TextMeshProUGUI>().text = LanguageManager.instance.GetValue(Key);
	}
}
