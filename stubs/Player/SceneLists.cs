// Stand-in for Unity's player: what the scenes' and prefabs' list fields hold, as their files would (the engine
// stand-in fills a list field with that many placeholders): owner kind, field, count; and the component fields that
// point at a component on the owner's own object or that the file leaves empty; and what the asset bundles hold.
using UnityEngine.SceneManagement;

namespace Stubs.Player
{
	public static class SceneLists
	{
		public static void Register()
		{
			// an image a WebSprite shows by its file comes from the bundle images_<file>, which holds its texture
			SceneTable.BundleHolds("images_", typeof(UnityEngine.Texture2D));
			// the galaxy map: a star's three places; a battle's rewards: three difficulty stars
			SceneTable.ListLength(typeof(SectorMapStar), "mapPlaces", 3);
			SceneTable.ListLength(typeof(RewardsPanel), "difficultyStars", 3);
			// the gauntlet: five crew slots, three featured traits, three loot boxes; a contest shows six rolls a side
			SceneTable.ListLength(typeof(GauntletPanel), "gauntletCrew", 5);
			SceneTable.ListLength(typeof(GauntletPanel), "featuredTraits", 3);
			SceneTable.ListLength(typeof(GauntletPanel), "featuredTraitsInfo", 3);
			SceneTable.ListLength(typeof(GauntletInfoState), "lootBoxes", 3);
			SceneTable.OnOwnObject(typeof(GauntletCrewPrefab), "crewCard");
			SceneTable.LeftEmpty(typeof(GauntletCrewPrefab), "parent");
			SceneTable.ListLength(typeof(GauntletCrewPrefab), "featuredSkillImg", 3);
			SceneTable.ListLength(typeof(GauntletCrewPrefab), "traits", 3);
			SceneTable.ListLength(typeof(GauntletOpponentsPanel), "opponentList", 3);
			SceneTable.ListLength(typeof(ContestPanel), "crewList", 5);
			SceneTable.ListLength(typeof(ContestPanel), "playerRollsTxt", 6);
			SceneTable.ListLength(typeof(ContestPanel), "opponentRollsTxt", 6);
			SceneTable.ListLength(typeof(ContestPanel), "playerCritObjs", 6);
			SceneTable.ListLength(typeof(ContestPanel), "opponentCritObjs", 6);
			SceneTable.ListLength(typeof(GauntletLootBoxParticle), "qualityColors", 5);
			// the arena: a card per division, two leaderboard tabs, three opponents to fight, the ship's action slots
			SceneTable.ListLength(typeof(PvpDivisionsPanel), "divisionItems", 2);
			SceneTable.ListLength(typeof(PvpLeaderboard), "leaderboardTabs", 2);
			SceneTable.ListLength(typeof(PVPMatchPanel), "fightBtns", 3);
			SceneTable.ListLength(typeof(PVPMatchPanel), "opponentItems", 3);
			SceneTable.ListLength(typeof(PVPBattleStationsDisplay), "shipSlots", 3);
			SceneTable.ListLength(typeof(PVPBattleStationsDisplay), "actionSlots", 4);
			SceneTable.ListLength(typeof(PVPMatchPanel), "battleMusic", 2);
			// an arena battle's rewards: four stat bars a side (damage, hull, shields, hits)
			SceneTable.ListLength(typeof(RewardsPanel.PVPStats), "pvpSlider", 4);
			// a season: its two exclusive crew portraits and five rarity stars; a tier: the four bursts of its highlight frame
			SceneTable.ListLength(typeof(Game.Activities.SeasonTierDisplay), "_bursts", 4);
			SceneTable.ListLength(typeof(Game.Activities.SeasonDisplay), "_exclusiveCrewSprites", 2);
			SceneTable.ListLength(typeof(Game.Activities.SeasonDisplay), "_rarityStars", 5);
			// a shuttle mission: up to three crew slots
			SceneTable.ListLength(typeof(ShuttlePanel), "crewSlots", 3);
			// a gather event: a goal to choose for each of up to three factions
			SceneTable.ListLength(typeof(GatherQuestPanel), "gatherFactionItems", 3);
			// the store: ten reward slots of a purchase's results; the anti-macro question's three crew to choose from
			SceneTable.ListLength(typeof(PurchaseResultsPanel), "rewardList", 10);
			SceneTable.ListLength(typeof(AntiMacroPopup), "answerSprites", 3);
			SceneTable.ListLength(typeof(AntiMacroPopup), "answerButtons", 3);
			SceneTable.ListLength(typeof(AntiMacroPopup), "answerReactions", 3);
			// crew details: the big card's four equipment slots; the battle start panel's five battle stations
			SceneTable.ListLength(typeof(CrewCardXL), "eqpSlots", 4);
			// with collections on, crew details show a crew member's three skills, base and buffed
			SceneTable.ListLength(typeof(CrewDetailsPanel), "_baseSkillDisplays", 3);
			SceneTable.ListLength(typeof(CrewDetailsPanel), "_buffedSkillDisplays", 3);
			SceneTable.ListLength(typeof(CrewDetailsPanel), "_skillDisplayHolders", 3);
			SceneTable.ListLength(typeof(BattleStationsDisplay), "actionSlots", 5);
			// a battle action's look by the stat it boosts (attack, evasion, accuracy); the battle's music tracks; the
			// battle panel's action buttons, the player's and the enemy's
			SceneTable.ListLength(typeof(ShipBattleActionDisplay), "statDisplay", 3);
			SceneTable.ListLength(typeof(ShipBattleActionButton), "statParticle", 3);
			SceneTable.ListLength(typeof(ShipBattleStartPanel), "battleMusic", 2);
			SceneTable.ListLength(typeof(ShipBattlePanel), "battleMusic", 2);
			SceneTable.ListLength(typeof(ShipBattlePanel), "actionButtons", 4);
			SceneTable.ListLength(typeof(ShipBattlePanel), "enemyActions", 4);
			SceneTable.Sets(typeof(TelveVia.BattleShotManager), ShotBuckets);
			SceneTable.Sets(typeof(ShipBattlePanel), BattlePanel);
			SceneTable.Sets(typeof(ShipBattleAttackTextManager), texts => ((ShipBattleAttackTextManager)texts).DamageTextPoolSize = 10);
			// the space camera is its scene's main camera (Camera.main), as its tag says in the scene file
			SceneTable.Sets(typeof(SpaceCamera), camera => camera.gameObject.tag = "MainCamera");
		}

		// The battle panel's scene: its canvas draws through its own camera (the panel's particle camera, which the
		// floating damage texts stand under); the lines the opponent says when the battle ends.
		static void BattlePanel(UnityEngine.Component panel)
		{
			var battle = (ShipBattlePanel)panel;
			battle.playerWinDialogues = new[] { "You have won this round, Captain." };
			battle.opponentWinDialogues = new[] { "Your ship is no match for mine." };
			var canvas = Host.Own<UnityEngine.Canvas>(panel.gameObject) ?? panel.gameObject.AddComponent<UnityEngine.Canvas>();
			if (canvas.worldCamera != null)
			{
				return;
			}
			var camera = SceneTable.MakeObject("particleCamera", panel.transform, typeof(UnityEngine.Camera));
			canvas.renderMode = UnityEngine.RenderMode.ScreenSpaceCamera;
			canvas.worldCamera = Host.Own<UnityEngine.Camera>(camera);
		}

		// The battle's shot manager prefab: the shot buckets its editor script makes (InitBuckets), each with a camera
		// clip of a few seconds.
		static void ShotBuckets(UnityEngine.Component component)
		{
			var manager = (TelveVia.BattleShotManager)component;
			manager.InitBuckets();
			foreach (var bucket in manager.buckets)
			{
				var clip = new UnityEngine.AnimationClip();
				clip.SetCurve("", typeof(UnityEngine.Transform), "localPosition.z", UnityEngine.AnimationCurve.Linear(0f, 0f, 2f, 0f));
				bucket.clips = new[] { clip };
			}
		}
	}
}
