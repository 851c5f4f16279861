// Stand-in for Unity's player: the scenes of the build, as the scene table the engine stand-in makes them from.
// The panel scenes come from the game's own NavigationIndex (each PanelDef's scene holds its panel); the others hold
// what the code shows they hold.
using System;
using System.Collections.Generic;
using TelveVia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Stubs.Player
{
	public static class Scenes
	{
		// The start scene: GameInit, the panel loader (UIMgr finds panels through it), the console's commands,
		// the loading bar, the event system, and LoadLoginScene, which loads Login once the launch message is read.
		public static readonly Type[] Start =
		{
			typeof(GameInit),
			typeof(AsyncPanelLoader),
			typeof(Utility.AlvaTraCommands),
			typeof(LoadingBarPanel),
			typeof(EventSystem),
			typeof(LoadLoginScene)
		};

		// Login (loaded over the start scene, and alone after a restart): the sign-in panel, which signs in and
		// loads Navigation when Play is clicked.
		public static readonly Type[] Login =
		{
			typeof(AutoSignInPanel),
			typeof(EventSystem)
		};

		// Navigation (the game, loaded alone): the main HUD, which opens itself (no code loads its MainHUD panel scene),
		// and the galaxy map that its map buttons find in the scene (SectorMapPanel) with the map's UI, which opens with it;
		// the player's ship, which travel keeps from one space scene to the next, and the space it is parked in (as the
		// space scene holds it), which the first travel replaces; the reward popup that SpecialRewardPopup.Get finds there.
		public static readonly Type[] Navigation =
		{
			typeof(HUD),
			typeof(HUDHideable),
			typeof(SectorMapPanel),
			typeof(SectorMapUIPanel),
			typeof(SpaceShip),
			typeof(SpaceWorld),
			typeof(SpaceCamera),
			typeof(SpecialRewardPopup),
			typeof(EventSystem)
		};

		// A place's space scene (GameInit.LoadScene loads level "scene" of the place's bundle, added to Navigation): the
		// SpaceWorld root that the next travel destroys, holding the sun, the nebula, the feature setup with its ship
		// slots and travel anchor, and the flotsam; and the space camera, which is kept (DontDestroyOnLoad) and whose
		// later copies give way to it.
		public static readonly Type[] Space =
		{
			typeof(SpaceWorld),
			typeof(SpaceCamera)
		};
		public const string SpaceScene = "scene";

		// Empty: nothing; a restart passes through it.
		public static readonly Type[] Empty = new Type[0];

		public static void Register()
		{
			foreach (var scene in PanelScenes())
			{
				SceneTable.Register(scene.Key, scene.Value.ToArray());
			}
			SceneTable.Register(Host.StartScene, Start);
			SceneTable.Register("Login", Login);
			SceneTable.Register("Navigation", Navigation);
			SceneTable.Arrange("Navigation", ArrangeNavigation);
			SceneTable.Register(SpaceScene, Space);
			SceneTable.Arrange(SpaceScene, ArrangeSpace);
			SceneTable.Register("Empty", Empty);
			// the TNG mini game's level, which its launcher loads from the "thegame" bundle
			SceneTable.Register("TheGame", typeof(TheGame));
			SceneTable.Arrange("DaboWheelPanel", ArrangeDabo);
			SceneTable.Arrange("VoyageDilemmaPanel", ArrangeVoyageDilemma);
			SceneTable.Arrange("ActivitiesPanel", ArrangeActivities);
			SceneLists.Register();
		}

		// The Dabo wheel's panel carries the audio sources its win and applause sounds play on, and its spin button
		// stands in the "spin again" group, which hides it once no spin is left.
		static void ArrangeDabo(GameObject[] roots)
		{
			foreach (var root in roots)
			{
				var dabo = Host.Own<DaboWheelPanel>(root);
				if (dabo != null)
				{
					root.AddComponent<AudioSource>();
					root.AddComponent<AudioSource>();
					dabo.spinBtn.transform.SetParent(dabo.spinAgainGroup.transform, false);
				}
			}
		}

		// The voyage dilemma panel and its animation: each option's row (the animation's button1..3, which it shows one by
		// one) holds the option's button, then the button shown when the option is locked; the rows stand in the dilemma's group.
		static void ArrangeVoyageDilemma(GameObject[] roots)
		{
			foreach (var root in roots)
			{
				foreach (var panel in root.GetComponents<VoyageDilemmaPanel>())
				{
					var animation = root.AddComponent<DilemmaPanelAnimation>();
					var rows = new[] { animation.button1, animation.button2, animation.button3 };
					var options = new[] { panel.option1Button, panel.option2Button, panel.option3Button };
					var locked = new[] { panel.optionEmpty1.gameObject, panel.optionEmpty2.gameObject, panel.optionEmpty3.gameObject };
					for (int i = 0; i < rows.Length; i++)
					{
						options[i].transform.SetParent(rows[i].transform, false);
						locked[i].transform.SetParent(rows[i].transform, false);
						rows[i].transform.SetParent(panel.dilemmaPanel.transform, false);
					}
				}
			}
		}

		// The activities panel's daily list: each kind of activity has its prefab, carrying the display of that kind.
		static void ArrangeActivities(GameObject[] roots)
		{
			foreach (var root in roots)
			{
				foreach (var display in root.GetComponentsInChildren<Game.Activities.DailyActivitiesDisplay>(true))
				{
					var field = typeof(Game.Activities.DailyActivitiesDisplay).GetField("_prefabConfig", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
					var prefabs = (Game.Activities.DailyActivitiesDisplay.ActivityPrefabConfig)field.GetValue(display);
					prefabs.dailyReward.AddComponent<Game.Activities.DailyRewardActivityDisplay>();
					prefabs.energyBoostWindow.AddComponent<Game.Activities.EnergyBoostActivityDisplay>();
					prefabs.monthlyCard.AddComponent<Game.Activities.MonthlyCardActivityDisplay>();
				}
			}
		}

		// The galaxy map's camera stands in its rig: the rig (moved to pan) holds a pivot, which holds the camera (moved
		// along its view to zoom), as SectorMapPanel and its MapCameraInputController move cam.transform.parent.parent.
		static void ArrangeNavigation(GameObject[] roots)
		{
			foreach (var root in roots)
			{
				// a root made from the table would add a component it is asked for: look at what it holds
				foreach (var map in root.GetComponents<SectorMapPanel>())
				{
					var rig = SceneTable.MakeObject("galaxyCameraRig", null);
					var pivot = SceneTable.MakeObject("pivot", rig.transform);
					map.cam.transform.SetParent(pivot.transform, false);
					foreach (var prefab in MapPrefabs)
					{
						SceneTable.PrefabField(map, prefab);
					}
					// the star prefab: a star clickable as "map_system", its places around it, each clickable by its ring as "map_place"
					var star = map.sectorMapStarPrefab.AddComponent<SectorMapStar>();
					Host.Own<RaycastClickable>(star.gameObject).filterName = "map_system";
					foreach (var place in star.mapPlaces)
					{
						place.ring.AddComponent<RaycastClickable>().filterName = "map_place";
					}
				}
			}
			ArrangeSpace(roots);
		}

		// SectorMapPanel's fields that name prefabs, which it clones for the stars, labels and markers
		static readonly string[] MapPrefabs =
		{
			"sectorMapMissionNew", "sectorMapStarPrefab", "sectorLabelPrefab", "factionTerritoryLabelPrefab", "disputeInfoPrefab",
			"disputeCloudPrefab", "mainStoryMissionPrefab", "callToActionPrefab"
		};

		static void ArrangeSpace(GameObject[] roots)
		{
			foreach (var root in roots)
			{
				if (root.GetComponents<SpaceWorld>().Length > 0)
				{
					FillSpace(root.transform);
				}
			}
		}

		// What a place's SpaceWorld holds: the sun, the nebula, the flotsam and the feature setup, whose first slot is
		// the place's feature (the planet the ship looks at) and whose next ones are ship slots of each size, with the
		// travel anchor the ship flies in and out by.
		static void FillSpace(Transform world)
		{
			SceneTable.MakeObject("sun", world, typeof(SunLight));
			SceneTable.MakeObject("nebula", world, typeof(NebulaDescriptor));
			SceneTable.MakeObject("flotsam", world, typeof(FlotsamDescriptor));
			var features = SceneTable.MakeObject("features", world, typeof(FeatureSetup));
			var setup = Host.Own<FeatureSetup>(features);
			var feature = SceneTable.MakeObject("feature", features.transform);
			feature.transform.localPosition = new Vector3(0f, 0f, 60f);
			var slots = new List<FeatureSetup.Slot>();
			slots.Add(new FeatureSetup.Slot { contentType = FeatureSetup.Slot.ContentType.Feature, item = feature.transform });
			var sizes = new[] { FeatureSetup.Slot.ContentType.Ship_Small, FeatureSetup.Slot.ContentType.Ship_Standard, FeatureSetup.Slot.ContentType.Ship_Large };
			for (int i = 0; i < sizes.Length; i++)
			{
				var slot = SceneTable.MakeObject("shipSlot" + i, features.transform);
				slot.transform.localPosition = new Vector3(-10f + 10f * i, 0f, 0f);
				slots.Add(new FeatureSetup.Slot { contentType = sizes[i], item = slot.transform });
			}
			setup.slots = slots.ToArray();
			var anchor = SceneTable.MakeObject("travelAnchor", features.transform, typeof(TravelAnchor));
			anchor.transform.localPosition = new Vector3(0f, 0f, -20f);
		}

		// scene name (the .unity file's name, as PanelDef.StartSceneLoad names it) -> its panels
		public static SortedDictionary<string, List<Type>> PanelScenes()
		{
			var scenes = new SortedDictionary<string, List<Type>>(StringComparer.Ordinal);
			foreach (var panel in NavigationIndex.GetAllPanelsList())
			{
				var name = SceneName(panel.path);
				List<Type> types;
				if (!scenes.TryGetValue(name, out types))
				{
					types = new List<Type>();
					scenes[name] = types;
				}
				types.Add(panel.subclass);
			}
			return scenes;
		}

		static string SceneName(string path)
		{
			int start = path.LastIndexOf("/", StringComparison.Ordinal) + 1;
			int end = path.LastIndexOf(".unity", StringComparison.Ordinal);
			return path.Substring(start, end - start);
		}
	}
}
