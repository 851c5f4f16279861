/*
 * Repeatable method attribute that collects the TestFlag values passed to it into a list.
 */
using System;
using System.Collections.Generic;

namespace TrilleonAutomation
{
	[AttributeUsage(AttributeTargets.Method,AllowMultiple = true)]
	public class AddTestFlags : Attribute
	{
		public List<TestFlag> TestFlags = new List<TestFlag>();
		public AddTestFlags(params TestFlag[] TestFlags)
		{
			this.TestFlags.AddRange(AutoList.ToList(TestFlags));
		}
	}
}
