/*
 * Shows a short-lived popover that announces the stat bonus granted by a unit action. Show fills
 * in the action display and text, tints the background by bonus type, then runs a DOTween sequence
 * that punch-scales and fades the popover in, holds it, then fades it out. At most one sequence is
 * kept in _sequence, and each new show or hide kills the previous one first. Start hides the
 * popover instantly, without animation.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShipBattleAbilityPopover : MonoBehaviour
{
	public RectTransform rect;
	public CanvasGroup popoverGroup;
	public ShipBattleActionDisplay popoverAction;
	public TextMeshProUGUI textSmall;
	public TextMeshProUGUI textLarge;
	public Sequence _sequence;
	public Color attackColor;
	public Color accuracyColor;
	public Color evasionColor;
	/// <summary>
	/// Scale recorded in Awake and restored before every punch, so overlapping punches start from
	/// the same size instead of compounding.
	/// </summary>
	private Vector3 _initialScale;
	public float aniTime = 0.33f;
	public float displayTime = 2f;
	private void Awake()
	{
		if (rect == null)
		{
			rect = GetComponent<RectTransform>();
		}
		_initialScale = rect.localScale;
	}

	private void Start()
	{
		if (rect == null)
		{
			rect = GetComponent<RectTransform>();
		}
		ShowPopover(false, false);
	}

	public void Show(ShipBattle.UnitAction action = null)
	{
		// The Image on this object is the tinted background; if action is null, or its bonus type
		// matches none of the three checks, the previous text and color stay.
		Image component = GetComponent<Image>();
		if (action != null)
		{
			popoverAction.Set(action, false, null);
			textSmall.text = action.name;
			if (action.bonusType == ShipBattle.CondensedStatType.Accuracy)
			{
				textLarge.text = LanguageManager.Get("sbStatUp", LanguageManager.Get("sbAccuracy"));
				component.color = accuracyColor;
			}
			if (action.bonusType == ShipBattle.CondensedStatType.Evasion)
			{
				textLarge.text = LanguageManager.Get("sbStatUp", LanguageManager.Get("sbEvasion"));
				component.color = evasionColor;
			}
			if (action.bonusType == ShipBattle.CondensedStatType.Attack)
			{
				textLarge.text = LanguageManager.Get("sbStatUp", LanguageManager.Get("sbAttack"));
				component.color = attackColor;
			}
		}
		ShowPopover();
	}

	private void ShowPopover(bool show = true, bool animate = true)
	{
		if (show)
		{
			if (animate)
			{
				PrepareForPunch();
				if (_sequence != null)
				{
					_sequence.Kill(false);
				}
				_sequence = DOTween.Sequence();
				// Tagged with the object's name so PrepareForPunch can find and complete an
				// earlier punch.
				_sequence.Insert(0f, rect.DOPunchScale(new Vector3(1.005f, 1.005f, 1f), aniTime, 1, 0f).SetId(base.gameObject.name));
				_sequence.Insert(0f, popoverGroup.DOFade(1f, aniTime).SetEase(Ease.InCubic));
				// Total visible time before fade-out is aniTime + displayTime, for example 0.33 +
				// 2 = 2.33 seconds.
				_sequence.AppendInterval(displayTime);
				_sequence.OnComplete(delegate
				{
					_sequence = null;
					popoverGroup.SetVisible(true);
					// Starts the animated fade-out as a new sequence.
					ShowPopover(false);
				});
			}
			else
			{
				popoverGroup.SetVisible(true);
			}
			return;
		}
		if (animate)
		{
			if (_sequence != null)
			{
				_sequence.Kill(false);
			}
			_sequence = DOTween.Sequence();
			_sequence.Insert(0f, popoverGroup.DOFade(0f, aniTime).SetEase(Ease.InCubic));
			_sequence.OnComplete(delegate
			{
				_sequence = null;
				popoverGroup.SetVisible(false);
			});
		}
		else
		{
			popoverGroup.SetVisible(false);
		}
	}

	private void PrepareForPunch()
	{
		// Completing, rather than only killing, the named tween lets a running punch finish before
		// the scale is reset.
		if (DOTween.IsTweening(base.gameObject.name))
		{
			DOTween.Complete(base.gameObject.name);
		}
		DOTween.Kill(rect);
		rect.localScale = _initialScale;
	}
}
