using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// The engine stand-in is one global world: every test starts from an empty one, with its own data folder.
	public abstract class EngineTest : IDisposable
	{
		/// <summary>
		/// A fresh folder per test instance, so saved files never carry over between tests.
		/// </summary>
		readonly string _dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

		protected EngineTest()
		{
			// Set before the reset, so the new world reads its persistent data path from this
			// test's folder.
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _dataPath);
			EngineLoop.Reset();
		}

		public void Dispose()
		{
			// Reset again at the end, since tests run one at a time against this single global
			// world.
			EngineLoop.Reset();
			if (Directory.Exists(_dataPath))
			{
				Directory.Delete(_dataPath, true);
			}
		}
	}
}
