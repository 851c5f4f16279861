using System.Collections.Generic;
using UnityEngine;

public partial class ConfirmationPopupPanel
{
	public RewardScrollView rewardScrollView;
	public RectTransform fuelTankRoot;
	public ItemDisplay fuelItemPrefab;

	partial void SetItems(Builder builder)
	{
		rewardScrollView.gameObject.SetActive(builder._rewards != null);
		if (builder._rewards != null)
		{
			rewardScrollView.Set(builder._rewards.ToArray(), builder._animateRewards);
		}
		fuelTankRoot.ClearChildren();
		fuelTankRoot.gameObject.SetActive(builder._fuelComponents != null);
		if (builder._fuelComponents == null)
		{
			return;
		}
		foreach (FuelComponentDisplay component in builder._fuelComponents)
		{
			if (component.FuelTankQuantity > 0)
			{
				ItemDisplay display = Instantiate(fuelItemPrefab, fuelTankRoot, false);
				display.Set(component.Item, component.FuelTankQuantity, UIConfig.UIColor.White, component.FuelTankQuantity.ToString(), false);
			}
		}
	}

	public partial class Builder
	{
		internal List<Reward> _rewards;
		internal bool _animateRewards;
		internal List<FuelComponentDisplay> _fuelComponents;

		public Builder Rewards(List<Reward> rewards, bool animate)
		{
			_rewards = rewards;
			_animateRewards = animate;
			return this;
		}

		public Builder FuelTank(List<FuelComponentDisplay> fuelComponents)
		{
			_fuelComponents = fuelComponents;
			return this;
		}
	}
}
