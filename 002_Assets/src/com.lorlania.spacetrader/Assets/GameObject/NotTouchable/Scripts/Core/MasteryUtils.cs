/*
 * Maps quest mastery tiers to localized names, icons and unlock rules. A tier's integer value
 * indexes the parallel unlockSymbols and lockedMsgKeys arrays, whose index 0 holds null so the
 * lowest tier needs no feature unlock. MinLevel turns a tier's symbol into a character level
 * through the server's feature-unlock config, and LevelLocked and LevelLockedMessage build on that
 * result.
 */
using UnityEngine;

public static class MasteryUtils
{
	private const string BUNDLE_NAME = "atlas_stt_icons_info";

	public static int NUM_MASTERIES = 3;
	public static string[] unlockSymbols = {
		null,
		"gf_elitemastery",
		"gf_epicmastery"
	};
	public static string[] lockedMsgKeys = {
		null,
		"EliteMasteryUnlock",
		"EpicMasteryUnlock"
	};

	private static readonly ImageRef STANDARD_ICON = new ImageRef("mastery_lowest_icon", BUNDLE_NAME);
	private static readonly ImageRef ELITE_ICON = new ImageRef("mastery_medium_icon", BUNDLE_NAME);
	private static readonly ImageRef EPIC_ICON = new ImageRef("mastery_highest_icon", BUNDLE_NAME);
	private static readonly ImageRef BUG_ICON = new ImageRef("mastery_highest_icon", BUNDLE_NAME);

	public static string ToLocalizedName(Quest.MasteryLevel mastery)
	{
		return LanguageManager.Get("mastery_" + ((int)mastery));
	}

	public static int MinLevel(Quest.MasteryLevel mastery) {
		string unlockSymbol = unlockSymbols[(int)mastery];
		// A null symbol gives 0, so the first tier is unlocked at any character level of zero or
		// more.
		if (unlockSymbol == null) return 0;
		return ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature(unlockSymbol);
	}

	public static bool LevelLocked(Quest.MasteryLevel mastery) {
		return Account.Instance.character.level < MinLevel(mastery);
	}

	public static string LevelUnlockedMessage(Quest.MasteryLevel mastery, int levelMin) {
		// The tier's message key is formatted with levelMin as its argument.
		return LanguageManager.Get(lockedMsgKeys[(int)mastery], levelMin);
	}

	public static string LevelLockedMessage(Quest.MasteryLevel mastery)
	{
		return LanguageManager.Get("MasteryCaptainUnlockShort", ToLocalizedName(mastery), MinLevel(mastery));
	}

	public static string CompletionLockMessage(Quest.MasteryLevel mastery)
	{
		return LanguageManager.Get("MasteryLocked", ToLocalizedName(mastery - 1));
	}

	public static Quest.MasteryLevel AdjacentMastery(Quest.MasteryLevel currentMastery, int direction)
	{
		int offsetMastery = (int)currentMastery + direction;
		// Adding NUM_MASTERIES before the second modulo keeps negative offsets in range. For
		// example, from value 0 with direction -1, -1 % 3 is -1, and (-1 + 3) % 3 is 2, so it
		// wraps to the last tier.
		offsetMastery = (offsetMastery % MasteryUtils.NUM_MASTERIES + MasteryUtils.NUM_MASTERIES) % MasteryUtils.NUM_MASTERIES;
		return (Quest.MasteryLevel)offsetMastery;
	}

	public static ImageRef ToIconRef(Quest.MasteryLevel mastery)
	{
		switch (mastery)
		{
			case (Quest.MasteryLevel.Standard):
				return STANDARD_ICON;
			case (Quest.MasteryLevel.Elite):
				return ELITE_ICON;
			case (Quest.MasteryLevel.Epic):
				return EPIC_ICON;
		}
		// Any value outside the three handled cases returns BUG_ICON.
		return BUG_ICON;
	}
}
