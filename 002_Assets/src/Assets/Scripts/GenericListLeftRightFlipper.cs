/*
 * Shows one option at a time from parallel arrays of names, icons and descriptions, and moves
 * between options with left and right buttons. SetData installs the arrays, callback and flags and
 * resets the index to 0. Each flip moves the index one step, wrapping or stopping at the ends, and
 * Refresh redraws the widgets and button states after every change. Button listeners are added
 * once, from Awake or SetData, whichever runs first.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GenericListLeftRightFlipper : MonoBehaviour
{
	public Button leftBtn;
	public Button rightBtn;
	public TextMeshProUGUI CurrentValueTxt;
	public WebSprite optionIcon;
	public TextMeshProUGUI descriptionText;

	private string[] _optionNames;
	private ImageRef[] _iconOptions;
	private string[] _optionDescriptions;
	private Action<int> _onValueChanged;
	private bool _enableFlip = true;
	private bool _allowLooping = true;
	private int _value;
	private bool _listening;

	// setting the value shows it; a flip by the player reports it to onValueChanged, and so does the flipper's start
	public int Value
	{
		get { return _value; }
		set
		{
			int count = Count;
			// The index is clamped into the option range; for example, 7 with 3 options becomes 2.
			// With no options the index is 0.
			_value = count > 0 ? Mathf.Clamp(value, 0, count - 1) : 0;
			Refresh();
		}
	}

	/// <summary>
	/// The option count is the length of the longest of the three arrays, so a shorter array simply
	/// has no entry for the last indexes.
	/// </summary>
	private int Count
	{
		get
		{
			int count = 0;
			if (_optionNames != null)
			{
				count = Mathf.Max(count, _optionNames.Length);
			}
			if (_iconOptions != null)
			{
				count = Mathf.Max(count, _iconOptions.Length);
			}
			if (_optionDescriptions != null)
			{
				count = Mathf.Max(count, _optionDescriptions.Length);
			}
			return count;
		}
	}

	private void Awake()
	{
		Listen();
	}

	// the value the flipper starts with is reported once, as a flip to it would be
	private void Start()
	{
		if (_onValueChanged != null && Count > 0)
		{
			_onValueChanged(_value);
		}
	}

	public GenericListLeftRightFlipper SetData(string[] OptionNames, ImageRef[] IconOptions = null, string[] OptionDescriptions = null, Action<int> onValueChanged = null, bool enableFlip = true, bool allowLooping = true)
	{
		Listen();
		_optionNames = OptionNames;
		_iconOptions = IconOptions;
		_optionDescriptions = OptionDescriptions;
		_onValueChanged = onValueChanged;
		_enableFlip = enableFlip;
		_allowLooping = allowLooping;
		// If SetData is called after Start, index 0 is not reported until the next flip.
		Value = 0;
		return this;
	}

	public void FlipLeft()
	{
		Flip(-1);
	}

	public void FlipRight()
	{
		Flip(1);
	}

	private void Flip(int direction)
	{
		int count = Count;
		// A disabled flipper or an empty list ignores flips.
		if (!_enableFlip || count == 0)
		{
			return;
		}
		int next = _value + direction;
		if (next < 0 || next >= count)
		{
			if (!_allowLooping)
			{
				return;
			}
			// This wraps around the ends: from index 0 with three options, -1 becomes (-1 + 3) % 3
			// = 2, and from index 2, 3 becomes 0.
			next = (next + count) % count;
		}
		Value = next;
		if (_onValueChanged != null)
		{
			_onValueChanged(_value);
		}
	}

	private void Listen()
	{
		// The guard keeps a second call from adding each button listener twice.
		if (_listening)
		{
			return;
		}
		_listening = true;
		if (leftBtn != null)
		{
			leftBtn.onClick.AddListener(FlipLeft);
		}
		if (rightBtn != null)
		{
			rightBtn.onClick.AddListener(FlipRight);
		}
	}

	private void Refresh()
	{
		if (CurrentValueTxt != null)
		{
			CurrentValueTxt.text = Pick(_optionNames) ?? string.Empty;
		}
		if (optionIcon != null)
		{
			// An index past the end of the icon array, or a null entry, hides the icon object
			// instead of showing the previous image.
			ImageRef icon = _iconOptions != null && _value < _iconOptions.Length ? _iconOptions[_value] : null;
			optionIcon.gameObject.SetActive(icon != null);
			if (icon != null)
			{
				optionIcon.ImageRef = icon;
			}
		}
		if (descriptionText != null)
		{
			descriptionText.text = Pick(_optionDescriptions) ?? string.Empty;
		}
		int count = Count;
		if (leftBtn != null)
		{
			leftBtn.gameObject.SetActive(_enableFlip);
			// Without looping, the left button is disabled at index 0 and the right button at the
			// last index.
			leftBtn.interactable = _allowLooping || _value > 0;
		}
		if (rightBtn != null)
		{
			rightBtn.gameObject.SetActive(_enableFlip);
			rightBtn.interactable = _allowLooping || _value < count - 1;
		}
	}

	private string Pick(string[] options)
	{
		// Returns null past the end of a shorter array; Refresh turns that into empty text.
		return options != null && _value < options.Length ? options[_value] : null;
	}
}
