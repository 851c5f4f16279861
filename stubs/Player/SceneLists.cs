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
			// an icon an ImageRef names in an atlas comes from the bundle of that atlas, which holds its SpriteAtlasInfo
			SceneTable.BundleHolds("atlas_stt_icons_info", typeof(SpriteAtlasInfo), Atlas("bug_icon", "cadet_icon", "captain_xp_icon", "checkmark_full_icon", "energy_icon",
				"event_attn_icon", "event_end_icon", "event_expedition_ticket_icon", "event_faction_missions_icon", "exclamation_icon", "fleet_rank_admiral_icon",
				"fleet_rank_ensign_icon", "fleet_rank_lt_icon", "fleetmarker_icon", "honor_currency", "icon_command_skill", "icon_diplomacy_skill",
				"icon_engineering_skill", "icon_medicine_skill", "icon_science_skill", "icon_security_skill", "lock_icon", "loot_crate_open",
				"mastery_highest_icon", "mastery_lowest_icon", "mastery_medium_icon", "pe_currency_icon", "pp_currency_icon", "question_icon",
				"recommended_empty", "recommended_full", "reward_consumable_icon", "sb_accuracy", "sb_advantage", "sb_boarding", "sb_cloak", "sb_crit_bonus",
				"sb_crit_chance_increase", "sb_evasion", "sb_hull_repair", "sb_phaser_torpedo_attack", "sb_shield_regeneration", "sb_shields",
				"sb_torpedo_attack", "ship_icon", "shuttle_icon", "soft_currency_icon", "starfleet_icon", "supply_kit_equipment", "video_icon"));
			SceneTable.BundleHolds("atlas_stt_icons_features_info", typeof(SpriteAtlasInfo), Atlas("pvp_division_high", "pvp_division_low", "pvp_division_med"));
			SceneTable.BundleHolds("atlas_stt_icons2_info", typeof(SpriteAtlasInfo), Atlas("icon_shipability_blockedBoarding", "icon_shipability_disruptShield"));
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
			SceneTable.Under(typeof(GauntletCrewPrefab), "fatigueObject", "fatigueTxt");
			SceneTable.Under(typeof(GauntletCrewPrefab), "disableObject", "reviveBtn");
			SceneTable.Under(typeof(GauntletCrewPrefab), "timerBox", "timerTxt", "timerInfoTxt");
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
			// its groups: the video speed-up, the progress, the chance bar, the boost chosen, the event's bonus
			SceneTable.Under(typeof(ShuttlePanel), "watchVideoSpeedUpGroup", "watchVideoTxt", "watchVideoBtn", "normalSpeedUpTxt", "normalSpeedUpBtn");
			SceneTable.Under(typeof(ShuttlePanel), "progressGroup", "progressText");
			SceneTable.Under(typeof(ShuttlePanel), "chanceBarGroup", "chanceSlider", "boostSlider", "chanceText");
			SceneTable.Under(typeof(ShuttlePanel), "consumableGroup", "boostHeaderText", "boostBodyText", "itemSlotControl");
			SceneTable.Under(typeof(ShuttlePanel), "eventInfoGroup", "eventBonusText");
			SceneTable.Under(typeof(ShuttlePanel), "rewardConsumableTextGroup", "rewardConsumableText");
			// a gather event: a goal to choose for each of up to three factions, in the group that shows the choice; the
			// adventures' list in its own group
			SceneTable.ListLength(typeof(GatherQuestPanel), "gatherFactionItems", 3);
			SceneTable.Under(typeof(GatherQuestPanel), "gatherAdventuresGroup", "gatherAdventureList");
			SceneTable.Sets(typeof(GatherQuestPanel), panel =>
			{
				var gather = (GatherQuestPanel)panel;
				foreach (var item in gather.gatherFactionItems)
				{
					item.transform.SetParent(gather.factionItemsGroup.transform, false);
				}
			});
			// the events hub's community goals: a goal's progress for each of up to three factions, shown in its root
			SceneTable.ListLength(typeof(EventGoalProgressPoller), "goals", 3);
			SceneTable.Under(typeof(EventGoalProgressPoller.GoalUI), "root", "currentVPAmount", "totalVPAmount", "vpProgressBar", "nextRewardItem");
			// a narrative quest's screen offers up to three answers
			SceneTable.ListLength(typeof(MissionResponsePanel.UIElements), "optionButtons", 3);
			SceneTable.Under(typeof(MissionResponsePanel.UIElements), "optionBtnGroup", "optionButtons");
			SceneTable.Under(typeof(MissionResponsePanel.UIElements), "confirmBtnGroup", "confirmBtn", "cancelBtn");
			SceneTable.Under(typeof(MissionResponsePanel.UIElements), "continueGroup", "panelBtn");
			SceneTable.Under(typeof(MissionResponsePanel.UIElements), "rewardGroup", "rewardScroller");
			SceneTable.Under(typeof(MissionResponsePanel.UIElements), "disputePointsGroup", "disputePoints");
			// the store: ten reward slots of a purchase's results; the anti-macro question's three crew to choose from
			SceneTable.ListLength(typeof(PurchaseResultsPanel), "rewardList", 10);
			SceneTable.ListLength(typeof(PurchaseResultsPanel), "crewChoices", 3);
			SceneTable.ListLength(typeof(PurchaseResultsPanel), "uiSounds", 1);
			SceneTable.Under(typeof(PurchaseResultsPanel), "pickThreeCanvas", "crewChoices");
			SceneTable.ListLength(typeof(AntiMacroPopup), "answerSprites", 3);
			SceneTable.ListLength(typeof(AntiMacroPopup), "answerButtons", 3);
			SceneTable.ListLength(typeof(AntiMacroPopup), "answerReactions", 3);
			// crew details: the big card's four equipment slots; the battle start panel's five battle stations
			SceneTable.ListLength(typeof(CrewCardXL), "eqpSlots", 4);
			// a crew card shows a crew member's three skills
			SceneTable.ListLength(typeof(CrewCard), "skillDisplays", 3);
			// with collections on, crew details show a crew member's three skills, base and buffed
			SceneTable.ListLength(typeof(CrewDetailsPanel), "_baseSkillDisplays", 3);
			SceneTable.ListLength(typeof(CrewDetailsPanel), "_buffedSkillDisplays", 3);
			SceneTable.ListLength(typeof(CrewDetailsPanel), "_skillDisplayHolders", 3);
			SceneTable.Under(typeof(CrewDetailsPanel), "_baseSkillPanel", "_skillDisplayHolders");
			// each skill's base and buffed displays stand in its holder, which the panel shows and hides
			SceneTable.Sets(typeof(CrewDetailsPanel), panel =>
			{
				var details = (CrewDetailsPanel)panel;
				for (int i = 0; i < details._skillDisplayHolders.Length; i++)
				{
					details._baseSkillDisplays[i].transform.SetParent(details._skillDisplayHolders[i].transform, false);
					details._buffedSkillDisplays[i].transform.SetParent(details._skillDisplayHolders[i].transform, false);
				}
			});
			// the details' groups hold their texts and buttons, a button its text; the big card's overflow group its texts
			SceneTable.Under(typeof(CrewDetailsPanel), "infoDetailsGroup", "infoText", "detailsCloseBtn");
			SceneTable.Under(typeof(CrewDetailsPanel), "actionBtn", "actionBtnText");
			SceneTable.Under(typeof(CrewDetailsPanel), "unlockCrewGrp", "unlockCrewBtn");
			SceneTable.Under(typeof(CrewDetailsPanel), "maxObject", "_maxText");
			SceneTable.Under(typeof(CrewDetailsPanel), "buybackNoneObj", "buybackNoneSprite");
			SceneTable.Under(typeof(CrewCardXL), "overflowGroup", "overflowText", "overflowTimer", "overflowTraitText");
			// a confirmation's buttons and an item's equip, build and replicate buttons hold their texts; the items that a
			// confirmation's fuel tank and a reward list clone come from prefab files
			SceneTable.Under(typeof(ConfirmationPopupPanel.ButtonGroup), "confirmBtn", "confirmTxt");
			SceneTable.Under(typeof(ConfirmationPopupPanel.ButtonGroup), "cancelBtn", "cancelTxt");
			SceneTable.Under(typeof(EquipItemPanel), "equipBtn", "equipTxt");
			SceneTable.Under(typeof(EquipItemPanel), "actionBtn", "actionTxt");
			SceneTable.Under(typeof(EquipItemPanel), "replicateButton", "replicateTxt");
			SceneTable.Sets(typeof(ConfirmationPopupPanel), panel => SceneTable.PrefabField(panel, "fuelItemPrefab"));
			SceneTable.Sets(typeof(RewardScrollView), view => SceneTable.PrefabField(view, "rewardItemPrefab"));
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
			SceneTable.Sets(typeof(FleetHubPanel), FleetHub);
			// the tutorial tooltip's continue button carries its tutorial id, which the tutorial runner looks for
			SceneTable.Sets(typeof(TutorialTooltipPanel), panel => ((TutorialTooltipPanel)panel).characterContinueBtn.gameObject.AddComponent<TutorialID>().tutorial_id = "tutorial_tooltip_continue");
			// the tutorial dialog's parts stand in its character group, the plain tooltip's in its tooltip group
			SceneTable.Under(typeof(TutorialTooltipPanel), "characterGroup", "characterContinueBtn", "characterTxt", "characterNameTxt", "characterImage");
			SceneTable.Under(typeof(TutorialTooltipPanel), "tooltipGroup", "tooltipRect");
			SceneTable.Under(typeof(TutorialTooltipPanel), "tooltipRect", "tooltipTxt", "tooltipIntructionTxt");
			// toggles the file puts in one toggle group: the settings' languages, the timeline's difficulties; the timeline's
			// quest, line and lock items that it clones come from prefab files
			SceneTable.Sets(typeof(SettingsPanel), panel =>
			{
				var settings = (SettingsPanel)panel;
				OneGroup(settings.englishToggle, settings.germanToggle, settings.spanishToggle, settings.portugueseToggle, settings.frenchToggle);
			});
			SceneTable.Sets(typeof(TimelineDisplay), display =>
			{
				var timeline = (TimelineDisplay)display;
				OneGroup(timeline.diffLowBtn, timeline.diffMedBtn, timeline.diffHighBtn);
				foreach (var field in new[] { "questItemPrefab", "questLinePrefab", "questLockPrefab" })
				{
					SceneTable.PrefabField(display, field);
				}
			});
			SceneTable.Sets(typeof(ShipBattleAttackTextManager), texts => ((ShipBattleAttackTextManager)texts).DamageTextPoolSize = 10);
			// the HUD's offers stand in the groups that show and hide them
			SceneTable.Under(typeof(HUD), "specialOfferGroup", "specialOfferPopup");
			SceneTable.Under(typeof(HUD), "adaptiveOfferGroup", "adaptiveOfferPopup");
			// the item info popup's and the rewards panel's views: each view's root object (obj) holds the rest of it
			foreach (var owner in new[] { typeof(ItemInfoPopup), typeof(RewardsPanel), typeof(ActionPreviewPopup) })
			{
				foreach (var view in owner.GetNestedTypes())
				{
					if (view.GetField("obj") != null)
					{
						SceneTable.Under(view, "obj");
					}
				}
			}
			// an item's tile shows the count held beside a store item's amount only when the store asks (amountObjBonus)
			SceneTable.StartsHidden(typeof(ItemDisplay), "amountObjBonus");
			SceneTable.Under(typeof(ItemDisplay), "amountObjBonus", "txtAmountBonus");
			SceneTable.Under(typeof(ItemDisplay), "amountObj", "txtAmount");
			// a training item's progress ring is the one the training popup hands its tile (TrainingPopUpPanel.cs:77)
			SceneTable.LeftEmpty(typeof(ItemDisplay), "progressControl");
			// a special reward's amount stands in the group it fades out for a crew member or a ship
			SceneTable.Under(typeof(SpecialRewardPopup), "amountObj", "txtAmount");
			// a squadron list row: a group for each kind of row, which the row's kind shows
			SceneTable.Under(typeof(MemberActivityPrefab), "squadronGrp", "squadNameTxt", "squadScoreTxt", "squadManageBtn");
			SceneTable.Under(typeof(MemberActivityPrefab), "memberGrp", "avatar", "rankSprite", "memberNameTxt", "memberScoreTxt", "memberRankTxt", "inviteToSquadBtn", "activeObj", "squadLeaderObj");
			SceneTable.Under(typeof(MemberActivityPrefab), "joinGrp", "joinSquadronBtn", "closedObj");
			SceneTable.Under(typeof(MemberActivityPrefab), "createGrp", "createSquadronBtn");
			// a friend's row: its remove button waits, faded out, for the list's remove toggle
			SceneTable.StartsHidden(typeof(FriendListItemPrefab), "removeBtnCanvas", true);
			SceneTable.Under(typeof(FriendListItemPrefab), "removeBtnCanvas", "removeFriendBtn");
			// the friends panel's add-a-friend popup waits faded out for its add button
			SceneTable.StartsHidden(typeof(FriendPanel), "addFriendPopupGroup", true);
			SceneTable.Under(typeof(FriendPanel), "addFriendPopupGroup", "addFriendSendBtn", "addFriendCloseBtn", "addFriendInputField");
			// the purchase results' buttons stand in the groups that show them once the reveal lets them be pressed
			SceneTable.Under(typeof(PurchaseResultsPanel), "dismissBtnGrp", "btnDismissAllCrew", "dismissAllBtnItemDisplay");
			SceneTable.Under(typeof(PurchaseResultsPanel), "displayPurchaseBtn", "summonAgainBtn", "continueBtn");
			SceneTable.Under(typeof(PurchaseResultsPanel), "nextGrp", "nextBtn");
			// the rewards panel's titles stand in the headers it shows one of; the purchase popup's video button in its container
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.successHeader", "successTxt");
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.failureHeader", "failureTxt");
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.critSuccessGroup", "critSuccessTxt");
			SceneTable.Under(typeof(PurchasePopupPanel), "watchVideoContainer", "watchVideoBtn");
			// the rewards panel's other groups hold their parts (a failure's buttons, the difficulty's, the warp buttons, the
			// story, the level-up's, the arena's, the crew's and each reward list), a button its text
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.failureInfo", "failBtnTitle", "failCrewBtn", "failCrewShopBtn", "failShipShopBtn");
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.difficultyInfo", "difficultyUnlockedTxt", "difficultyTxt", "difficultyImg", "jackpotGroup", "difficultyPlayBtn", "difficultyChallengeGroup");
			SceneTable.Under(typeof(RewardsPanel), "difficultyChallengeGroup", "difficultyStars", "jackpotCompletionTxt");
			SceneTable.Under(typeof(RewardsPanel), "jackpotGroup", "difficultyJackpotTxt", "difficultyJackpotMaxTxt");
			SceneTable.Under(typeof(RewardsPanel), "warpButtonsGroup", "warpButtons");
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.storyContent", "storyTxt");
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.levelUpInfo", "levelUpNumber", "levelUpFeatureUnlockRoot");
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.pvpResults", "pvpBigLabel", "pvpSmallLabel", "pvpRankTxt");
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.crewRewards", "crewCardRoot");
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.characterRewards", "characterRewardGroup");
			SceneTable.Under(typeof(RewardsPanel), "characterRewardGroup", "characterRewards");
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.itemRewards", "itemRewardGroup");
			SceneTable.Under(typeof(RewardsPanel), "itemRewardGroup", "rewardsScroller");
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.bonusRewards", "bonusRewardGroup");
			SceneTable.Under(typeof(RewardsPanel), "bonusRewardGroup", "bonusrewardsScroller");
			SceneTable.Under(typeof(RewardsPanel), "displayObjects.factionWinnerRewards", "factionwinnerRewardGroup");
			SceneTable.Under(typeof(RewardsPanel), "factionwinnerRewardGroup", "factionwinScroller");
			SceneTable.Under(typeof(RewardsPanel), "actionBtn", "actionTxt");
			SceneTable.Under(typeof(RewardsPanel), "secondaryBtn", "secondaryTxt");
			SceneTable.Under(typeof(RewardsPanel), "levelActionBtn", "levelActionTxt");
			SceneTable.Under(typeof(RewardsPanel), "levelSecondaryBtn", "levelSecondaryTxt");
			SceneTable.Under(typeof(RewardsPanel), "difficultyPlayBtn", "difficultyPlayTxt");
			SceneTable.Sets(typeof(RewardsPanel), RewardsParts);
			// the purchase popup's shortage offer stands in its offer group, its confirm button in its confirm group, the
			// exchange's amount in its content
			SceneTable.Under(typeof(PurchasePopupPanel), "offerObj", "storeLayout");
			SceneTable.Under(typeof(PurchasePopupPanel), "confirmObj", "confirmBtn");
			SceneTable.Under(typeof(PurchasePopupPanel), "contentObj", "contentGroup");
			SceneTable.Under(typeof(PurchasePopupPanel), "contentGroup", "obtainCountTxt", "targetCurrencyImg");
			SceneTable.Under(typeof(DaboStorePrefab), "videoContainer", "watchVideoBtn");
			// the crew gallery: its view waits hidden until the gallery opens
			SceneTable.StartsHidden(typeof(CrewDetailsGallery), "galleryObj");
			SceneTable.Under(typeof(CrewDetailsGallery), "galleryObj");
			// a dispute: a row, a resolve button and a reward for each of up to two factions
			SceneTable.ListLength(typeof(DisputePanel), "factionItems", 2);
			SceneTable.ListLength(typeof(DisputePanel), "resolveBtns", 2);
			SceneTable.ListLength(typeof(DisputePanel), "factionRewards", 2);
			// the fleet hub: the fleet's view (its left panel, the starbase, its modules) and the leave button's label; the popups
			// wait hidden; the search and its list stand beside them, for fleets to join and players to invite
			SceneTable.Under(typeof(FleetHubPanel), "leaveFleetBtn", "leaveFleetBtnText");
			SceneTable.Under(typeof(FleetHubPanel), "starbaseGroup", "starbaseBtn", "starbaseLevelTxt");
			SceneTable.Under(typeof(FleetHubPanel), "fleetHubActivityContainer", "fleetName", "fleetRank", "writeMOTDBtn", "motdText", "fleetInfoBtn", "fleetMgmtBtn", "fleetSplashImg", "admiralAvatar", "starbaseGroup",
				"fleetHubActivitySubContainer");
			SceneTable.Under(typeof(FleetHubPanel), "fleetHubActivitySubContainer", "fleetActivitiesModule", "fleetMemberActivityModule", "fleetSettingsModule", "fleetLeaderboardModule",
				"_fleetLeaderboardModuleV2", "squadModuleInfoBtn");
			// out of a fleet: the promo, or the creation of a fleet, under the intro
			SceneTable.Under(typeof(FleetHubPanel), "fleetPromoContainer", "promoSprite", "autoJoinBtn", "showFleetJoinStateBtn");
			SceneTable.Under(typeof(FleetHubPanel), "createAndJoinContainer", "filterAllBtn", "filterOpenBtn", "createFleetBtn", "fleetListRoot", "fleetCreateNameInput",
				"fleetCreateNameInputPlaceholder", "fleetCreateNameInputComp", "fleetNameAvail", "fleetEnrollmentFlipper", "fleetLevelRestrictionFlipper", "fleetIconFlipper");
			SceneTable.Under(typeof(FleetHubPanel), "fleetHubIntroContainer", "fleetPromoContainer", "createAndJoinContainer", "openPromoBtn", "closeIntroBtn");
			foreach (var popup in new[] { "motdPopup", "fleetInfoPopup", "fleetInviteMemberPopup", "fleetManagePopup", "squadAddMemberPopup", "squadronCreatePopup", "squadronSettingsPopup" })
			{
				SceneTable.StartsHidden(typeof(FleetHubPanel), popup);
			}
			SceneTable.Under(typeof(FleetHubPanel), "motdPopup", "closeMotdBtn", "submitMotdBtn", "motdField", "motdFieldPlaceholder");
			SceneTable.Under(typeof(FleetHubPanel), "fleetInfoPopup", "guestViewContainer", "guestJoinBtn", "guestJoinRequestTxt", "guestBackBtn");
			SceneTable.Under(typeof(FleetHubPanel), "fleetInviteMemberPopup", "fleetInviteMemberInput", "fleetInviteMemberInputPlaceholder", "fleetInviteMemberInviteBtn",
				"fleetInviteMemberCloseBtn", "fleetInviteMemberNote");
			SceneTable.Under(typeof(FleetHubPanel), "fleetManagePopup", "mgmtInviteBtn", "mgmtCloseBtn", "actionsLeader", "actionsAnyMember");
			SceneTable.Under(typeof(FleetHubPanel), "actionsLeader", "mgmtEnrollmentFlipper", "mgmtChangeBtn");
			SceneTable.Under(typeof(FleetHubPanel), "squadAddMemberPopup", "squadAddMemberCloseBtn");
			// the player inspector: the fleet's rank and actions in their group, the bridge crew in theirs
			SceneTable.Under(typeof(PlayerInspectorPanel), "fleetModuleGrp", "currentRankSprite", "currentRankTxt", "fleetModuleTitleTxt", "promoteBtn", "promoteLeaderBtn",
				"promoteSquadLeaderBtn", "demoteBtn", "dismissSquadBtn", "dimissFleetBtn");
			SceneTable.Under(typeof(PlayerInspectorPanel), "bridgeCrewObj", "bridgeCrewRoot", "bridgeCrew");
			// templates the code clones: prefab files, or (the activities' rows, which the list shows) hidden in the scene
			SceneTable.Sets(typeof(MOTDPanel), panel => SceneTable.PrefabField(panel, "additionalPrefab"));
			SceneTable.Sets(typeof(LevelUpPanel), panel =>
			{
				SceneTable.PrefabField(panel, "rewardItemPrefab");
				SceneTable.PrefabField(panel, "levelUpFeatureUnlockPrefab");
			});
			SceneTable.Sets(typeof(DailyActivityPanel), panel => SceneTable.PrefabField(panel, "activityItemPrefab"));
			SceneTable.Sets(typeof(FleetHubSearchableList), list =>
			{
				SceneTable.PrefabField(list, "fleetListBoxPrefab");
				SceneTable.PrefabField(list, "playerListPrefab");
			});
			SceneTable.Sets(typeof(FleetActivitiesModule), module =>
			{
				SceneTable.PrefabField(module, "fleetActivityPrefab");
				SceneTable.PrefabField(module, "memberListPrefab");
			});
			foreach (var row in new[] { "basic", "dailyReward", "energyBoostWindow", "monthlyCard" })
			{
				SceneTable.StartsHidden(typeof(Game.Activities.DailyActivitiesDisplay.ActivityPrefabConfig), row);
			}
			// a voyage dilemma: the dilemma (each option's text and crew on its button), its outcome, the locked option's note
			SceneTable.Under(typeof(VoyageDilemmaPanel), "option1Button", "option1txt", "option1crew");
			SceneTable.Under(typeof(VoyageDilemmaPanel), "option2Button", "option2txt", "option2crew");
			SceneTable.Under(typeof(VoyageDilemmaPanel), "option3Button", "option3txt", "option3crew");
			SceneTable.Under(typeof(VoyageDilemmaPanel), "dilemmaPanel", "dilemmaHeaderTxt", "dilemmaSynopsisTxt");
			SceneTable.Under(typeof(VoyageDilemmaPanel), "resolutionPanel", "resolutionHeaderTxt", "resolutionSynopsisTxt", "okButton");
			SceneTable.Under(typeof(VoyageDilemmaPanel), "notifyPanel", "notifyCloseButton");
			// more templates the code clones: an item's sources' row, a training item's tile and the crafting panel's rows are
			// prefab files, the training tile's progress ring and the Dabo wheel's prizes wait hidden in the scene (the code shows
			// their clones); the crew's dismiss moment stands in the actor it fades
			SceneTable.Sets(typeof(ItemGetPanel), panel => SceneTable.PrefabField(panel, "getListPrefab"));
			SceneTable.Sets(typeof(TrainingPopUpPanel), panel => SceneTable.PrefabField(panel, "displayPrefab"));
			SceneTable.Sets(typeof(CraftingPanel), panel =>
			{
				foreach (var field in new[] { "getListPrefab", "itemComponentPrefab", "breadCrumbPrefab" })
				{
					SceneTable.PrefabField(panel, field);
				}
			});
			SceneTable.StartsHidden(typeof(TrainingPopUpPanel), "circularProgressControl");
			SceneTable.StartsHidden(typeof(DaboWheelPanel), "jackpotRewardItem");
			SceneTable.StartsHidden(typeof(DaboWheelPanel), "otherRewardItem");
			SceneTable.Under(typeof(CrewDetailSFX), "dismissCrewActor", "dismissCrewImg", "momentTxt");
			// the space camera is its scene's main camera (Camera.main), as its tag says in the scene file
			SceneTable.Sets(typeof(SpaceCamera), camera => camera.gameObject.tag = "MainCamera");
			// the events hub's modules under their root; the squadron module's sections hold their parts
			SceneTable.Sets(typeof(EventsPanel), EventModules);
			SceneTable.Under(typeof(EventsPanel), "mainEventScreen", "moduleRoot", "leaderboardsBtn", "allRewardsBtn", "continueEventBtn", "thresholdProgress");
			SceneTable.Under(typeof(EventLeaderboardPage), "rankingPage");
			SceneTable.Under(typeof(EventRewardsPage), "rewardsPage");
			SceneTable.Under(typeof(SquadronFactionEventModule), "noSquadSection", "joinButton");
			SceneTable.Under(typeof(SquadronFactionEventModule), "memberRoot", "memberTitleText", "memberDescriptionText");
			SceneTable.Under(typeof(SquadronFactionEventModule), "leaderRoot", "bonusPointsText");
			SceneTable.Under(typeof(SquadronFactionEventModule), "inSquadSection", "changeCrewButton", "crewCard", "memberRoot", "leaderRoot", "addIndicator");
			// a skirmish ship's battle stations and actions clone their slots from prefab files; the crew list and the action
			// preview stand beside them, not among the slots, which the displays clear
			SceneTable.Under(typeof(SkirmishBattleStationsDisplay), "_abilityContianer", "_abilityContainerButton", "_shipActionPreviewPrefab");
			SceneTable.Under(typeof(SkirmishShipActionDisplay), "_abilityContianer", "_abilityContainerButton", "_shipActionPreviewPrefab");
			SceneTable.Sets(typeof(SkirmishBattleStationsDisplay), display => SlotsFromPrefab(display, "_selectCrewPanel", "_abilityContianer"));
			SceneTable.Sets(typeof(SkirmishShipActionDisplay), display => SlotsFromPrefab(display, "_abilityContianer"));
			// the ship list's event offer is the skirmish's ship store; a ship's antimatter text stands in its own stat row
			SceneTable.Sets(typeof(ShipSelectPanel), ShipStore);
			SceneTable.Sets(typeof(ShipPreviewItem), item =>
			{
				var row = new UnityEngine.GameObject("antimatterStat");
				row.transform.SetParent(item.transform, false);
				((ShipPreviewItem)item).antimatterStatTxt.transform.SetParent(row.transform, false);
			});
			// a dispute's map marker: its button holds the glow a tutorial's highlight shows
			SceneTable.Sets(typeof(DisputeInfoPrefab), marker => SceneTable.MakeObject("tutorialHighlight", ((DisputeInfoPrefab)marker).button.transform, typeof(TutorialHighlight)));
			// the tutorial mask's canvas scales to the screen it covers
			SceneTable.Sets(typeof(TutorialMaskPanel), panel => panel.gameObject.AddComponent<UnityEngine.UI.CanvasScaler>().referenceResolution = new UnityEngine.Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height));
		}

		// The events hub's modules: the squadron's shared crew, the featured crew, the event's store, the expedition's
		// phases and the community's goal rewards.
		static void EventModules(UnityEngine.Component panel)
		{
			var hub = (EventsPanel)panel;
			var kinds = new[] { typeof(SquadronFactionEventModule), typeof(FeaturedCrewEventModule), typeof(StoreEventModule), typeof(ExpeditionEventModule), typeof(CommunalRewardEventModule) };
			hub.modules = new EventModule[kinds.Length];
			for (int i = 0; i < kinds.Length; i++)
			{
				hub.modules[i] = (EventModule)SceneTable.MakeObject(kinds[i].Name, hub.moduleRoot, kinds[i]).GetComponent(kinds[i]);
			}
		}

		// The rewards panel: the arena battle's stats (each side's ship and stat bars) stand in their group; the crew cards,
		// xp bars and feature unlocks it clones come from prefab files.
		static void RewardsParts(UnityEngine.Component panel)
		{
			var rewards = (RewardsPanel)panel;
			var stats = rewards.displayObjects.battleStats.transform;
			foreach (var side in new[] { rewards.playerPVPStats, rewards.enemyPVPStats })
			{
				side.shipIcon.transform.SetParent(stats, false);
				foreach (var bar in side.pvpSlider)
				{
					bar.slider.transform.SetParent(stats, false);
					bar.value.transform.SetParent(stats, false);
				}
			}
			foreach (var field in new[] { "crewCardPrefab", "crewXpSliderPrefab", "levelUpFeatureUnlockPrefab" })
			{
				SceneTable.PrefabField(panel, field);
			}
		}

		static void SlotsFromPrefab(UnityEngine.Component display, params string[] beside)
		{
			SceneTable.PrefabField(display, "_actionSlotPrefab");
			foreach (var field in beside)
			{
				var value = display.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(display);
				var go = value is UnityEngine.Component ? ((UnityEngine.Component)value).gameObject : (UnityEngine.GameObject)value;
				go.transform.SetParent(display.transform.parent, false);
			}
		}

		static void ShipStore(UnityEngine.Component panel)
		{
			var select = (ShipSelectPanel)panel;
			UnityEngine.Object.DestroyImmediate(select.eventModule.gameObject);
			var store = (StoreEventModule)SceneTable.MakeObject("eventModule", select.eventOffer.transform, typeof(StoreEventModule)).GetComponent(typeof(StoreEventModule));
			store.layout = "event_ships";
			select.eventModule = store;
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

		// The fleet hub reads what is typed from the texts its input fields write it into (the search and invite fields'
		// input fields stand on their texts' objects, as the file names none); its list box template is a prefab file. Its
		// reaction shows the fleet's view again as it exits, so that the next opening's OnEnter finds the modules in it.
		static void FleetHub(UnityEngine.Component panel)
		{
			var hub = (FleetHubPanel)panel;
			TypedInto(hub.fleetCreateNameInputComp, hub.fleetCreateNameInput, hub.fleetCreateNameInputPlaceholder);
			TypedInto(null, hub.fleetSearchInput, hub.fleetSearchInputPlaceholder);
			TypedInto(null, hub.fleetInviteMemberInput, hub.fleetInviteMemberInputPlaceholder);
			SceneTable.PrefabField(hub, "fleetListBoxPrefab");
			var reaction = hub.gameObject.AddComponent<UIReaction>();
			reaction.reactionSet = UnityEngine.ScriptableObject.CreateInstance<UITransitionSet>();
			reaction.actions.exit = new UnityEngine.Events.UnityEvent();
			reaction.actions.exit.AddListener(() => hub.fleetHubActivityContainer.SetActive(true));
		}

		// An atlas of the game's icons: a sprite for each icon it holds.
		static System.Action<UnityEngine.Object> Atlas(params string[] icons)
		{
			return asset =>
			{
				var atlas = (SpriteAtlasInfo)asset;
				atlas.sprites = new UnityEngine.Sprite[icons.Length];
				for (int i = 0; i < icons.Length; i++)
				{
					atlas.sprites[i] = UnityEngine.Sprite.Create(new UnityEngine.Texture2D(2, 2), new UnityEngine.Rect(0f, 0f, 2f, 2f), UnityEngine.Vector2.zero);
					atlas.sprites[i].name = icons[i];
				}
			};
		}

		static void TypedInto(UnityEngine.UI.InputField field, UnityEngine.UI.Text text, UnityEngine.UI.Text placeholder)
		{
			field = field ?? text.gameObject.AddComponent<UnityEngine.UI.InputField>();
			field.textComponent = text;
			field.placeholder = placeholder;
		}

		// At most one of these toggles is on: their group stands beside them.
		static void OneGroup(params UnityEngine.UI.Toggle[] toggles)
		{
			var holder = new UnityEngine.GameObject(toggles[0].name + "Group");
			holder.transform.SetParent(toggles[0].transform.parent, false);
			var group = holder.AddComponent<UnityEngine.UI.ToggleGroup>();
			foreach (var toggle in toggles)
			{
				toggle.group = group;
			}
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
