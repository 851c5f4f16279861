/*
 * Fills a faction card with its name, reputation label and icon. It shows the full-body
 * representative image, or the icon when that is null, and the quantity of the faction's shuttle
 * token item, or 0 if the character has none.
 */
using TMPro;
using UnityEngine;

public class FactionEventSlotDisplay : MonoBehaviour
{
	public TextMeshProUGUI factionName;
	public TextMeshProUGUI reputationText;
	public TextMeshProUGUI transmissionCountText;
	public WebSprite factionIcon;
	public WebSprite representativeSprite;

	public void SetCard(Faction faction)
	{
		factionName.text = faction.name;
		reputationText.text = faction.GetReputationLabel();
		factionIcon.ImageRef = faction.icon;
		representativeSprite.ImageRef = faction.representative_full_body ?? faction.representative_icon;

		Item token = Account.Instance.character.FindItemByArchetypeId(faction.shuttle_token_id);
		transmissionCountText.text = (token != null ? token.Quantity : 0).ToString();
	}
}
