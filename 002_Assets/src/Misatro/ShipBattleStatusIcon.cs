/*
 * Shows one battle status on a unit as an icon with a localized tooltip. Set stores the status and
 * picks the tooltip text. It then makes the tooltip fully opaque with a scale punch, swaps the
 * icon sprite through GetIconRef, and plays the entrance particles. Start makes the tooltip ignore
 * input so it does not block clicks on elements underneath. The icon sprite and the particle
 * effect are optional and are checked before use.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShipBattleStatusIcon : MonoBehaviour
{
	private const float ANIMATE_TIME = 0.33f;
	public WebSprite icon;
	public Button btn;
	public RectTransform tooltipTransform;
	public RectTransform iconTransform;
	public CanvasGroup tooltipGroup;
	public CanvasGroup effectGroup;
	public TextMeshProUGUI tooltipText;
	public ParticleSystem entranceEffect;
	private ShipBattle.UnitStatus _status;
	public ShipBattle.UnitStatus Status
	{
		get
		{
			return _status;
		}
	}

	/// <summary>
	/// Shared by all instances; each reference pairs a sprite name with the atlas that holds it.
	/// </summary>
	private static readonly ImageRef STATUS_ICON_POSITION = new ImageRef("sb_advantage", "atlas_stt_icons_info");
	private static readonly ImageRef STATUS_ICON_CLOAK = new ImageRef("sb_cloak", "atlas_stt_icons_info");
	private static readonly ImageRef STATUS_ICON_BOARDING = new ImageRef("sb_boarding", "atlas_stt_icons_info");
	private static readonly ImageRef STATUS_ICON_UNKNOWN = new ImageRef("question_icon", "atlas_stt_icons_info");
	private static readonly ImageRef STATUS_ICON_BOARDING_BLOCKED = new ImageRef("icon_shipability_blockedBoarding", "atlas_stt_icons2_info");
	private static readonly ImageRef STATUS_ICON_SHIELDS_DISRUPTOR = new ImageRef("icon_shipability_disruptShield", "atlas_stt_icons2_info");

	/// <summary>
	/// Static so other code can look up a status icon without an instance; statuses not listed
	/// here, None included, fall back to STATUS_ICON_UNKNOWN.
	/// </summary>
	public static ImageRef GetIconRef(ShipBattle.UnitStatus status)
	{
		switch (status)
		{
		case ShipBattle.UnitStatus.Position:
			return STATUS_ICON_POSITION;
		case ShipBattle.UnitStatus.Cloak:
			return STATUS_ICON_CLOAK;
		case ShipBattle.UnitStatus.Boarding:
			return STATUS_ICON_BOARDING;
		case ShipBattle.UnitStatus.BoardingBlocked:
			return STATUS_ICON_BOARDING_BLOCKED;
		case ShipBattle.UnitStatus.ShieldsDisruptor:
			return STATUS_ICON_SHIELDS_DISRUPTOR;
		default:
			return STATUS_ICON_UNKNOWN;
		}
	}

	public void Start()
	{
		// Together these stop the tooltip from taking input or catching raycasts while it is
		// shown.
		tooltipGroup.interactable = false;
		tooltipGroup.blocksRaycasts = false;
	}

	public void Set(ShipBattle.UnitStatus status)
	{
		_status = status;
		switch (status)
		{
		case ShipBattle.UnitStatus.Boarding:
			tooltipText.text = LanguageManager.Get("ShipStatusBoarding");
			break;
		case ShipBattle.UnitStatus.BoardingBlocked:
			tooltipText.text = LanguageManager.Get("ShipStatusBoardingBlocked");
			break;
		case ShipBattle.UnitStatus.Cloak:
			tooltipText.text = LanguageManager.Get("ShipStatusCloak");
			break;
		case ShipBattle.UnitStatus.Position:
			tooltipText.text = LanguageManager.Get("ShipStatusPosition");
			break;
		case ShipBattle.UnitStatus.ShieldsDisruptor:
			tooltipText.text = LanguageManager.Get("ShipStatusShieldsDisruptor");
			break;
		// None has its own localized text, but GetIconRef still gives it the fallback icon.
		case ShipBattle.UnitStatus.None:
			tooltipText.text = LanguageManager.Get("ShipStatusNone");
			break;
		default:
			// Statuses without a localization key show their raw enum name.
			tooltipText.text = status.ToString();
			break;
		}
		// Set forces the tooltip to full opacity, and nothing in this class fades it back out.
		tooltipGroup.alpha = 1f;
		// Punches the tooltip's scale out and back over 0.5 seconds with one vibration and no
		// elasticity.
		tooltipTransform.DOPunchScale(new Vector3(1.1f, 1.1f, 1f), 0.5f, 1, 0f);
		if (icon != null)
		{
			icon.ImageRef = GetIconRef(_status);
		}
		if (entranceEffect != null)
		{
			entranceEffect.Play();
		}
	}
}
