// Stands in for ZenFulcrum's Embedded Browser (ZenFulcrum.EmbeddedBrowser.Browser): a web page shown in the game. No browser engine is on this machine: a page set by Url draws nothing, but its load is reported on the next frame with the address, as the browser reports a finished load.
using System;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
	public class Browser : MonoBehaviour
	{
		string m_Url = "";
		bool m_LoadPending;

		public event Action<JSONNode> onLoad;

		public string Url
		{
			get { return m_Url; }
			set
			{
				m_Url = value ?? "";
				m_LoadPending = true;
			}
		}

		void Update()
		{
			if (!m_LoadPending)
			{
				return;
			}
			m_LoadPending = false;
			if (onLoad != null)
			{
				onLoad(JSONNode.Parse("{\"status\": 200, \"url\": " + System.Text.Json.JsonSerializer.Serialize(m_Url) + "}"));
			}
		}
	}
}
