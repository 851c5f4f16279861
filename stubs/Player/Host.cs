// Stand-in for Unity's player: the host's part. It starts the server stand-in and points the game at it, registers
// the scene table, loads the start scene and runs frames; it is the device and the screen as well (Click, Type,
// Screen, Wait, Command), the steps the Player's command lines and the tests call.
using System;
using System.Collections.Generic;
using System.Text;
using Stubs.Server;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Stubs.Player
{
	public sealed class Host : IDisposable
	{
		public const string StartScene = "Init";
		const float MaxSettleSeconds = 60f;
		const int QuietFrames = 10;

		GameServer _server;

		public GameServer Server
		{
			get { return _server; }
		}

		// Starts the server stand-in (port 0: a free one; dataPath null: its data files beside it), points the game's
		// `server`, `platform` and `automation_server` settings at it, plays the phone, registers the scenes, loads the
		// start scene and runs until idle.
		public void Start(int port = 0, string dataPath = null)
		{
			var started = DateTime.UtcNow;
			_server = new GameServer(new ServerClock(() => started + TimeSpan.FromSeconds(Time.realtimeSinceStartup)), dataPath);
			_server.Logged += message => Console.Error.WriteLine("[server] " + message);
			_server.Start(port);
			Config.SetString("server", _server.GameUrl);
			Config.SetString("platform", _server.PlatformUrl);
			Config.SetString("automation_server", _server.GameUrl + "automation/crew_to_test");
			// the phone the game is built for, whose app store sells the products the server's config names
			EngineLoop.devicePlatform = RuntimePlatform.Android;
			StockAppStore(_server);
			// a new process starts with the game's static view state fresh, as a restart (GameInit.ForceRestart) resets it
			RenderingStack.Reset();
			CallToActionManager.Reset();
			// and with no account yet: the server objects NetMsg keeps (the Account, its Character and the panels'
			// handlers on their events) are gone with the old process
			NetMsg.Reset();
			Account.FullReset();
			CrewNotificationManager.Reset();
			TalreRia.Payments.TransactionManager.Reset();
			Scenes.Register();
			SceneManager.LoadScene(StartScene);
			Settle();
		}

		static void StockAppStore(GameServer server)
		{
			var commerce = JsonData.Obj(JsonData.Obj(server.World.First("config"), "platform"), "commerce");
			foreach (var node in JsonData.Arr(commerce, "provider_skus") ?? new System.Text.Json.Nodes.JsonArray())
			{
				var sku = (System.Text.Json.Nodes.JsonObject)node;
				Unibill.Unibiller.StockProduct(JsonData.Str(JsonData.Obj(sku, "productIds"), "googleplay"), (decimal)JsonData.Double(sku, "realPrice"));
			}
		}

		public void Dispose()
		{
			if (_server != null)
			{
				_server.Stop();
				_server = null;
			}
		}

		// Runs frames until no web request or scene load has been pending for a few frames.
		public void Settle()
		{
			var deadline = DateTime.UtcNow.AddSeconds(MaxSettleSeconds);
			int quiet = 0;
			while (quiet < QuietFrames && DateTime.UtcNow < deadline)
			{
				EngineLoop.Frame();
				if (EngineLoop.PendingRequests > 0)
				{
					quiet = 0;
					System.Threading.Thread.Sleep(1);
				}
				else
				{
					quiet++;
				}
			}
		}

		// Runs frames for that much game time, then until idle.
		public void Wait(float seconds)
		{
			EngineLoop.Run(seconds);
			Settle();
		}

		// Sends the app to the background for that many seconds and brings it back, then runs until idle.
		public void Background(float seconds)
		{
			EngineLoop.Background(seconds);
			Settle();
		}

		// Clicks the active visible object at that path (names joined by "/", matched from the end): its Button,
		// Toggle or pointer-click handler, through pointer down, up and click as the UI's event system sends them.
		// Returns what happened, for the screen.
		public string Click(string path)
		{
			var target = Find(path);
			if (target == null)
			{
				return "nothing on screen at " + path;
			}
			if (UIMgr.exists && UIMgr.Instance.IsUILocked)
			{
				return "the UI is locked";
			}
			var handlerObject = target;
			while (handlerObject != null && handlerObject.GetComponents<IPointerClickHandler>().Length == 0)
			{
				handlerObject = handlerObject.transform.parent == null ? null : handlerObject.transform.parent.gameObject;
			}
			if (handlerObject == null)
			{
				return PathOf(target) + " does not take clicks";
			}
			var selectable = Own<Selectable>(handlerObject);
			string note = null;
			if (selectable != null && !selectable.IsInteractable())
			{
				note = PathOf(handlerObject) + " is not interactable";
			}
			var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, pointerDrag = handlerObject };
			foreach (var handler in handlerObject.GetComponents<IPointerDownHandler>())
			{
				Send(() => handler.OnPointerDown(data));
			}
			foreach (var handler in handlerObject.GetComponents<IPointerUpHandler>())
			{
				Send(() => handler.OnPointerUp(data));
			}
			foreach (var handler in handlerObject.GetComponents<IPointerClickHandler>())
			{
				Send(() => handler.OnPointerClick(data));
			}
			Settle();
			return note;
		}

		// The object's own component, without the placeholder's (or a scene root's) adding one when it has none.
		internal static T Own<T>(GameObject go) where T : Component
		{
			var found = go.GetComponents<T>();
			return found.Length > 0 ? found[0] : null;
		}

		// As the event system does: a handler that throws is logged, and the game goes on.
		static void Send(Action handler)
		{
			try
			{
				handler();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// Enters text into the input field at that path and ends the edit.
		public string Type(string path, string text)
		{
			var target = Find(path);
			var field = target == null ? null : Own<InputField>(target);
			if (field == null && target != null)
			{
				var below = target.GetComponentsInChildren<InputField>();
				field = below.Length > 0 ? below[0] : null;
			}
			if (field == null)
			{
				return "no input field on screen at " + path;
			}
			if (!field.IsInteractable())
			{
				return PathOf(field.gameObject) + " is not interactable";
			}
			Send(() =>
			{
				field.ActivateInputField();
				field.text = text;
				field.DeactivateInputField();
			});
			Settle();
			return null;
		}

		// A line of the in-game console (Wenzil.Console), as a player with the console open would type it; an argument
		// with spaces goes in double quotes.
		public string Command(string line)
		{
			var words = Words(line);
			if (words.Count == 0)
			{
				return null;
			}
			var command = words[0];
			words.RemoveAt(0);
			string result = null;
			Send(() => result = Wenzil.Console.ConsoleCommandsDatabase.ExecuteCommand(command, words.ToArray()));
			Settle();
			return result;
		}

		static List<string> Words(string line)
		{
			var words = new List<string>();
			var word = new StringBuilder();
			bool quoted = false;
			bool any = false;
			foreach (char c in line.Trim())
			{
				if (c == '"')
				{
					quoted = !quoted;
					any = true;
				}
				else if (c == ' ' && !quoted)
				{
					if (any)
					{
						words.Add(word.ToString());
					}
					word.Clear();
					any = false;
				}
				else
				{
					word.Append(c);
					any = true;
				}
			}
			if (any)
			{
				words.Add(word.ToString());
			}
			return words;
		}

		public bool QuitRequested
		{
			get { return EngineLoop.quitRequested; }
		}

		public void Quit()
		{
			Application.Quit();
			Dispose();
		}

		// The active, visible UI (what stands under an enabled canvas) as an indented tree: each line an object path
		// (names that carry nothing are folded into the path of what they hold) with its texts and states.
		public string Screen()
		{
			var output = new StringBuilder();
			foreach (var root in Roots())
			{
				var lines = new List<string>();
				Describe(root.transform, "", 0, false, lines);
				foreach (var line in lines)
				{
					output.AppendLine(line);
				}
			}
			return output.ToString();
		}

		// The first active, visible object whose path ends with the given names.
		public GameObject Find(string path)
		{
			var wanted = path.Trim().Trim('/').Split('/');
			foreach (var root in Roots())
			{
				foreach (var t in root.GetComponentsInChildren<Transform>())
				{
					if (EndsWith(t, wanted) && IsVisible(t.gameObject))
					{
						return t.gameObject;
					}
				}
			}
			return null;
		}

		public static string PathOf(GameObject go)
		{
			var names = new List<string>();
			for (var t = go.transform; t != null; t = t.parent)
			{
				names.Insert(0, t.name);
			}
			return string.Join("/", names);
		}

		static bool EndsWith(Transform t, string[] wanted)
		{
			for (int i = wanted.Length - 1; i >= 0; i--)
			{
				if (t == null || !NameMatches(t, wanted[i]))
				{
					return false;
				}
				t = t.parent;
			}
			return true;
		}

		// "name[text]" names the object of that name that shows that text, itself or below it (one row of a list).
		static bool NameMatches(Transform t, string wanted)
		{
			// "name#n" names the n-th object of that name among its siblings (a row of a list that shows no text)
			int hash = wanted.LastIndexOf('#');
			int nth;
			if (hash > 0 && t.name != wanted && int.TryParse(wanted.Substring(hash + 1), out nth) && t.name == wanted.Substring(0, hash) && t.parent != null)
			{
				int count = 0;
				foreach (Transform sibling in t.parent)
				{
					if (sibling.name == t.name && ++count == nth)
					{
						return sibling == t;
					}
				}
				return false;
			}
			int open = wanted.IndexOf('[');
			if (t.name == wanted || open <= 0 || !wanted.EndsWith("]", StringComparison.Ordinal) || t.name != wanted.Substring(0, open))
			{
				return t.name == wanted;
			}
			var text = wanted.Substring(open + 1, wanted.Length - open - 2);
			foreach (var shown in t.GetComponentsInChildren<Text>())
			{
				if (shown.enabled && shown.text == text)
				{
					return true;
				}
			}
			foreach (var shown in t.GetComponentsInChildren<TMP_Text>())
			{
				if (shown.enabled && shown.text == text)
				{
					return true;
				}
			}
			return false;
		}

		static List<GameObject> Roots()
		{
			var roots = new List<GameObject>();
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				if (t.parent == null && !roots.Contains(t.gameObject))
				{
					roots.Add(t.gameObject);
				}
			}
			return roots;
		}

		// On screen: active, not hidden, under no canvas that is off and no canvas group faded out.
		static bool IsVisible(GameObject go)
		{
			for (var t = go.transform; t != null; t = t.parent)
			{
				if ((t.gameObject.hideFlags & HideFlags.HideInHierarchy) != 0)
				{
					return false;
				}
			}
			return go.IsVisibleInHierarchy();
		}

		// Returns whether anything under t was shown; only what stands under a canvas is drawn.
		static bool Describe(Transform t, string prefix, int depth, bool underCanvas, List<string> lines)
		{
			if (!Drawable(t, ref underCanvas))
			{
				return false;
			}
			var go = t.gameObject;
			var name = prefix.Length == 0 ? t.name : prefix + "/" + t.name;
			var what = underCanvas && go.IsVisibleInHierarchy() ? What(go) : "";
			int shownChildren = 0;
			Transform onlyChild = null;
			foreach (Transform child in t)
			{
				if (HasShown(child, underCanvas))
				{
					shownChildren++;
					onlyChild = child;
				}
			}
			if (what.Length == 0 && shownChildren == 1)
			{
				return Describe(onlyChild, name, depth, underCanvas, lines);
			}
			if (what.Length == 0 && shownChildren == 0)
			{
				return false;
			}
			lines.Add(new string(' ', depth * 2) + name + what);
			foreach (Transform child in t)
			{
				Describe(child, "", depth + 1, underCanvas, lines);
			}
			return true;
		}

		static bool HasShown(Transform t, bool underCanvas)
		{
			if (!Drawable(t, ref underCanvas))
			{
				return false;
			}
			if (underCanvas && t.gameObject.IsVisibleInHierarchy() && What(t.gameObject).Length > 0)
			{
				return true;
			}
			foreach (Transform child in t)
			{
				if (HasShown(child, underCanvas))
				{
					return true;
				}
			}
			return false;
		}

		// Active, not hidden, under no canvas that is off; notes when a canvas begins.
		static bool Drawable(Transform t, ref bool underCanvas)
		{
			var go = t.gameObject;
			if (!go.activeInHierarchy || (go.hideFlags & HideFlags.HideInHierarchy) != 0)
			{
				return false;
			}
			foreach (var canvas in go.GetComponents<Canvas>())
			{
				if (!canvas.enabled)
				{
					return false;
				}
				underCanvas = true;
			}
			return true;
		}

		// The texts and states an object shows: "text", [button], [toggle on], [input "..."], [slider 0.5], [panel].
		static string What(GameObject go)
		{
			var parts = new List<string>();
			foreach (var text in go.GetComponents<Text>())
			{
				if (text.enabled && !string.IsNullOrEmpty(text.text))
				{
					parts.Add(Quote(text.text));
				}
			}
			foreach (var text in go.GetComponents<TMP_Text>())
			{
				if (text.enabled && !string.IsNullOrEmpty(text.text))
				{
					parts.Add(Quote(text.text));
				}
			}
			foreach (var selectable in go.GetComponents<Selectable>())
			{
				var state = selectable.IsInteractable() ? "" : ", off";
				if (selectable is Button)
				{
					parts.Add("[button" + state + "]");
				}
				else if (selectable is Toggle)
				{
					parts.Add("[toggle " + (((Toggle)selectable).isOn ? "on" : "off") + state + "]");
				}
				else if (selectable is InputField)
				{
					parts.Add("[input " + Quote(((InputField)selectable).text) + state + "]");
				}
				else if (selectable is Slider)
				{
					parts.Add("[slider " + ((Slider)selectable).value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + state + "]");
				}
				else if (selectable is Dropdown)
				{
					var dropdown = (Dropdown)selectable;
					var shown = dropdown.value >= 0 && dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "";
					parts.Add("[dropdown " + Quote(shown) + state + "]");
				}
			}
			foreach (var panel in go.GetComponents<UIPanel>())
			{
				parts.Add("[panel " + panel.Layer + "]");
			}
			return parts.Count == 0 ? "" : " " + string.Join(" ", parts);
		}

		static string Quote(string text)
		{
			return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "") + "\"";
		}
	}
}
