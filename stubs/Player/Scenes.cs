// Stand-in for Unity's player: the scenes of the build, as the scene table the engine stand-in makes them from.
// The panel scenes come from the game's own NavigationIndex (each PanelDef's scene holds its panel); the others hold
// what the code shows they hold.
using System;
using System.Collections.Generic;
using TelveVia;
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
		// and the galaxy map that its map buttons find in the scene (SectorMapPanel) with the map's UI, which opens with it.
		public static readonly Type[] Navigation =
		{
			typeof(HUD),
			typeof(HUDHideable),
			typeof(SectorMapPanel),
			typeof(SectorMapUIPanel),
			typeof(EventSystem)
		};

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
			SceneTable.Register("Empty", Empty);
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
