// Stands in for the Trilleon automation framework: TrilleonAutomation.AutomationMaster, which finds the [AutomationClass]
// MonoBehaviours of the loaded assemblies and runs their [Automation] tests as coroutines on its own object, with their
// set-ups, tear-downs, order, dependencies and flags, and keeps each test's result. Runs are started from the game's
// console (as Trilleon's remote commands would): "automation <category|class|test|*all>", "automationresults".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Wenzil.Console;

namespace TrilleonAutomation
{
	public class AutomationMaster : MonoBehaviour
	{
		public const string AllTests = "*all";
		public const float TestTimeout = 600f;

		class TestPlan
		{
			public Type type;
			public MethodInfo method;
			public List<string> categories = new List<string>();
			public List<string> dependencies = new List<string>();
			public int dependencyOrder = int.MaxValue;
		}

		class ClassPlan
		{
			public Type type;
			public List<TestPlan> tests = new List<TestPlan>();
		}

		static GameObject sSelf;
		static AutomationMaster sMaster;
		static readonly List<TestResult> sResults = new List<TestResult>();
		static readonly Dictionary<Type, string> sAutoFail = new Dictionary<Type, string>();
		static TestResult sCurrent;
		static FailureContext sContext;
		static MonoBehaviour sRunning;
		static bool sStopped;
		static bool sBusy;

		// The game's own tear-down between tests, skipped by tests and classes flagged DisregardTearDownGlobal.
		public static Func<IEnumerator> GlobalTearDown;

		public static GameObject StaticSelf
		{
			get
			{
				if (sSelf == null)
				{
					Initialize();
				}
				return sSelf;
			}
		}

		public static bool Busy
		{
			get { return sBusy && sSelf != null; }
		}

		public static List<TestResult> Results
		{
			get { return sResults; }
		}

		public static TestResult CurrentTest
		{
			get { return sCurrent; }
		}

		public static void Initialize()
		{
			if (sSelf != null)
			{
				return;
			}
			sResults.Clear();
			sAutoFail.Clear();
			sCurrent = null;
			sRunning = null;
			sBusy = false;
			sSelf = new GameObject("AutomationMaster");
			DontDestroyOnLoad(sSelf);
			sMaster = sSelf.AddComponent<AutomationMaster>();
			sSelf.AddComponent<MemoryTracker>();
			ConsoleCommand known;
			if (!ConsoleCommandsDatabase.TryGetCommand("AUTOMATION", out known))
			{
				ConsoleCommandsDatabase.RegisterCommand("AUTOMATION", "Runs the automation tests of a category, class or name", "automation <category|class|test|*all>", RunCommand);
				ConsoleCommandsDatabase.RegisterCommand("AUTOMATIONRESULTS", "Lists the results of the last automation run", "automationresults", ResultsCommand);
			}
		}

		// Runs the tests whose category (or a parent category), class or name is the filter ("*all" for every test),
		// with the tests they depend on; returns how many tests were queued (none while a run is going on).
		public static int LaunchTests(string filter)
		{
			if (Busy)
			{
				return 0;
			}
			Initialize();
			var plan = Plan(filter);
			int count = 0;
			foreach (var c in plan)
			{
				count += c.tests.Count;
			}
			if (count == 0)
			{
				return 0;
			}
			sResults.Clear();
			sAutoFail.Clear();
			sBusy = true;
			sMaster.StartCoroutine(sMaster.Run(plan));
			return count;
		}

		static string RunCommand(params string[] args)
		{
			string filter = args.Length == 0 ? AllTests : string.Join(" ", args);
			if (Busy)
			{
				return "An automation run is going on.";
			}
			int count = LaunchTests(filter);
			return count == 0 ? "No automation test matches " + filter + ". Categories: " + string.Join(", ", Categories().ToArray()) : count + " automation tests started.";
		}

		static string ResultsCommand(params string[] args)
		{
			var lines = new List<string>();
			foreach (var result in sResults)
			{
				lines.Add(result.ToString());
			}
			lines.Add(Busy ? "(running)" : string.Format("{0} passed, {1} failed, {2} skipped, {3} ignored", Count(TestStatus.Passed), Count(TestStatus.Failed), Count(TestStatus.Skipped), Count(TestStatus.Ignored)));
			return string.Join("\n", lines.ToArray());
		}

		public static List<string> Categories()
		{
			var result = new List<string>();
			foreach (var test in AllTestPlans())
			{
				foreach (var category in test.categories)
				{
					if (!result.Contains(category))
					{
						result.Add(category);
					}
				}
			}
			result.Sort(StringComparer.Ordinal);
			return result;
		}

		internal static void RecordFailure(string message, bool stop)
		{
			if (sCurrent == null)
			{
				Debug.LogError("Automation failure outside of a test: " + message);
				return;
			}
			if (sStopped)
			{
				return;
			}
			sCurrent.Status = TestStatus.Failed;
			sCurrent.Failures.Add(sContext == FailureContext.Default ? message : sContext + ": " + message);
			if (stop)
			{
				StopCurrent();
			}
		}

		internal static void RecordSkip(string message)
		{
			if (sCurrent == null || sStopped)
			{
				return;
			}
			if (sCurrent.Status != TestStatus.Failed)
			{
				sCurrent.Status = TestStatus.Skipped;
			}
			sCurrent.Failures.Add(message);
			StopCurrent();
		}

		internal static void RecordWarning(string message)
		{
			if (sCurrent == null)
			{
				Debug.LogWarning(message);
				return;
			}
			sCurrent.Warnings.Add(message);
		}

		internal static void MarkClassForFailure(Type type, string message)
		{
			sAutoFail[type] = message;
		}

		static void StopCurrent()
		{
			sStopped = true;
			if (sRunning != null)
			{
				sRunning.StopAllCoroutines();
			}
			if (sSelf != null)
			{
				foreach (var helper in sSelf.GetComponents<HelperFunctions>())
				{
					if (helper != sRunning)
					{
						helper.StopAllCoroutines();
					}
				}
			}
		}

		static void OnLog(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception && sCurrent != null && !sStopped)
			{
				RecordFailure("Exception: " + condition, true);
			}
		}

		IEnumerator Run(List<ClassPlan> plan)
		{
			Application.logMessageReceived += OnLog;
			foreach (var cls in plan)
			{
				var component = (MonoBehaviour)(sSelf.GetComponent(cls.type) ?? sSelf.AddComponent(cls.type));
				string classSkip = null;
				var setUpClass = FindMethod(cls.type, typeof(SetUpClass));
				if (setUpClass != null)
				{
					var setUpResult = new TestResult { ClassName = cls.type.Name, TestName = setUpClass.Name };
					yield return StartCoroutine(RunStep(component, setUpClass, setUpResult, FailureContext.SetUpClass));
					if (setUpResult.Status != TestStatus.Passed)
					{
						if (((SetUpClass)setUpClass.GetCustomAttributes(typeof(SetUpClass), true)[0]).SkipTestsOnFailure)
						{
							classSkip = setUpResult.Message;
						}
						else
						{
							Debug.LogWarning("Automation: " + setUpResult);
						}
					}
				}
				bool orderedFailed = false;
				foreach (var test in cls.tests)
				{
					var result = new TestResult { ClassName = cls.type.Name, TestName = test.method.Name, Categories = test.categories };
					sResults.Add(result);
					string skip = SkipReason(test, classSkip, orderedFailed);
					string autoFail;
					if (test.method.IsDefined(typeof(Ignore), true) || cls.type.IsDefined(typeof(Ignore), true))
					{
						result.Status = TestStatus.Ignored;
						result.Failures.Add(IgnoreReason(test));
					}
					else if (skip != null)
					{
						result.Status = TestStatus.Skipped;
						result.Failures.Add(skip);
					}
					else if (sAutoFail.TryGetValue(cls.type, out autoFail))
					{
						result.Status = TestStatus.Failed;
						result.Failures.Add(autoFail);
					}
					else
					{
						float started = Time.realtimeSinceStartup;
						result.Running = true;
						yield return StartCoroutine(RunTest(component, test, result));
						result.Running = false;
						result.Seconds = Time.realtimeSinceStartup - started;
					}
					if (result.Status != TestStatus.Passed && test.dependencyOrder != int.MaxValue)
					{
						orderedFailed = true;
					}
					Debug.Log("Automation: " + result);
				}
				var tearDownClass = FindMethod(cls.type, typeof(TearDownClass));
				if (tearDownClass != null)
				{
					var tearDownResult = new TestResult { ClassName = cls.type.Name, TestName = tearDownClass.Name };
					yield return StartCoroutine(RunStep(component, tearDownClass, tearDownResult, FailureContext.TearDownClass));
					if (tearDownResult.Status != TestStatus.Passed)
					{
						Debug.LogWarning("Automation: " + tearDownResult);
					}
				}
			}
			Application.logMessageReceived -= OnLog;
			sCurrent = null;
			sRunning = null;
			sBusy = false;
			Debug.Log(string.Format("Automation: {0} passed, {1} failed, {2} skipped, {3} ignored", Count(TestStatus.Passed), Count(TestStatus.Failed), Count(TestStatus.Skipped), Count(TestStatus.Ignored)));
		}

		IEnumerator RunTest(MonoBehaviour component, TestPlan test, TestResult result)
		{
			var setUp = FindMethod(test.type, typeof(SetUp));
			if (setUp != null && !HasFlag(test, TestFlag.DisregardSetUpTest))
			{
				yield return StartCoroutine(RunStep(component, setUp, result, FailureContext.SetUp));
			}
			if (result.Status == TestStatus.Passed)
			{
				yield return StartCoroutine(RunStep(component, test.method, result, FailureContext.Default));
			}
			var tearDown = FindMethod(test.type, typeof(TearDown));
			if (tearDown != null)
			{
				yield return StartCoroutine(RunStep(component, tearDown, result, FailureContext.TearDown));
			}
			if (GlobalTearDown != null && !HasFlag(test, TestFlag.DisregardTearDownGlobal))
			{
				var routine = GlobalTearDown();
				if (routine != null)
				{
					yield return StartCoroutine(RunRoutine(component, routine, result, FailureContext.TearDown));
				}
			}
		}

		IEnumerator RunStep(MonoBehaviour component, MethodInfo method, TestResult result, FailureContext context)
		{
			IEnumerator routine = null;
			try
			{
				routine = method.Invoke(component, null) as IEnumerator;
			}
			catch (TargetInvocationException e)
			{
				result.Status = TestStatus.Failed;
				result.Failures.Add(context + ": " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
			}
			if (routine != null)
			{
				yield return StartCoroutine(RunRoutine(component, routine, result, context));
			}
		}

		IEnumerator RunRoutine(MonoBehaviour component, IEnumerator routine, TestResult result, FailureContext context)
		{
			if (component == null || !component.isActiveAndEnabled)
			{
				result.Status = TestStatus.Failed;
				result.Failures.Add(context + ": the test object is not active");
				yield break;
			}
			sCurrent = result;
			sContext = context;
			sRunning = component;
			sStopped = false;
			var finished = new bool[1];
			float started = Time.realtimeSinceStartup;
			component.StartCoroutine(Watch(routine, finished));
			while (!finished[0] && !sStopped)
			{
				if (component == null)
				{
					RecordFailure("the test object was destroyed", true);
					break;
				}
				if (Time.realtimeSinceStartup - started > TestTimeout)
				{
					RecordFailure(string.Format("timed out after {0} seconds", TestTimeout), true);
					break;
				}
				yield return null;
			}
			sCurrent = null;
			sRunning = null;
			sStopped = false;
		}

		static IEnumerator Watch(IEnumerator routine, bool[] finished)
		{
			yield return routine;
			finished[0] = true;
		}

		static string SkipReason(TestPlan test, string classSkip, bool orderedFailed)
		{
			if (classSkip != null)
			{
				return "SetUpClass failed: " + classSkip;
			}
			if (orderedFailed && test.dependencyOrder != int.MaxValue)
			{
				return "an earlier test of the class's ordered dependency chain did not pass";
			}
			if (!HasFlag(test, TestFlag.DependencyNoSkip))
			{
				foreach (var dependency in test.dependencies)
				{
					var found = sResults.Find(r => r.TestName == dependency);
					if (found == null || found.Status != TestStatus.Passed)
					{
						return "depends on " + dependency + ", which did not pass";
					}
				}
			}
			var buddy = (BuddySystem)Attribute.GetCustomAttribute(test.method, typeof(BuddySystem));
			if (buddy != null && buddy.Role != Buddy.Action && !BuddyHandler.HasBuddy)
			{
				return "needs a buddy client, and none is connected";
			}
			return null;
		}

		static string IgnoreReason(TestPlan test)
		{
			var ignore = (Ignore)(Attribute.GetCustomAttribute(test.method, typeof(Ignore)) ?? Attribute.GetCustomAttribute(test.type, typeof(Ignore)));
			return "Ignored: " + ignore.Reason;
		}

		static bool HasFlag(TestPlan test, TestFlag flag)
		{
			foreach (TestRunnerFlag f in test.method.GetCustomAttributes(typeof(TestRunnerFlag), true))
			{
				if (f.Flag == flag)
				{
					return true;
				}
			}
			foreach (TestRunnerFlag f in test.type.GetCustomAttributes(typeof(TestRunnerFlag), true))
			{
				if (f.Flag == flag)
				{
					return true;
				}
			}
			return false;
		}

		static int Count(TestStatus status)
		{
			return sResults.FindAll(r => r.Status == status).Count;
		}

		static MethodInfo FindMethod(Type type, Type attribute)
		{
			foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (m.IsDefined(attribute, true) && m.GetParameters().Length == 0)
				{
					return m;
				}
			}
			return null;
		}

		static List<Type> AutomationClasses()
		{
			var result = new List<Type>();
			string library = typeof(AutomationMaster).Assembly.GetName().Name;
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				bool references = assembly == typeof(AutomationMaster).Assembly;
				foreach (var name in assembly.GetReferencedAssemblies())
				{
					references |= name.Name == library;
				}
				if (!references)
				{
					continue;
				}
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (var type in types)
				{
					if (type != null && !type.IsAbstract && typeof(MonoBehaviour).IsAssignableFrom(type) && type.IsDefined(typeof(AutomationClass), false))
					{
						result.Add(type);
					}
				}
			}
			result.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
			return result;
		}

		static List<TestPlan> AllTestPlans()
		{
			var result = new List<TestPlan>();
			foreach (var type in AutomationClasses())
			{
				var methods = new List<MethodInfo>(type.GetMethods(BindingFlags.Instance | BindingFlags.Public));
				methods.Sort((a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
				var classDependencies = new List<string>();
				foreach (DependencyWeb web in type.GetCustomAttributes(typeof(DependencyWeb), true))
				{
					classDependencies.AddRange(web.Dependencies);
				}
				foreach (var method in methods)
				{
					var automation = method.GetCustomAttributes(typeof(Automation), true);
					if (automation.Length == 0 || method.GetParameters().Length != 0 || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
					{
						continue;
					}
					var test = new TestPlan { type = type, method = method };
					foreach (Automation a in automation)
					{
						test.categories.Add(a.CategoryName);
					}
					foreach (var dependency in classDependencies)
					{
						if (dependency != method.Name)
						{
							test.dependencies.Add(dependency);
						}
					}
					foreach (DependencyWeb web in method.GetCustomAttributes(typeof(DependencyWeb), true))
					{
						test.dependencies.AddRange(web.Dependencies);
					}
					var buddy = (BuddySystem)Attribute.GetCustomAttribute(method, typeof(BuddySystem));
					if (buddy != null && buddy.Role == Buddy.CounterReaction && !string.IsNullOrEmpty(buddy.ActionTest))
					{
						test.dependencies.Add(buddy.ActionTest);
					}
					var order = (DependencyTest)Attribute.GetCustomAttribute(method, typeof(DependencyTest));
					if (order != null)
					{
						test.dependencyOrder = order.Order;
					}
					result.Add(test);
				}
			}
			return result;
		}

		static bool Selected(TestPlan test, string filter)
		{
			if (filter == AllTests)
			{
				return true;
			}
			if (string.Equals(test.type.Name, filter, StringComparison.OrdinalIgnoreCase) || string.Equals(test.method.Name, filter, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			foreach (var category in test.categories)
			{
				if (string.Equals(category, filter, StringComparison.OrdinalIgnoreCase) || category.StartsWith(filter + "/", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		static List<ClassPlan> Plan(string filter)
		{
			var all = AllTestPlans();
			var chosen = all.FindAll(t => Selected(t, filter));
			for (int i = 0; i < chosen.Count; i++)
			{
				foreach (var dependency in chosen[i].dependencies)
				{
					var found = all.Find(t => t.method.Name == dependency);
					if (found != null && !chosen.Contains(found))
					{
						chosen.Add(found);
					}
				}
			}
			var classes = new List<ClassPlan>();
			foreach (var test in chosen)
			{
				var cls = classes.Find(c => c.type == test.type);
				if (cls == null)
				{
					cls = new ClassPlan { type = test.type };
					classes.Add(cls);
				}
				cls.tests.Add(test);
			}
			foreach (var cls in classes)
			{
				var tests = new List<TestPlan>(cls.tests);
				tests.Sort((a, b) => a.dependencyOrder != b.dependencyOrder ? a.dependencyOrder.CompareTo(b.dependencyOrder) : a.method.MetadataToken.CompareTo(b.method.MetadataToken));
				cls.tests = DependenciesFirst(tests, t => t.method.Name, t => t.dependencies);
			}
			classes.Sort((a, b) =>
			{
				int orderA = ClassOrder(a.type), orderB = ClassOrder(b.type);
				return orderA != orderB ? orderA.CompareTo(orderB) : string.CompareOrdinal(a.type.FullName, b.type.FullName);
			});
			return DependenciesFirst(classes, c => c.type.FullName, c =>
			{
				var names = new List<string>();
				foreach (var t in c.tests)
				{
					foreach (var dependency in t.dependencies)
					{
						var owner = classes.Find(o => o != c && o.tests.Exists(x => x.method.Name == dependency));
						if (owner != null)
						{
							names.Add(owner.type.FullName);
						}
					}
				}
				return names;
			});
		}

		static int ClassOrder(Type type)
		{
			var order = (DependencyClass)Attribute.GetCustomAttribute(type, typeof(DependencyClass));
			return order != null ? order.Order : int.MaxValue;
		}

		// A stable order that puts each item after the items it names, as far as the names allow (a cycle keeps the given order).
		static List<T> DependenciesFirst<T>(List<T> items, Func<T, string> nameOf, Func<T, List<string>> dependenciesOf)
		{
			var result = new List<T>();
			var remaining = new List<T>(items);
			while (remaining.Count > 0)
			{
				int pick = remaining.FindIndex(item =>
				{
					foreach (var dependency in dependenciesOf(item))
					{
						if (remaining.Exists(other => !ReferenceEquals(other, item) && nameOf(other) == dependency))
						{
							return false;
						}
					}
					return true;
				});
				if (pick < 0)
				{
					pick = 0;
				}
				result.Add(remaining[pick]);
				remaining.RemoveAt(pick);
			}
			return result;
		}
	}
}
