// Stands in for the Trilleon automation framework: the enumerations that tests and test objects pass to the driver and the asserts.
namespace TrilleonAutomation
{
	public enum By
	{
		Name
	}

	public enum Condition
	{
		Exists,
		Any,
		IsActiveVisibleAndInteractable
	}

	public enum TestFlag
	{
		DependencyNoSkip,
		DisregardSetUpTest,
		DisregardTearDownGlobal
	}

	public enum Buddy
	{
		Action,
		Reaction,
		CounterReaction
	}

	public enum FailType
	{
		Class,
		Test
	}

	public enum FailureContext
	{
		Default,
		SetUpClass,
		SetUp,
		TearDown,
		TearDownClass
	}

	public enum NoticeType
	{
		Notice,
		TestIncomplete
	}
}
