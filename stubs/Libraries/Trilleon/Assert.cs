// Stands in for the Trilleon automation framework: TrilleonAutomation.Assert (Q.assert). A failed assert fails the running
// test and stops it; the Soft asserts record the failure and let the test go on; Skip and Warn do what they say.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TrilleonAutomation
{
	public class Assert
	{
		readonly bool mSoft;
		Assert mSoftAssert;

		public Assert() : this(false)
		{
		}

		Assert(bool soft)
		{
			mSoft = soft;
		}

		public Assert Soft
		{
			get
			{
				if (mSoft)
				{
					return this;
				}
				if (mSoftAssert == null)
				{
					mSoftAssert = new Assert(true);
				}
				return mSoftAssert;
			}
		}

		public void Fail(string message, FailureContext context = FailureContext.Default, params int[] testRailIds)
		{
			AutomationMaster.RecordFailure(message, !mSoft);
		}

		public void IsTrue(bool condition, string message, params int[] testRailIds)
		{
			if (!condition)
			{
				Fail(message);
			}
		}

		public void NotNull(object value, string message, params int[] testRailIds)
		{
			if (value == null || (value is UnityEngine.Object && (UnityEngine.Object)value == null))
			{
				Fail(message);
			}
		}

		public void IsActiveVisibleAndInteractable(GameObject obj, string message, params int[] testRailIds)
		{
			IsTrue(Driver.IsShown(obj, true), message);
		}

		// With reverseCondition, asserts that the object is not active, visible and interactable.
		public void IsActiveVisibleAndInteractable(GameObject obj, string message, bool reverseCondition, bool interactable = true, params int[] testRailIds)
		{
			IsTrue(Driver.IsShown(obj, interactable) != reverseCondition, message);
		}

		public void IsActiveVisibleAndInteractable(Component component, string message, params int[] testRailIds)
		{
			IsTrue(Driver.IsShown(component, true), message);
		}

		public void IsActiveVisibleAndInteractable(Component component, string message, bool reverseCondition, bool interactable = true, params int[] testRailIds)
		{
			IsTrue(Driver.IsShown(component, interactable) != reverseCondition, message);
		}

		public void IsActiveVisibleAndInteractable(List<GameObject> objs, string message, params int[] testRailIds)
		{
			IsTrue(Driver.AllShown(objs, true), message);
		}

		public void IsActiveVisibleAndInteractable(List<GameObject> objs, string message, bool reverseCondition, bool interactable = true, params int[] testRailIds)
		{
			IsTrue(Driver.AllShown(objs, interactable) != reverseCondition, message);
		}

		public void Skip(string message)
		{
			AutomationMaster.RecordSkip(message);
		}

		public void Warn(string message)
		{
			AutomationMaster.RecordWarning(message);
		}

		public void MarkTestForAutomaticFailure(FailType type, Type testClass, string message)
		{
			AutomationMaster.MarkClassForFailure(testClass, message);
		}
	}
}
