// Stands in for the Trilleon automation framework: TrilleonAutomation.MemoryTracker, which notes the managed memory in use at
// the labelled points of a test run.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TrilleonAutomation
{
	public class MemoryTracker : MonoBehaviour
	{
		public class Sample
		{
			public string label;
			public string test;
			public long bytes;
			public float time;
		}

		public readonly List<Sample> samples = new List<Sample>();

		public IEnumerator TrackMemory(string label)
		{
			yield return null;
			var test = AutomationMaster.CurrentTest;
			var sample = new Sample { label = label, test = test != null ? test.TestName : string.Empty, bytes = GC.GetTotalMemory(false), time = Time.realtimeSinceStartup };
			samples.Add(sample);
			Debug.Log(string.Format("Automation memory [{0}] {1}: {2} KB", sample.test, label, sample.bytes / 1024));
		}
	}
}
