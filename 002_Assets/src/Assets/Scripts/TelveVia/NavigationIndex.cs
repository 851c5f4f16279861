/*
 * Builds a fixed registry that maps each UI panel type to a PanelDef holding its batch, its scene
 * path relative to a common scene folder, and whether its bundle is always cached or fetched as
 * needed. The static constructor fills the single dictionary once, before any static member is
 * used, through the private AddUIPanelDef. The query methods read that dictionary: they look up
 * one definition, list them all, find a type by name, collect pre-cache bundle names, or group
 * asset paths per batch into SubScene values. PanelDef turns its relative path into a full asset
 * path, a bundle name or a scene load request.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using CrashLUA;


namespace TelveVia
{
    /// <summary>
    /// All state lives in _panelsByType; nothing in this class removes entries, so after the static
    /// constructor runs the contents stay fixed.
    /// </summary>
    public static class NavigationIndex
    {
        ///////////////////////////////////////////////////////////////////////
        // This is a database/index of all panels and sub-scenes within the
        // UI.  This system enables us to separate panels into logical
        // sub-scenes and GUI scenes and have control over which
        // sub-scene/GUI scene a panel lives in.

        public static SubScene[] GetScenesByBatch()
        {
            // Batches are keyed by their integer value 0 to batchCount - 1, so every Batch used in
            // a registration must cast into that range, or the lookup in the loop below throws
            // KeyNotFoundException.
            SubScene[] arr = new SubScene[batchCount];
            // A HashSet per batch drops repeated paths: HUDHideable and HUD both register
            // MainHUD.unity, so UIMainGUI lists that path once. The set's order decides the order
            // of the paths array.
            var dict= new Dictionary<int,HashSet<string>>();
            for (int i = 0; i < batchCount; i++)
            {
                dict[i]= new HashSet<string>();
            }

            Dictionary<System.Type, PanelDef>.ValueCollection pds = _panelsByType.Values;
            foreach (PanelDef pd in pds)
            {
                // AssetPath prefixes the scene folder, so the SubScene paths are full asset paths,
                // not the relative ones passed at registration.
                dict[(int)pd.batch].Add(pd.AssetPath());
            }

            for(int i=0; i<batchCount; i++)
            {
                string[] paths = new string[dict[i].Count];
                dict[i].CopyTo(paths);
                // Logs every batch's path list at warning level each time this method is called.
                Debug.LogWarning(String.Join(", ",paths));
                // The SubScene file name is the Batch member name, for example "UIMainGUI2" for
                // the value cast from i.
                arr[i] = new SubScene(((Batch)i).ToString(), paths);
            }
            return arr;
        }
        /// <summary>
        /// Must match the number of Batch values used in registrations, because GetScenesByBatch
        /// builds one bucket and one SubScene for each index below it.
        /// </summary>
        private const int batchCount = 4;
        /// <summary>
        /// The runtime runs this once, before the first use of any static member, so HasPanelDef
        /// and GetPanelDef never see an empty dictionary.
        /// </summary>
        static NavigationIndex()
        {
            // 128 is only the starting capacity; the dictionary grows if more panels are
            // registered.
            _panelsByType = new Dictionary<System.Type, PanelDef>(128);

            ///////////////////////////////////////////////////////////////////
            // BatchGameObjectMain scene - generally nothing that could be a modal
            // panel can go in this scene, unless there is only one panel in
            // the game of that particular type.

            //Add HUD PanelDef
            AddUIPanelDef(Batch.UIMainGUI, typeof(HUDHideable), "MainHUD.unity", CacheBundle.Always );
            // Shares its scene with HUDHideable above, so both types load the same scene and map
            // to the same "mainhud" bundle.
            AddUIPanelDef(Batch.UIMainGUI, typeof(HUD), "MainHUD.unity", CacheBundle.Always );

            AddUIPanelDef(Batch.UIMainGUI, typeof(MissionResponsePanel), "Panels/Navigation/NavMissionResponsePanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(StasisVaultPanel), "Panels/CollectionVault.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(PurchaseResultsPanel), "Panels/PurchaseResultsPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(RewardsPanel), "Panels/RewardsPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(FusionPanel), "Panels/FusionPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(CrewDetailsPanel), "Panels/CrewDetailsPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI, typeof(CrewRerollPanel), "Panels/CrewRerollPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI, typeof(ShipBattlePanel), "Panels/ShipBattlePanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(DisputePanel), "Panels/DisputePanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI, typeof(FleetHubPanel), "Panels/FleetHubPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI, typeof(MailPanel), "Panels/MailboxPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(FriendPanel), "Panels/FriendsPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(StoreFront), "Panels/StorePanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(ChatPanel), "Panels/ChatPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(MenuPanel), "Panels/HUDMenuPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(ShuttlePanel), "Panels/ShuttlePanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(ShuttleBayPanel), "Panels/ShuttleBayPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI, typeof(ShipBattleStartPanel), "Panels/ShipBattleStartPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(ItemsInventoryPanel), "Panels/ItemsInventoryPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(ItemInfoPopup), "Panels/ItemInfoPopup.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(DailyActivityPanel), "Panels/DailyActivityPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(TutorialMaskPanel), "Panels/TutorialMask.unity", CacheBundle.Always  );
            // This type and CharacterPanel on the next line both point at CharacterPanel.unity;
            // several pairs below, such as the starbase, event rules and replicator entries, also
            // share one scene.
            AddUIPanelDef(Batch.UIMainGUI, typeof( PlayerInspectorPanel), "Panels/CharacterPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI, typeof(CharacterPanel), "Panels/CharacterPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI, typeof(NPESubtitlesPanel), "Panels/NPESubtitlesPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(TutorialTooltipPanel), "Panels/TutorialTooltipPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(CinematicBarsPanel), "Panels/CinematicBarsPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI, typeof(SettingsPanel), "Panels/SettingsPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI, typeof(TravelConfirmationPopup), "Panels/TravelPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI, typeof(PVPMatchPanel), "Panels/PVPMatchPanel.unity", CacheBundle.Always );
            // AsNeeded keeps this bundle out of GetBundlesToPreCache, but its path still appears
            // in GetScenesByBatch.
            AddUIPanelDef(Batch.UIMainGUI, typeof(TheGameLauncherPanel), "Panels/TheGameLauncher.unity", CacheBundle.AsNeeded );
            AddUIPanelDef(Batch.UIMainGUI, typeof(ConfirmationScanningPopupPanel), "Panels/ConfirmationScanningPopupPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(ContestPanel), "Panels/ContestPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI, typeof(GauntletOpponentsPanel), "Panels/GauntletOpponents.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI, typeof(GauntletPanel), "Panels/GauntletPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(StarbaseMainPanel), "Panels/StarbaseMainPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI, typeof(StarbaseDonationPanel), "Panels/StarbaseMainPanel.unity", CacheBundle.Always );


            ///////////////////////////////////////////////////////////////////
            // BatchGameObjectMain2 - can generally hold a large number of
            // panels that are not modal panels.  If the middle area of
            // the game fills, just split these up into two or more
            // BatchGameObjectMain scenes. 

            AddUIPanelDef(Batch.UIMainGUI2, typeof(DailyRewardsPanel), "Panels/DailyRewardsPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(ActionPreviewPopup), "Panels/ActionPreviewPopup.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(ShipSelectPanel), "Panels/ShipSelectPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(PurchasePopupPanel), "Panels/PurchasePopupPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(ConfirmationPopupPanel), "Panels/ConfirmationPopupPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(MOTDPanel), "Panels/MOTDPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(SpecialRewardPopup), "Panels/SpecialRewardPopup.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(VipPanel), "Panels/VipPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(NotificationPopupPanel), "Panels/NotificationPopupPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(FactionStorePanel), "Panels/FactionStorePanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(CurrencyStorePanel), "Panels/CurrencyStorePanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(QuestPopup), "Panels/QuestPopup.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(SpecialOfferPanel), "Panels/SpecialOfferPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(DisputeResolutionPopup), "Panels/DisputeResolutionPopup.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(ContactSupportPanel), "Panels/ContactSupportPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(LoadingServerPanel), "Panels/LoadingServerPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(LevelUpPanel), "Panels/LevelUpPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(DaboWheelPanel), "Panels/DaboWheelPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(EventsPanel), "Panels/EventsPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(EventRulesPopup), "Panels/EventsPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(EventResolutionPanel), "Panels/EventsResolutionPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(EventRewardsPanel), "Panels/EventRewardsPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(EventsGoalCompletePanel), "Panels/EventsGoalCompletePanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(EventsIntroPanel), "Panels/EventsIntroPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(ExpeditionPanel), "Panels/ExpeditionPanel.unity", CacheBundle.AsNeeded );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(CadetChallengePanel), "Panels/CadetChallengePanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(ConsumableStorePanel), "Panels/ConsumableStorePanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(GatherQuestPanel), "Panels/GatherQuestPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(PVPBattleStationsPanel), "Panels/PVPBattleStationsPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(PvpDivisionsPanel), "Panels/PvpDivisionsPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(STTCreditsPanel), "Panels/STTCreditsPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(SupportTicketPanel), "Panels/SupportTicketPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(AddMultiplePopupPanel), "Panels/ReplicatorPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(ReplicatorPanel), "Panels/ReplicatorPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(ShipBattleBossPanel), "Panels/ShipBattleBossPanel.unity", CacheBundle.AsNeeded );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(HonorStorePanel), "Panels/HonorStorePanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(SkirmishEventDashboard), "Panels/SkirmishEventDashboard.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(SkirmishBattleStartPanel), "Panels/SkirmishBattleStartPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(VoyageSelectPanel), "Panels/VoyageSelectPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(VoyageDetailsPanel), "Panels/VoyageDetailsPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(VoyageDilemmaPanel), "Panels/VoyageDilemmaPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(VoyageInfoPanel), "Panels/VoyageInfoPanel.unity", CacheBundle.Always  );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(VoyageSummaryPanel), "Panels/VoyageSummaryPanel.unity", CacheBundle.Always  );



            ///////////////////////////////////////////////////////////////////
            // Sector Map scene
            AddUIPanelDef(Batch.UISectorMap, typeof(SectorMapUIPanel), "SectorMap.unity", CacheBundle.Always);

            ///////////////////////////////////////////////////////////////////
            // Conflict scene
            AddUIPanelDef(Batch.UIConflict, typeof(ConflictPanel), "Panels/Conflict.unity", CacheBundle.Always);
            AddUIPanelDef(Batch.UIConflict, typeof(ConflictCrewSelectPanel), "Panels/ConflictCrewSelect.unity", CacheBundle.Always);

            // The batch argument, not the position in this constructor, decides the grouping, so
            // entries placed after the conflict section still land in UIMainGUI2.
            AddUIPanelDef(Batch.UIMainGUI2, typeof(TutorialPanel123), "Panels/123TutorialPanel.unity", CacheBundle.Always);

            AddUIPanelDef(Batch.UIMainGUI2, typeof(AntiMacroPopup), "Panels/MacroPopup.unity", CacheBundle.Always);
            
            //activities (from a2 seasons and challenges)
            AddUIPanelDef(Batch.UIMainGUI2, typeof(Game.Activities.ActivitiesPanel), "Panels/ActivitiesPanel.unity", CacheBundle.Always );
            AddUIPanelDef(Batch.UIMainGUI2, typeof(Game.Activities.SeasonTransitionPanel), "Panels/SeasonsTransition.unity", CacheBundle.Always );
            
            
            AddUIPanelDef(Batch.UIMainGUI2, typeof(FactionsPanel), "Panels/FactionsPanel.unity", CacheBundle.Always );
        }

        /// <summary>
        /// One PanelDef per panel type. Several types may share a path, but a type has only one
        /// entry.
        /// </summary>
        private static readonly Dictionary<System.Type, PanelDef> _panelsByType;

        public static bool HasPanelDef(System.Type panelType)
        {
            // Use this before GetPanelDef when a type may not be registered.
            return _panelsByType.ContainsKey(panelType);
        }

        public static PanelDef GetPanelDef(System.Type panelType)
        {
            // The indexer throws KeyNotFoundException for a type that was never registered.
            return _panelsByType[panelType];
        }

        private static void AddUIPanelDef(Batch batch, System.Type uiPanel, string filePath, CacheBundle downloadBehavior)
        {
            PanelDef panelDef = new PanelDef();
            panelDef.subclass = uiPanel;
            panelDef.batch = batch;
            panelDef.path = filePath;
            panelDef.downloadBehavior = downloadBehavior;
            // The indexer assignment, unlike Dictionary.Add, replaces an earlier entry for the
            // same type without error, so the last registration for a type wins.
            _panelsByType[uiPanel] = panelDef;
        }


        public static PanelDef[] GetAllPanels()
        {
            PanelDef[] pds = new PanelDef[_panelsByType.Count];
            // Each call fills a new array in the dictionary's enumeration order; callers may
            // change the array without affecting the registry.
            _panelsByType.Values.CopyTo(pds, 0);

            return pds;
        }

        public static List<PanelDef> GetAllPanelsList()
        {
            // A new list is built on every call, sized exactly to the current count.
            List<PanelDef> panelDefList = new List<PanelDef>(_panelsByType.Count);
            panelDefList.AddRange(_panelsByType.Values);

            return panelDefList;
        }

        public static System.Type GetPanelTypeNamed(string typeName)
        {
            List<PanelDef> pds = GetAllPanelsList();
            // Type.ToString gives the full type name, namespace included, and both sides are
            // lower-cased. A namespaced type therefore matches only a namespace-qualified name in
            // any letter case, not a bare class name. A null typeName throws when the first
            // candidate is tested.
            PanelDef pd = pds.Find(delegate (PanelDef candidate){ return candidate.subclass.ToString().ToLower() == typeName.ToLower(); } );
            if (pd == null)
            {
                // Find returns null when nothing matches, and this passes that on as a null Type.
                return null;
            }

            return pd.subclass;
        }


        public static List<string> GetBundlesToPreCache()
        {
            List<string> bundles = new List<string>(_panelsByType.Count);
            foreach (PanelDef pd in _panelsByType.Values)
            {
                // Only Always entries are pre-cached; AsNeeded panels are skipped.
                if (pd.downloadBehavior != CacheBundle.Always)
                {
                    continue;
                }

                string bundleName = pd.BundleName();
                // The name is added only if it is not already in the list, because several panels
                // share one scene: HUD and HUDHideable both yield "mainhud", which appears once.
                // The check scans the list in linear time.
                if ( ! bundles.Contains(bundleName) )
                {
                    bundles.Add(bundleName);
                }
            }

            return bundles;
        }

        public static string[] GetBatchSceneNames()
        {
            // Returns the Batch member names in this fixed order, which need not follow the enum's
            // numeric order used by GetScenesByBatch.
            string[] scenes = { Batch.UIConflict.ToString(), Batch.UISectorMap.ToString(), 
                Batch.UIMainGUI.ToString(), Batch.UIMainGUI2.ToString() };

            return scenes;
        }
    }

    /// <summary>
    /// Plain data record for one panel, filled by AddUIPanelDef, plus helpers that derive names
    /// from path.
    /// </summary>
    public class PanelDef
    {
        /// <summary>
        /// The panel type this definition was registered for; GetPanelTypeNamed matches on its
        /// ToString value.
        /// </summary>
        public System.Type subclass;
        public Batch batch;
        /// <summary>
        /// Path relative to _sceneDirectory, and it must end in ".unity" for SceneName to work, for
        /// example "Panels/FusionPanel.unity".
        /// </summary>
        public string path;
        public CacheBundle downloadBehavior;

        private const string _sceneDirectory = "Assets/AlvaTra/Scenes/";

        public string AssetPath()
        {
            // Plain concatenation: "Panels/FusionPanel.unity" becomes
            // "Assets/AlvaTra/Scenes/Panels/FusionPanel.unity".
            return _sceneDirectory + this.path;
        }

        //Bundle is the lowercased 'filename' part of the Unity asset path, without '.unity'.
        //eg AlvaTra/Scenes/HUD.unity becomes hud
        public string BundleName()
        {
            // Folders are dropped, so two paths that differ only in directory would give the same
            // bundle name.
            string bundle = SceneName();
            return bundle.ToLower();
        }

        public AssetBundleLoadOperation StartSceneLoad()
        {
            // Passes the lower-cased scene name as the bundle name and the original casing as the
            // scene name to the asset bundle manager.
            string scene = SceneName();
            // hack for Mac Editor. Mac isn't case sensitive and 
            //  some of our files/folders differ in case causing incorrect
            //  scene names / bundle name.
            return AssetBundleManager.instance.LoadLevelAsync(scene.ToLower(), scene, true);
        }

        private string SceneName()
        {
            // Holds the index of the last slash; for a path with no slash, such as
            // "MainHUD.unity", it is -1, so the name starts at index 0.
            int firstSlash = this.path.LastIndexOf("/");
            // Index of the last ".unity". A path without that suffix gives -1 here, and the
            // Substring below then throws ArgumentOutOfRangeException.
            int length = this.path.LastIndexOf(".unity");

            // Worked case: "Panels/FusionPanel.unity" gives slash 6 and suffix 18, so Substring(7,
            // 11) returns "FusionPanel". For "MainHUD.unity", Substring(0, 7) returns "MainHUD".
            return this.path.Substring(firstSlash + 1, length - firstSlash - 1);
        }

    }

    /// <summary>
    /// One batch's scene group as built by GetScenesByBatch: fileName is the Batch member name and
    /// paths holds the full asset paths of its panels, without repeats.
    /// </summary>
    public struct SubScene
    {
        public string[] paths;
        public string fileName;

        public SubScene(string fn, string[] p)
        {
            fileName = fn;
            paths = p;
        }
    }
}
