/*
 * Shows one collection row from a CryoCollection and wires its claim button; Set stores the
 * collection so the Collection getter can return it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CryoCollectionPrefab : MonoBehaviour
{
	public TextMeshProUGUI nameTxt;
	public TextMeshProUGUI descriptionTxt;
	public TextMeshProUGUI progressTxt;
	public Image progressBar;
	public WebSprite collectionImage;
	public Button claimButton;

	private CryoCollection _collection;

	public CryoCollection Collection
	{
		get { return _collection; }
	}

	public void Set(CryoCollection collection, Action<CryoCollection> onClaim)
	{
		_collection = collection;
		nameTxt.text = collection.name;
		if (descriptionTxt != null)
		{
			descriptionTxt.text = collection.description;
		}
		// With no current milestone the goal is 0, so the text shows the bare progress and the bar
		// is full. Progress 3 with goal 10 gives "3/10" and fill 0.3, while progress 12 with goal
		// 10 clamps to 1.
		int goal = collection.currentMilestone != null ? collection.currentMilestone.goal : 0;
		progressTxt.text = goal > 0 ? string.Format("{0}/{1}", collection.progress, goal) : collection.progress.ToString();
		if (progressBar != null)
		{
			progressBar.fillAmount = goal > 0 ? Mathf.Clamp01(collection.progress / (float)goal) : 1f;
		}
		if (collectionImage != null && !string.IsNullOrEmpty(collection.image))
		{
			collectionImage.ImageRef = new ImageRef(collection.image);
		}
		claimButton.gameObject.SetActive(collection.claimable);
		// Without this, each call to Set would stack another claim listener on the same button.
		claimButton.onClick.RemoveAllListeners();
		claimButton.onClick.AddListener(() => onClaim(collection));
	}
}
