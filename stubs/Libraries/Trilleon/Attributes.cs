// Stands in for the Trilleon automation framework: the attributes that mark test classes, tests, their set-ups and tear-downs, their order and dependencies.
using System;
using System.Collections.Generic;

namespace TrilleonAutomation
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class AutomationClass : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class Automation : Attribute
	{
		public string CategoryName { get; private set; }

		public Automation(string categoryName)
		{
			CategoryName = categoryName;
		}
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class SetUp : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class TearDown : Attribute
	{
	}

	// A class set-up that fails skips the class's tests, unless it was declared with false.
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class SetUpClass : Attribute
	{
		public bool SkipTestsOnFailure { get; private set; }

		public SetUpClass() : this(true)
		{
		}

		public SetUpClass(bool skipTestsOnFailure)
		{
			SkipTestsOnFailure = skipTestsOnFailure;
		}
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class TearDownClass : Attribute
	{
	}

	// Tests of a class that carry an order run in that order, first; once one fails, the later ones are skipped.
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class DependencyTest : Attribute
	{
		public int Order { get; private set; }

		public DependencyTest(int order)
		{
			Order = order;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class DependencyClass : Attribute
	{
		public int Order { get; private set; }

		public DependencyClass(int order)
		{
			Order = order;
		}
	}

	// The named tests run first; when one of them did not pass, this test (or every test of this class) is skipped.
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
	public class DependencyWeb : Attribute
	{
		public List<string> Dependencies { get; private set; }

		public DependencyWeb(params string[] dependencies)
		{
			Dependencies = new List<string>(dependencies);
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
	public class TestRunnerFlag : Attribute
	{
		public TestFlag Flag { get; private set; }

		public TestRunnerFlag(TestFlag flag)
		{
			Flag = flag;
		}
	}

	// Tests played with a second client: its Action here, the buddy's Reaction there, then the CounterReaction here.
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class BuddySystem : Attribute
	{
		public Buddy Role { get; private set; }
		public string ActionTest { get; private set; }

		public BuddySystem(Buddy role)
		{
			Role = role;
		}

		public BuddySystem(Buddy role, string actionTest)
		{
			Role = role;
			ActionTest = actionTest;
		}
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class BuddyCommand : Attribute
	{
		public string Command { get; private set; }

		public BuddyCommand(string command)
		{
			Command = command;
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
	public class Ignore : Attribute
	{
		public string Reason { get; private set; }

		public Ignore(string reason)
		{
			Reason = reason;
		}
	}
}
