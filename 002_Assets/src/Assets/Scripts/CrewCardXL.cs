/*
 * Wraps a CrewCard with equipment slots and an XP bar for one crew. Setting crew passes it on to
 * the card and subscribes Refresh to the crew's Changed event, so both redraw on changes.
 */
using TMPro;
using UnityEngine;

public class CrewCardXL : MonoBehaviour
{
	public CrewCard card;
	public EquipmentSlotPrefab[] eqpSlots = new EquipmentSlotPrefab[0];
	public CrewXpSlider xpSlider;
	public WebSprite immortalImg;

	[Header("Overflow")]
	public GameObject overflowGroup;
	public TextMeshProUGUI overflowText;
	public TextMeshProUGUI overflowTimer;
	public TextMeshProUGUI overflowTraitText;

	private Crew _crew;

	public Crew crew
	{
		get { return _crew; }
		set
		{
			if (_crew != null)
			{
				_crew.Changed -= Refresh;
			}
			_crew = value;
			if (_crew != null)
			{
				_crew.Changed += Refresh;
			}
			if (card != null)
			{
				card.crew = value;
			}
			Refresh();
		}
	}

	private void OnDestroy()
	{
		if (_crew != null)
		{
			_crew.Changed -= Refresh;
		}
	}

	private void Refresh()
	{
		if (immortalImg != null)
		{
			immortalImg.gameObject.SetActive(false);
		}
		for (int i = 0; i < eqpSlots.Length; i++)
		{
			bool hasSlot = _crew != null && i < _crew.equipmentSlots.Length && i < _crew.equipment.Length;
			eqpSlots[i].gameObject.SetActive(hasSlot);
			if (hasSlot)
			{
				eqpSlots[i].SetSlot(_crew, i);
			}
		}
		if (xpSlider != null && _crew != null)
		{
			// Example: bounds 1000 and 2000 with 1500 XP give 0.5; a zero or negative span shows a
			// full bar.
			int span = _crew.xpForNextLevel - _crew.xpForCurrentLevel;
			float progress = span > 0 ? Mathf.Clamp01((float)(_crew.xp - _crew.xpForCurrentLevel) / span) : 1f;
			xpSlider.Set(_crew.level, progress);
			xpSlider.MaxLevel = _crew.maxLevel;
		}
	}
}
