// Stands in for the Trilleon automation framework: the outcome of one test of a run.
using System.Collections.Generic;

namespace TrilleonAutomation
{
	public enum TestStatus
	{
		Passed,
		Failed,
		Skipped,
		Ignored
	}

	public class TestResult
	{
		public string ClassName;
		public string TestName;
		public List<string> Categories = new List<string>();
		public TestStatus Status = TestStatus.Passed;
		public bool Running;
		public List<string> Failures = new List<string>();
		public List<string> Warnings = new List<string>();
		public float Seconds;

		public string Message
		{
			get { return Failures.Count > 0 ? string.Join(" | ", Failures.ToArray()) : string.Empty; }
		}

		public override string ToString()
		{
			return string.Format("{0}.{1}: {2}{3}", ClassName, TestName, Running ? "Running" : Status.ToString(), Failures.Count > 0 ? " (" + Message + ")" : string.Empty);
		}
	}
}
