// Stands in for ZenFulcrum's Embedded Browser: its JSONNode, the JSON values a page hands to the game, on System.Text.Json. A missing key reads as a node that converts to null.
using System.Text.Json;

namespace ZenFulcrum.EmbeddedBrowser
{
	public class JSONNode
	{
		readonly JsonElement m_Value;
		readonly bool m_Valid;

		JSONNode(JsonElement value, bool valid)
		{
			m_Value = value;
			m_Valid = valid;
		}

		public static JSONNode Parse(string json)
		{
			using (var document = JsonDocument.Parse(json))
			{
				return new JSONNode(document.RootElement.Clone(), true);
			}
		}

		public JSONNode this[string key]
		{
			get
			{
				JsonElement child;
				if (m_Valid && m_Value.ValueKind == JsonValueKind.Object && m_Value.TryGetProperty(key, out child))
				{
					return new JSONNode(child, true);
				}
				return new JSONNode(default(JsonElement), false);
			}
		}

		public static explicit operator string(JSONNode node)
		{
			if (node == null || !node.m_Valid || node.m_Value.ValueKind == JsonValueKind.Null)
			{
				return null;
			}
			return node.m_Value.ValueKind == JsonValueKind.String ? node.m_Value.GetString() : node.m_Value.GetRawText();
		}
	}
}
