/*
 * Builds the card for one VIP level: its title, points cost, a highlight shown only while the
 * account's VIP level equals it, and one VipBenefitsItemSm per benefit heading. Set subscribes to
 * VIP level changes for the highlight, and OnDisable or CleanUp unsubscribe. The builder structs
 * share one StringBuilder: each heading clears it, Value and Unlocks append dash lines, and Build
 * adds an item only if text was added, so headings with no change at this level are left out.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class VipBenefitsItemLg : MonoBehaviour
{
	public TextMeshProUGUI vipLevel;
	public TextMeshProUGUI vipCost;
	public VipBenefitsItemSm vipFeaturesItem;
	public RectTransform featuresRoot;
	public Scrollbar scrollBar;
	public ScrollRect scrollRect;
	public CanvasGroup currentLvlGroup;

	private int _level;

	public void Set(int level = 1, StringBuilder stringBuilder = null)
	{
		_level = level;

		// Removing first keeps a repeated Set from adding the handler twice.
		RemoveListener();
		Account.Instance.OnVipLevelChange += VipLevelChanged;
		// Called once directly so the highlight is right before any change event.
		VipLevelChanged();

		ConfigFromServer.VipConfig vipConfig = ConfigFromServer.Instance.vip;
		ConfigFromServer.VipValues values = vipConfig.values;

		vipLevel.text = LanguageManager.Get("Level") + level;
		vipCost.text = vipConfig.pointsForLevel[_level].ToString();

		featuresRoot.ClearChildren();

		// Callers may pass one builder to reuse across cards; it is cleared per heading.
		if (stringBuilder == null)
		{
			stringBuilder = new StringBuilder();
		}

		Builder builder = new Builder(this, level, stringBuilder);

		HeadingBuilder unlocks = builder.Heading("VipHeadingFeatureUnlocks");
		unlocks.Unlocks();
		unlocks.Build();

		HeadingBuilder dilithium = builder.Heading("VipHeadingDilithiumBonus");
		dilithium.Value(values.bonusPremiumPurchasable, "VipBonusDilithium");
		dilithium.Build();

		HeadingBuilder daily = builder.Heading("VipHeadingDaily");
		daily.Value(values.minimumCrewLevelForAvatar, "VipAvatarLevel");
		daily.Value(values.bonusNonpremium, "VipBonusNonpremium");
		daily.Value(values.energyExchangesPerDay, "VipEnergyExchanges");
		daily.Value(values.scanSpeedupsPerDay, "VipScanSpeedups");
		daily.Value(values.eventTickets, "VipEventTickets");
		daily.Value(values.crewLimitBonus, "VipCrewLimitBonus");
		daily.Value(values.cadetTicketExchangesPerDay, "VipCadetTicketExchanges");
		daily.Value(values.pvpTicketExchangesPerDay, "VipPvpTicketExchanges");
		daily.Value(values.replicatorUses, "VipReplicationUsage");
		daily.Build();
	}

	void OnDisable()
	{
		RemoveListener();
	}
	
	void VipLevelChanged()
	{
		currentLvlGroup.SetVisible(Account.Instance.vipLevel == _level);
	}

	public void CleanUp()
	{
		featuresRoot.ClearChildren();
		RemoveListener();
	}

	void RemoveListener()
	{
		Account.Instance.OnVipLevelChange -= VipLevelChanged;
	}

	struct Builder
	{
		private readonly int _level;
		private readonly VipBenefitsItemLg _item;
		private readonly StringBuilder _stringBuilder;

		public Builder(VipBenefitsItemLg item, int level, StringBuilder builder)
		{
			_level = level;
			_item = item;
			_stringBuilder = builder;
		}

		public HeadingBuilder Heading(string titleKey)
		{
			return new HeadingBuilder(_item, _level, _stringBuilder, titleKey);
		}
	}

	struct HeadingBuilder
	{
		private readonly string _titleKey;
		private readonly int _level;
		private readonly VipBenefitsItemLg _item;
		private readonly StringBuilder _stringBuilder;

		public HeadingBuilder(VipBenefitsItemLg item, int level, StringBuilder builder, string titleKey)
		{
			_level = level;
			_item = item;
			_stringBuilder = builder;
			_titleKey = titleKey;
			// Clears the shared builder, so each heading must be built before the next Heading
			// call, or its text is lost.
			_stringBuilder.Length = 0;
		}

		public void Value(int[] values, string key)
		{
			// Only benefits that differ from the previous level are listed, e.g. values {0, 2, 2}
			// add the line for 2 at level 1 and nothing at level 2; level must be at least 1 since
			// level - 1 is read, and a null array is skipped.
			if (values != null && values[_level] != values[_level - 1])
			{
				if (_stringBuilder.Length > 0)
				{
					_stringBuilder.AppendLine();
				}
				_stringBuilder.Append("- ");
				_stringBuilder.Append(LanguageManager.Get(key, values[_level]));
			}
		}

		public void Unlocks()
		{
			ConfigFromServer.VipConfig vipConfig = ConfigFromServer.Instance.vip;

			// Lists every unlock whose level equals this one, by its configured name.
			foreach (var unlock in vipConfig.unlocks)
			{
				if (unlock.Value.level == _level)
				{
					if (_stringBuilder.Length > 0)
					{
						_stringBuilder.AppendLine();
					}
					_stringBuilder.Append("- ");
					_stringBuilder.Append(unlock.Value.name);
				}
			}
		}

		public void Build()
		{
			if (_stringBuilder.Length > 0)
			{
				VipBenefitsItemSm vipFeaturesItem = (VipBenefitsItemSm)Instantiate(_item.vipFeaturesItem);
				// worldPositionStays false makes it take the layout root's space.
				vipFeaturesItem.transform.SetParent(_item.featuresRoot, false);
				vipFeaturesItem.benefitsTitleTxt.text = LanguageManager.Get(_titleKey);
				vipFeaturesItem.benefitsDescTxt.text = _stringBuilder.ToString();
			}
		}
	}
}
