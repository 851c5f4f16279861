using UnityEngine;
using TMPro;

// A feature unlocked by the new captain level, shown among the level-up rewards.
public class LevelRewardItem : MonoBehaviour
{
	public WebSprite icon;
	public TextMeshProUGUI nameTxt;
	public TextMeshProUGUI descriptionTxt;

	ConfigFromServer.FeaturesUnlockConfig.GameFeature _gameFeature;

	public ConfigFromServer.FeaturesUnlockConfig.GameFeature gameFeature
	{
		get { return _gameFeature; }
		set
		{
			_gameFeature = value;
			if (value == null)
			{
				return;
			}
			icon.ImageRef = value.icon;
			nameTxt.text = value.name;
			descriptionTxt.text = value.description;
		}
	}
}
