using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hack together a hud element to answer a demand.
/// </summary>
public class GatherQuestListItem : MonoBehaviour
{
    public WebSprite  itemImg;
    public TextMeshProUGUI	itemNameTxt;
		public TextMeshProUGUI	progressTxt;
	public Slider	progressSlider;
	public CanvasGroup completeGroup;
	public CanvasGroup getGroup;
	public Button getButton;
	
	/// <summary>
	/// Set as a demand - which is an item reference + count (x5 Copper, x1 Thing)
	/// </summary>
	public void SetDemand( Quest.GatherQuest.Demand demand )
	{
		var count = Account.Instance.character.GetItemCount( demand.archetypeId );

		// Owning more than the demanded count still counts as complete.
		bool isComplete = count >= demand.count;
		
		itemNameTxt.text = demand.prompt;
		progressTxt.text = string.Format( "Collected {0}/{1}", count, demand.count );
		// Float division, so a demand count of 0 gives infinity or NaN instead of throwing.
		progressSlider.value = (float)count / (float)demand.count;

		completeGroup.alpha = isComplete ? 1 : 0;

		getGroup.alpha = isComplete ? 0 : 1;
		// The get controls stop taking clicks when complete, not just fade out.
		getGroup.interactable = !isComplete;
		getGroup.blocksRaycasts = !isComplete;
	}
}
