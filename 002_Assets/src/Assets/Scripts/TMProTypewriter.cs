/*
 * Reveals a TextMeshPro text over time at charactersPerSecond, keeping rich-text tags whole, and
 * can stop and show the full text at any point. A static count of typewriters in progress is
 * pushed to VoyageDetailsPanel.Typing.
 */
using System.Collections;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TMProTypewriter : MonoBehaviour
{
	public float charactersPerSecond = 40f;

	private static int sTyping;

	private TMP_Text _text;
	private string _fullText = string.Empty;
	private Coroutine _typing;

	private TMP_Text Text
	{
		get
		{
			if (_text == null)
			{
				_text = GetComponent<TMP_Text>();
			}
			return _text;
		}
	}

	public void PlayText(string text)
	{
		StopTyping();
		_fullText = text ?? string.Empty;
		// A coroutine can't start on an inactive object, and a zero rate would never advance, so
		// in those cases the text appears at once.
		if (!isActiveAndEnabled || charactersPerSecond <= 0f)
		{
			Text.text = _fullText;
			return;
		}
		Text.text = string.Empty;
		SetTyping(true);
		_typing = StartCoroutine(Type());
	}

	public void UpdateText(string text)
	{
		StopTyping();
		_fullText = text ?? string.Empty;
		Text.text = _fullText;
	}

	public void StopTypeText()
	{
		if (_typing != null)
		{
			StopTyping();
			Text.text = _fullText;
		}
	}

	// a disabled object's coroutines stop: show the whole text so that nothing waits on it
	private void OnDisable()
	{
		StopTypeText();
	}

	private IEnumerator Type()
	{
		float due = 0f;
		int length = 0;
		while (length < _fullText.Length)
		{
			yield return null;
			// At 40 characters per second and a 0.05 s frame, due reaches 2 and two characters
			// appear; the remaining fraction carries over.
			due += Time.deltaTime * charactersPerSecond;
			while (length < _fullText.Length && due >= 1f)
			{
				length = NextVisibleEnd(length);
				due -= 1f;
			}
			Text.text = _fullText.Substring(0, length);
		}
		_typing = null;
		SetTyping(false);
	}

	// rich-text tags appear whole, with the character after them
	private int NextVisibleEnd(int length)
	{
		// From 0 in "<b>Hi", the tag is skipped to 3 and 4 is returned, showing "<b>H"; an
		// unclosed '<' is shown as a plain character.
		while (length < _fullText.Length && _fullText[length] == '<')
		{
			int close = _fullText.IndexOf('>', length);
			if (close < 0)
			{
				break;
			}
			length = close + 1;
		}
		return Mathf.Min(length + 1, _fullText.Length);
	}

	private void StopTyping()
	{
		if (_typing == null)
		{
			return;
		}
		StopCoroutine(_typing);
		_typing = null;
		SetTyping(false);
	}

	// the voyage log waits while a line is being typed
	private static void SetTyping(bool typing)
	{
		sTyping = Mathf.Max(0, sTyping + (typing ? 1 : -1));
		VoyageDetailsPanel.Typing = sTyping > 0;
	}
}
