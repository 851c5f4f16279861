/*
 * Shows the account's name, level, VIP level, XP progress and avatar. While the object is enabled,
 * it refreshes whenever the character or the VIP level reports a change.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerInfoContainer : MonoBehaviour
{
	public Button btnCharPanel;
	public TextMeshProUGUI txtPlayerName;
	public TextMeshProUGUI txtLevel;
	public TextMeshProUGUI txtVipLevel;
	public Slider xpSlider;
	public WebSprite avatarImg;

	Character _character;

	void Start()
	{
		// The listener is added in Start, which runs once, so re-enabling the object does not
		// stack click listeners.
		btnCharPanel.onClick.AddListener(() => UIMgr.Instance.GotoPanel(typeof(CharacterPanel)));
	}

	void OnEnable()
	{
		// The character is kept so that OnDisable unsubscribes from the same object it subscribed
		// to, even if the account's character has been replaced in the meantime.
		_character = Account.Instance.character;
		_character.DisplayNameChanged += Refresh;
		_character.LevelChanged += Refresh;
		_character.XpChanged += Refresh;
		_character.CrewAvatarChanged += Refresh;
		Account.Instance.OnVipLevelChange += Refresh;
		Refresh();
	}

	void OnDisable()
	{
		if (_character != null)
		{
			_character.DisplayNameChanged -= Refresh;
			_character.LevelChanged -= Refresh;
			_character.XpChanged -= Refresh;
			_character.CrewAvatarChanged -= Refresh;
			_character = null;
		}
		Account.Instance.OnVipLevelChange -= Refresh;
	}

	public void Refresh()
	{
		Character character = Account.Instance.character;
		txtPlayerName.text = character.display_name;
		if (txtLevel != null)
		{
			txtLevel.text = character.level.ToString();
		}
		if (txtVipLevel != null)
		{
			txtVipLevel.text = Account.Instance.vipLevel.ToString();
		}
		if (xpSlider != null)
		{
			// Shows progress within the current level: with thresholds of 1000 and 1500 and 1200
			// xp, the slider shows 200/500 = 0.4. A zero or negative span shows the slider full.
			int span = character.xp_for_next_level - character.xp_for_current_level;
			xpSlider.value = span > 0 ? Mathf.Clamp01((float)(character.xp - character.xp_for_current_level) / span) : 1f;
		}
		if (avatarImg != null && character.crewAvatar != null)
		{
			avatarImg.ImageRef = character.crewAvatar.portrait;
		}
	}
}
