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
			// toggles the file puts in one toggle group: the settings' languages, the timeline's difficulties
			SceneTable.Sets(typeof(SettingsPanel), panel =>
			{
				var settings = (SettingsPanel)panel;
				OneGroup(settings.englishToggle, settings.germanToggle, settings.spanishToggle, settings.portugueseToggle, settings.frenchToggle);
			});
			SceneTable.Sets(typeof(TimelineDisplay), display =>
			{
				var timeline = (TimelineDisplay)display;
				OneGroup(timeline.diffLowBtn, timeline.diffMedBtn, timeline.diffHighBtn);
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
			// the crew gallery: its view waits hidden until the gallery opens
			SceneTable.StartsHidden(typeof(CrewDetailsGallery), "galleryObj");
			SceneTable.Under(typeof(CrewDetailsGallery), "galleryObj");
			// a dispute: a row, a resolve button and a reward for each of up to two factions
			SceneTable.ListLength(typeof(DisputePanel), "factionItems", 2);
			SceneTable.ListLength(typeof(DisputePanel), "resolveBtns", 2);
			SceneTable.ListLength(typeof(DisputePanel), "factionRewards", 2);
			// the space camera is its scene's main camera (Camera.main), as its tag says in the scene file
			SceneTable.Sets(typeof(SpaceCamera), camera => camera.gameObject.tag = "MainCamera");
			// the events hub's modules under their root; the squadron module's sections hold their parts
			SceneTable.Sets(typeof(EventsPanel), EventModules);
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
		// input fields stand on their texts' objects, as the file names none).
		static void FleetHub(UnityEngine.Component panel)
		{
			var hub = (FleetHubPanel)panel;
			TypedInto(hub.fleetCreateNameInputComp, hub.fleetCreateNameInput, hub.fleetCreateNameInputPlaceholder);
			TypedInto(null, hub.fleetSearchInput, hub.fleetSearchInputPlaceholder);
			TypedInto(null, hub.fleetInviteMemberInput, hub.fleetInviteMemberInputPlaceholder);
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
