// Stands in for the Trilleon automation framework: TrilleonAutomation.Driver (Q.driver), which finds objects of the running
// scenes by name, clicks them as the event system does (pointer down, up and click to the first handler up the hierarchy),
// types into input fields, scrolls, waits in real time or for a condition, and writes a screenshot of the screen as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class Driver
	{
		public const float DefaultTimeout = 15f;
		public const float PollInterval = 0.25f;
		// after a press the driver gives the game a moment to answer it (a panel to load), and the server its reply
		public const float AfterInteraction = 0.5f;

		public GameObject Find(By by, string value, bool partialMatch = true)
		{
			var all = FindAll(by, value, partialMatch);
			return all.Count > 0 ? all[0] : null;
		}

		public List<GameObject> FindAll(By by, string value, bool partialMatch = true)
		{
			var result = new List<GameObject>();
			foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				if (Matches(t.gameObject, by, value, partialMatch))
				{
					result.Add(t.gameObject);
				}
			}
			return result;
		}

		public GameObject FindIn(GameObject parent, By by, string value, bool partialMatch = true)
		{
			return First(FindAllIn(parent, by, value, partialMatch));
		}

		public GameObject FindIn(Component parent, By by, string value, bool partialMatch = true)
		{
			return First(FindAllIn(parent, by, value, partialMatch));
		}

		public GameObject FindIn(List<GameObject> parents, By by, string value, bool partialMatch = true)
		{
			return First(FindAllIn(parents, by, value, partialMatch));
		}

		// Matches below the parent (the parent included), the active ones first.
		public List<GameObject> FindAllIn(GameObject parent, By by, string value, bool partialMatch = true)
		{
			var active = new List<GameObject>();
			var inactive = new List<GameObject>();
			if (parent != null)
			{
				foreach (var t in parent.GetComponentsInChildren<Transform>(true))
				{
					if (Matches(t.gameObject, by, value, partialMatch))
					{
						(t.gameObject.activeInHierarchy ? active : inactive).Add(t.gameObject);
					}
				}
			}
			active.AddRange(inactive);
			return active;
		}

		public List<GameObject> FindAllIn(Component parent, By by, string value, bool partialMatch = true)
		{
			return FindAllIn(parent != null ? parent.gameObject : null, by, value, partialMatch);
		}

		public List<GameObject> FindAllIn(List<GameObject> parents, By by, string value, bool partialMatch = true)
		{
			var result = new List<GameObject>();
			if (parents != null)
			{
				foreach (var parent in parents)
				{
					foreach (var found in FindAllIn(parent, by, value, partialMatch))
					{
						if (!result.Contains(found))
						{
							result.Add(found);
						}
					}
				}
			}
			return result;
		}

		public bool IsActiveVisibleAndInteractable(GameObject obj, bool interactable = true)
		{
			return IsShown(obj, interactable);
		}

		public bool IsActiveVisibleAndInteractable(Component component, bool interactable = true)
		{
			return IsShown(component, interactable);
		}

		public bool IsActiveVisibleAndInteractable(List<GameObject> objs, bool interactable = true)
		{
			return AllShown(objs, interactable);
		}

		public IEnumerator Click(GameObject obj, string errorMessage = "", float timeout = DefaultTimeout)
		{
			yield return WaitThenPress(obj, 0f, timeout, true, errorMessage);
		}

		public IEnumerator Click(Component component, string errorMessage = "", float timeout = DefaultTimeout)
		{
			yield return WaitThenPress(component != null ? component.gameObject : null, 0f, timeout, true, errorMessage);
		}

		public IEnumerator TryClick(GameObject obj, float timeout = 1f)
		{
			yield return WaitThenPress(obj, 0f, timeout, false, null);
		}

		public IEnumerator TryClick(Component component, float timeout = 1f)
		{
			yield return WaitThenPress(component != null ? component.gameObject : null, 0f, timeout, false, null);
		}

		public IEnumerator ClickAndHold(GameObject obj, float holdSeconds, string errorMessage = "", float timeout = DefaultTimeout)
		{
			yield return WaitThenPress(obj, holdSeconds, timeout, true, errorMessage);
		}

		public IEnumerator ClickAndHold(Component component, float holdSeconds, string errorMessage = "", float timeout = DefaultTimeout)
		{
			yield return WaitThenPress(component != null ? component.gameObject : null, holdSeconds, timeout, true, errorMessage);
		}

		public IEnumerator TryClickAndHold(GameObject obj, float holdSeconds, float timeout = 1f)
		{
			yield return WaitThenPress(obj, holdSeconds, timeout, false, null);
		}

		public IEnumerator TryClickAndHold(Component component, float holdSeconds, float timeout = 1f)
		{
			yield return WaitThenPress(component != null ? component.gameObject : null, holdSeconds, timeout, false, null);
		}

		public void SendKeys(InputField input, string text)
		{
			if (input == null)
			{
				AutomationMaster.RecordFailure("SendKeys: the input field could not be found", true);
				return;
			}
			input.ActivateInputField();
			input.text = text;
			input.DeactivateInputField();
		}

		public IEnumerator Scroll(GameObject obj, int increments, bool down = true, float seconds = 0.5f)
		{
			ScrollRect scroll = obj == null ? null : Get<ScrollRect>(obj) ?? obj.GetComponentInChildren<ScrollRect>(true) ?? obj.GetComponentInParent<ScrollRect>();
			if (scroll == null)
			{
				AutomationMaster.RecordFailure("Scroll: no scroll view at " + (obj == null ? "null" : obj.name), true);
				yield break;
			}
			for (int i = 0; i < increments; i++)
			{
				float step = down ? -0.25f : 0.25f;
				if (scroll.vertical || !scroll.horizontal)
				{
					scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition + step);
				}
				else
				{
					scroll.horizontalNormalizedPosition = Mathf.Clamp01(scroll.horizontalNormalizedPosition - step);
				}
				yield return new WaitForSecondsRealtime(seconds / Mathf.Max(increments, 1));
			}
		}

		public IEnumerator Scroll(Component component, int increments, bool down = true, float seconds = 0.5f)
		{
			yield return Scroll(component != null ? component.gameObject : null, increments, down, seconds);
		}

		public IEnumerator WaitRealTime(float seconds)
		{
			yield return new WaitForSecondsRealtime(seconds);
		}

		public IEnumerator WaitForCondition(GameObject obj, Condition condition, string value, string message, float timeout = DefaultTimeout, bool failOnTimeout = true)
		{
			yield return WaitFor(() => Meets(obj, condition), message, timeout, failOnTimeout);
		}

		public IEnumerator WaitForCondition(Component component, Condition condition, string value, string message, float timeout = DefaultTimeout, bool failOnTimeout = true)
		{
			yield return WaitFor(() => Meets(component, condition), message, timeout, failOnTimeout);
		}

		public IEnumerator WaitForCondition(Condition condition, By by, string name, string message, float timeout = DefaultTimeout, bool failOnTimeout = true)
		{
			yield return WaitFor(() => condition == Condition.Any ? FindAll(by, name, false).Count > 0 : Meets(Find(by, name, false), condition), message, timeout, failOnTimeout);
		}

		// Waits on a static member of a test object, read again at every poll.
		public IEnumerator WaitForCondition(Type testObject, string member, Condition condition, string message, float timeout = DefaultTimeout, bool failOnTimeout = true)
		{
			yield return WaitFor(() => Meets(ReadStatic(testObject, member), condition), message, timeout, failOnTimeout);
		}

		public IEnumerator TryWaitForCondition(GameObject obj, Condition condition, float timeout = DefaultTimeout, bool failOnTimeout = false)
		{
			yield return WaitFor(() => Meets(obj, condition), "the condition " + condition + " was not met", timeout, failOnTimeout);
		}

		public IEnumerator TryWaitForCondition(Component component, Condition condition, float timeout = DefaultTimeout, bool failOnTimeout = false)
		{
			yield return WaitFor(() => Meets(component, condition), "the condition " + condition + " was not met", timeout, failOnTimeout);
		}

		// Writes the active objects of the screen, with their texts, to <persistent data>/TestScreenshots/<test>_<name>.txt.
		public IEnumerator TakeTestScreenshot(string name)
		{
			yield return new WaitForEndOfFrame();
			var test = AutomationMaster.CurrentTest;
			string folder = Path.Combine(Application.persistentDataPath, "TestScreenshots");
			Directory.CreateDirectory(folder);
			string file = (test != null ? test.TestName + "_" : string.Empty) + name + ".txt";
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				file = file.Replace(c, '_');
			}
			var text = new StringBuilder();
			foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				if (t.parent == null)
				{
					Describe(t, 0, text);
				}
			}
			File.WriteAllText(Path.Combine(folder, file), text.ToString());
		}

		internal static bool IsShown(GameObject obj, bool interactable)
		{
			if (obj == null || !obj.activeInHierarchy)
			{
				return false;
			}
			bool groupsInteractable = true;
			for (var t = obj.transform; t != null; t = t.parent)
			{
				bool ignoreParents = false;
				foreach (var group in t.GetComponents<CanvasGroup>())
				{
					if (!group.enabled)
					{
						continue;
					}
					if (group.alpha <= 0f)
					{
						return false;
					}
					groupsInteractable &= group.interactable;
					ignoreParents |= group.ignoreParentGroups;
				}
				if (ignoreParents)
				{
					break;
				}
			}
			if (!interactable)
			{
				return true;
			}
			var selectable = Get<Selectable>(obj);
			if (selectable != null)
			{
				return selectable.isActiveAndEnabled && selectable.IsInteractable();
			}
			return groupsInteractable;
		}

		internal static bool IsShown(Component component, bool interactable)
		{
			if (component == null)
			{
				return false;
			}
			var behaviour = component as Behaviour;
			if (behaviour != null && !behaviour.enabled)
			{
				return false;
			}
			var selectable = component as Selectable;
			if (selectable != null && interactable && !selectable.IsInteractable())
			{
				return false;
			}
			return IsShown(component.gameObject, interactable && selectable == null);
		}

		internal static bool AllShown(List<GameObject> objs, bool interactable)
		{
			if (objs == null || objs.Count == 0)
			{
				return false;
			}
			foreach (var obj in objs)
			{
				if (!IsShown(obj, interactable))
				{
					return false;
				}
			}
			return true;
		}

		// The component if the object has one (without adding one, as a placeholder object would on GetComponent).
		internal static T Get<T>(GameObject obj) where T : Component
		{
			var found = obj.GetComponents<T>();
			return found.Length > 0 ? found[0] : null;
		}

		static bool Matches(GameObject obj, By by, string value, bool partialMatch)
		{
			return partialMatch ? obj.name.Contains(value) : obj.name == value;
		}

		static GameObject First(List<GameObject> objs)
		{
			return objs.Count > 0 ? objs[0] : null;
		}

		static bool Meets(object value, Condition condition)
		{
			switch (condition)
			{
				case Condition.Any:
					var collection = value as ICollection;
					return collection != null ? collection.Count > 0 : Meets(value, Condition.Exists);
				case Condition.IsActiveVisibleAndInteractable:
					if (value is GameObject)
					{
						return IsShown((GameObject)value, true);
					}
					if (value is Component)
					{
						return IsShown((Component)value, true);
					}
					return value is List<GameObject> && AllShown((List<GameObject>)value, true);
				default:
					var unityObject = value as UnityEngine.Object;
					return value != null && (unityObject == null || unityObject);
			}
		}

		static object ReadStatic(Type type, string member)
		{
			const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			try
			{
				var property = type.GetProperty(member, flags);
				if (property != null)
				{
					return property.GetValue(null, null);
				}
				var field = type.GetField(member, flags);
				return field != null ? field.GetValue(null) : null;
			}
			catch (TargetInvocationException)
			{
				return null;
			}
		}

		static IEnumerator WaitFor(Func<bool> condition, string message, float timeout, bool failOnTimeout)
		{
			float started = Time.realtimeSinceStartup;
			while (!condition())
			{
				if (Time.realtimeSinceStartup - started >= timeout)
				{
					if (failOnTimeout)
					{
						AutomationMaster.RecordFailure(message, true);
					}
					yield break;
				}
				yield return new WaitForSecondsRealtime(PollInterval);
			}
		}

		static IEnumerator WaitThenPress(GameObject obj, float holdSeconds, float timeout, bool failOnTimeout, string errorMessage)
		{
			float started = Time.realtimeSinceStartup;
			while (!IsShown(obj, true))
			{
				if (obj == null || Time.realtimeSinceStartup - started >= timeout)
				{
					if (failOnTimeout)
					{
						string what = obj == null ? "the object could not be found" : obj.name + " was not active, visible and interactable";
						AutomationMaster.RecordFailure(string.IsNullOrEmpty(errorMessage) ? "Click: " + what : errorMessage + " (" + what + ")", true);
					}
					yield break;
				}
				yield return new WaitForSecondsRealtime(PollInterval);
			}
			// This event carries no position, raycast, pointerPress or click count, all of which
			// Unity's input module sets before it sends pointer events, so handlers that read them
			// get defaults.
			var pointer = new PointerEventData(EventSystem.current);
			var down = Handler<IPointerDownHandler>(obj);
			if (down != null)
			{
				down.OnPointerDown(pointer);
			}
			if (holdSeconds > 0f)
			{
				yield return new WaitForSecondsRealtime(holdSeconds);
			}
			// Unity's input module sends the up event to the object that took the pointer down,
			// not to the first up handler found from the target.
			var up = Handler<IPointerUpHandler>(obj);
			if (up != null)
			{
				up.OnPointerUp(pointer);
			}
			var click = Handler<IPointerClickHandler>(obj);
			if (click != null && obj != null)
			{
				click.OnPointerClick(pointer);
			}
			float pressed = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - pressed < AfterInteraction || (EngineLoop.PendingRequests > 0 && Time.realtimeSinceStartup - pressed < timeout))
			{
				yield return null;
			}
		}

		// As ExecuteEvents.ExecuteHierarchy: the first object from the target up that handles the event.
		static T Handler<T>(GameObject obj) where T : class
		{
			for (var t = obj != null ? obj.transform : null; t != null; t = t.parent)
			{
				foreach (var component in t.GetComponents<Component>())
				{
					var behaviour = component as Behaviour;
					if (component is T && (behaviour == null || behaviour.isActiveAndEnabled))
					{
						// Returns this one component only, unlike Unity's ExecuteEvents, which
						// calls every enabled handler on the object where it stops.
						return component as T;
					}
				}
			}
			return null;
		}

		static void Describe(Transform t, int depth, StringBuilder text)
		{
			if (!t.gameObject.activeInHierarchy)
			{
				return;
			}
			text.Append(' ', depth * 2).Append(t.name);
			var legacy = Get<Text>(t.gameObject);
			var tmp = Get<TMPro.TMP_Text>(t.gameObject);
			var label = legacy != null ? legacy.text : tmp != null ? tmp.text : null;
			if (!string.IsNullOrEmpty(label))
			{
				text.Append(" \"").Append(label).Append('"');
			}
			text.AppendLine();
			for (int i = 0; i < t.childCount; i++)
			{
				Describe(t.GetChild(i), depth + 1, text);
			}
		}
	}
}
