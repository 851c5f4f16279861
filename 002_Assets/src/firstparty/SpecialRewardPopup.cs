/*
 * Shows one reward (a crew, ship, generic reward, equipment item or bare image) as an animated
 * card on the confirmations layer. Each Show method calls Init, which clears every subject field
 * and stores the start position, exit position and hold time. It then sets one subject and opens
 * the panel, and OnEnter fills the texts, preview and rarity visuals from the first non-null
 * subject in the order crew, ship, reward, item, image. OnEnter also builds a DOTween sequence
 * that pops the card in, optionally fires the jackpot particle and holds. Complete then sends the
 * card to the exit position, closes the panel and raises PopupAnimationsComplete.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using DG.Tweening;
using DG.Tweening.Core;

public class SpecialRewardPopup : UIPanel
{
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Confirmations; } }

	public TextMeshProUGUI bigText;
	public TextMeshProUGUI smallText;
	public WebSprite previewImg;
	public RarityDisplay rarityDisplay;
	public Image bgImg;
	public Image sparkleImage;
	public Material[] rarityMaterials;
	public RectTransform highlight;
	public RectTransform rect;
	public CanvasGroup group;
	public Button btn;
	public CanvasGroup amountObj;
	public TextMeshProUGUI txtAmount;
	public ParticleSystem jackpotParticle;
	public ParticleSystem supplykitParticle;
	public GameObject supplykitPopup;

	public Image blackoutImg;
	public float blackoutAlpha;

	/// <summary>
	/// Writes the label only when the value changes, and shows the amount badge only above the
	/// lower bound of 1: setting 3 shows "3", while setting 1 writes "1" but hides the badge.
	/// </summary>
	public int amount
	{
		get
		{
			return _amount;
		}

		set
		{
			if (_amount != value)
			{
				_amount = value;

				if (txtAmount != null)
				{
					txtAmount.text = _amount.ToString();
					amountObj.SetVisible(_amount > _quantityDisplayLowerBound);
				}
			}
		}
	}

	Crew _crew = null;
	EquipmentArchetype _item = null;
	Ship _ship = null;
	Reward _reward = null;
	ImageRef _image = null;
	bool _isUpgrade = false;
	string _smallTextKeyOverride = null;
	bool _playJackpot = false;

	Vector3 _startPos = Vector3.zero;
	Vector3 _exitPos = Vector3.zero;
	float _displayTime = 2f;
	float _aniTime = 0.66f;

	private Sequence _sequence;

	int _amount = 0;

	/// <summary>
	/// Quantities at or below this value are treated as single items and get no badge.
	/// </summary>
	private int _quantityDisplayLowerBound = 1;

	public static SpecialRewardPopup Get()
	{
		return UIMgr.Instance.FindPanel<SpecialRewardPopup> ();
	}

	public event Action PopupAnimationsComplete;

	// Use this for initialization
	void Start ()
	{
		if (btn != null)
		{
			// Lets a click skip the rest of the pop-in and hold by jumping the running sequence to
			// its end and killing it; once Complete has cleared _sequence, clicks do nothing.
			btn.onClick.AddListener (() => 
				{
					if (_sequence != null)
					{
						_sequence.Complete(false);
						_sequence.Kill(true);
					}
				});
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if (Shown)
		{
			// Spins the highlight one degree per frame while shown, so its speed follows the frame
			// rate.
			highlight.Rotate (0f, 0f, 1f);
		}
	}

	protected override void OnEnter()
	{
		// With the purchase results panel open, the blackout stops catching raycasts so it does
		// not block input meant for that panel.
		if (UIMgr.Instance.IsPanelOpen<PurchaseResultsPanel>())
		{
			blackoutImg.raycastTarget = false;
		}
		else
		{
			blackoutImg.raycastTarget = true;
		}

		if (_crew != null)
		{
			rarityDisplay.gameObject.SetActive(true);

			bigText.text = _crew.shortName;
			smallText.text = LanguageManager.Get("RewardCrew");
			previewImg.ImageRef = _crew.portrait;
			amountObj.alpha = 0f;

			SetRarity(_crew.maxRarity);
		}
		else if (_ship != null)
		{
			SetRarity(_ship.rarity);
			if (_isUpgrade)
			{
				bigText.text = LanguageManager.Get("RewardShipUpgraded");
			}
			else
			{
				bigText.text = LanguageManager.Get("RewardShip");
			}

			amountObj.alpha = 0f;

			smallText.text = _ship.name;
			previewImg.ImageRef = _ship.icon;
		}
		else if (_reward != null)
		{
			// A rarity of -1 hides the rarity display and leaves the background material
			// unchanged.
			if (_reward.rarity == -1)
			{
				rarityDisplay.gameObject.SetActive(false);
			}
			else if (_reward.itemType == ItemType.Buff || _reward.type == Reward.Type.currency)
			{
				rarityDisplay.gameObject.SetActive(false);
				SetRarityMaterial(_reward.rarity);
			}
			else
			{
				rarityDisplay.gameObject.SetActive(true);

				switch (_reward.type)
				{
					case Reward.Type.crew:
						// Crew rewards pass 1 as the first argument, while ships and other types
						// pass the reward rarity twice.
						rarityDisplay.SetRarity(1, _reward.rarity);
						break;
					case Reward.Type.ship:
						rarityDisplay.SetRarity(_reward.rarity, _reward.rarity);
						break;
					default:
						rarityDisplay.SetRarity(_reward.rarity, _reward.rarity);
						break;
				}
				SetRarityMaterial(_reward.rarity);
			}

			// The count badge appears only for stacks of two or more.
			if (_reward.quantity > 1)
			{
				txtAmount.text = _reward.quantity.ToString();
				amountObj.alpha = 1f;
			}
			else
			{
				amountObj.alpha = 0f;
			}

			bigText.text = _reward.name;

			// A non-empty override key wins; otherwise only crew and ship rewards get a small
			// caption, and every other type gets an empty string.
			string key = _smallTextKeyOverride;
			if (string.IsNullOrEmpty(key))
			{
				switch (_reward.type)
				{
					case Reward.Type.crew:
						key = "RewardCrew";
						break;
					case Reward.Type.ship:
						if (_isUpgrade)
						{
							key = "RewardShipUpgraded";
						}
						else
						{
							key = "RewardShip";
						}
						break;
				}
			}
			smallText.text = string.IsNullOrEmpty(key) ? string.Empty : LanguageManager.Get(key);

			switch (_reward.type)
			{
				case Reward.Type.crew:
					previewImg.ImageRef = _reward.portrait;
					break;
				default:
					previewImg.ImageRef = _reward.icon;
					break;
			}
		}
		else if (_item != null)
		{
			SetRarity (_item.rarity);
			// A quantity of 1 is not above the lower bound, so this hides the badge and leaves
			// amount untouched.
			SetQuantity (1);

			bigText.text = _item.name;
			smallText.text = string.Empty;
			previewImg.ImageRef = _item.icon;
		}
		else if (_image != null)
		{
			bigText.text = string.Empty;
			smallText.text = string.Empty;

			// Image-only popups drop the card background, highlight and rarity display, and are
			// the only case that fades in the blackout; ResetInternalValues restores these
			// elements before the next Show.
			group.GetComponent<Image>().enabled = false;
			highlight.gameObject.SetActive(false);

			rarityDisplay.gameObject.SetActive(false);

			previewImg.ImageRef = _image;

			FadeInBlackout();
		}

		group.SetVisible(false);
		group.DOVisible(true, _aniTime);

		// The card starts almost invisible (1% scale) at the caller's start position.
		rect.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		rect.anchoredPosition = _startPos;

		_sequence = DOTween.Sequence ();
		_sequence.Append (rect.DOMove (Vector3.zero, _aniTime).SetEase (Ease.OutBack));
		// Inserted at time 0, so the scale-up runs alongside the move instead of after it.
		_sequence.Insert (0f, rect.DOScale (1f, _aniTime).SetEase (Ease.OutBack));

		_sequence.AppendCallback (delegate
			{
				if (_playJackpot)
				{
					jackpotParticle.Play();
				}
			});

		// After the hold, Complete runs the exit animation.
		_sequence.AppendInterval (_displayTime);
		_sequence.OnComplete (Complete);
	}

	protected override void OnExit ()
	{
		base.OnExit ();
		ResetInternalValues ();
	}

	private void Complete()
	{
		// Cleared first so later button clicks find no sequence to complete.
		_sequence = null;

		// The fade-out waits half the animation time and then lasts the other half, so with 0.66
		// it runs from 0.33 to 0.66 and ends with the move.
		group.DOVisible(false, _aniTime * 0.5f).SetDelay (_aniTime * 0.5f);
		rect.DOMove(_exitPos, _aniTime).SetEase(Ease.InBack).OnComplete(() => 
			{
				// Closing the panel also triggers OnExit, which resets the subject fields, before
				// listeners hear that the animations are done.
				Close();
				DispatchEvent(PopupAnimationsComplete);
			});
		rect.DOScale (0.01f, _aniTime).SetEase(Ease.InBack);

		FadeOutBlackout ();
	}

	public void SetRarity(int r)
	{
		if (r == -1)
		{
			rarityDisplay.gameObject.SetActive(false);
		}
		else
		{
			rarityDisplay.gameObject.SetActive(true);
			rarityDisplay.SetRarity(r, r);
			SetRarityMaterial(r);
		}
	}

	private void SetRarityMaterial(int r)
	{
		// Rarity r maps to material index r - 1, so with five materials r = 3 uses index 2. Values
		// of 0 or below, or beyond the array, fall back to the first material. The sparkle colour
		// uses the same index in the configured rarity colours.
		if (r <= rarityMaterials.Length && r > 0)
		{
			bgImg.material = rarityMaterials[r - 1];

			if (sparkleImage != null)
			{
				sparkleImage.color = UIConfig.UIColor.RarityColors[r - 1];
			}
		}
		else if (rarityMaterials.Length > 0)
		{
			bgImg.material = rarityMaterials[0];

			if (sparkleImage != null)
			{
				sparkleImage.color = UIConfig.UIColor.RarityColors[0];
			}
		}
	}

	private void DispatchEvent(Action action)
	{
		if (action != null)
		{
			action();
		}
	}

	public void ShowCrew(Crew c, Vector3 startPos, Vector3 exitPos, float displayTime)
	{
		Init (startPos, exitPos, displayTime);

		_crew = c;
		Open ();
	}

	public void ShowShip(Ship s, Vector3 startPos, Vector3 exitPos, float displayTime, bool isUpgrade = false)
	{
		Init (startPos, exitPos, displayTime);

		_ship = s;
		_isUpgrade = isUpgrade;
		Open ();
	}

	public void ShowReward(Reward r, Vector3 startPos = default(Vector3), Vector3 exitPos = default(Vector3), float displayTime = 2f, string smallTextKeyOverride = null, bool playJackpot = false)
	{
		Init (startPos, exitPos, displayTime);

		_reward = r;
		_smallTextKeyOverride = smallTextKeyOverride;
		_playJackpot = playJackpot;

		Open ();
	}

	public void ShowItem(EquipmentArchetype i, Vector3 startPos, Vector3 exitPos, float displayTime, string smallTextKeyOverride = null, bool playJackpot = false)
	{
		Init (startPos, exitPos, displayTime);
		_item = i;
		_smallTextKeyOverride = smallTextKeyOverride;
		_playJackpot = playJackpot;

		Open ();
	}

	public void ShowImage(ImageRef image, Vector3 startPos, Vector3 exitPos, float displayTime, string smallTextKeyOverride = null, bool playJackpot = false)
	{
		Init (startPos, exitPos, displayTime);
		_image = image;
		_smallTextKeyOverride = smallTextKeyOverride;
		_playJackpot = playJackpot;

		Open ();
	}

	public void FadeInBlackout(float delay = 0f, float aniTime = 0.33f)
	{
		blackoutImg.color = new Color (0f, 0f, 0f, 0f);
		blackoutImg.DOColor (new Color (0f, 0f, 0f, blackoutAlpha), aniTime).SetEase(Ease.InSine).SetDelay(delay);
	}

	public void FadeOutBlackout(float delay = 0f, float aniTime = 0.33f)
	{
		blackoutImg.DOColor (new Color (0f, 0f, 0f, 0f), aniTime).SetEase (Ease.OutSine).SetDelay(delay);
	}

	/// <summary>
	/// Resets first, so the Show method's subject and flags are the only ones set when OnEnter
	/// runs.
	/// </summary>
	private void Init(Vector3 startPos, Vector3 exitPos, float displayTime)
	{
		ResetInternalValues ();

		_startPos = startPos;
		_exitPos = exitPos;
		_displayTime = displayTime;
	}

	private void ResetInternalValues()
	{
		_crew = null;
		_item = null;
		_ship = null;
		_reward = null;
		_image = null;
		_isUpgrade = false;
		_playJackpot = false;

		supplykitPopup.SetActive(false);

		group.GetComponent<Image>().enabled = true;
		highlight.gameObject.SetActive(true);
		rarityDisplay.gameObject.SetActive(true);
	}

	public void SetQuantity(int quantity)
	{
		if (amountObj != null)
		{
			// The badge is hidden for 0 or 1, and amount is written only above the bound, so it
			// otherwise keeps its last value.
			amountObj.SetVisible(quantity > _quantityDisplayLowerBound);
		}
		if (quantity > _quantityDisplayLowerBound)
		{
			amount = quantity;
		}
	}

	private void SetQuantity(string quantity)
	{
		if (amountObj != null)
		{
			amountObj.SetVisible(true);
		}

		if(txtAmount != null)
		{
			txtAmount.text = quantity;
		}
	}
}
