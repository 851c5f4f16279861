using System;
using System.IO;
using System.Text.Json.Nodes;
using Stubs.Server;

namespace Game.Tests
{
	// A copy of the server stand-in's data files for one test, which the test changes before the server loads them.
	public sealed class ServerDataCopy : IDisposable
	{
		/// <summary>
		/// A fresh folder per instance keeps tests that run side by side from sharing files.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "game-tests-server-data-" + Guid.NewGuid().ToString("N"));

		public ServerDataCopy()
		{
			Directory.CreateDirectory(Folder);
			// Only the top-level .json files are copied.
			foreach (var file in Directory.GetFiles(GameServer.DefaultDataPath(), "*.json"))
			{
				File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
			}
		}

		// Changes one data file (its root object: {"scope", "<type>": ...}).
		public void Change(string file, Action<JsonObject> change)
		{
			var path = Path.Combine(Folder, file);
			var root = (JsonObject)JsonData.Parse(File.ReadAllText(path));
			change(root);
			File.WriteAllText(path, root.ToJsonString());
		}

		// The record of that type and id in a data file.
		public static JsonObject Record(JsonObject root, string type, long id)
		{
			// When the type holds a single object, that object is returned whatever the id.
			// Otherwise the array is searched, and null comes back when no id matches.
			var single = root[type] as JsonObject;
			if (single != null)
			{
				return single;
			}
			foreach (var node in (JsonArray)root[type])
			{
				if (JsonData.Long((JsonObject)node, "id") == id)
				{
					return (JsonObject)node;
				}
			}
			return null;
		}

		public void Dispose()
		{
			// Removes the folder with everything in it.
			if (Directory.Exists(Folder))
			{
				Directory.Delete(Folder, true);
			}
		}
	}
}
