// Stand-in for the Unity engine: UnityEngine.ColorUtility.
using System;
using System.Globalization;

namespace UnityEngine
{
	public static class ColorUtility
	{
		public static string ToHtmlStringRGB(Color color)
		{
			Color32 c = color;
			return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
		}

		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}

		// Accepts #RGB, #RGBA, #RRGGBB, #RRGGBBAA and the colour names Unity knows.
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 1f);
			if (string.IsNullOrEmpty(htmlString))
			{
				return false;
			}
			string s = htmlString.Trim();
			if (s[0] != '#')
			{
				return TryNamedColor(s.ToLowerInvariant(), out color);
			}
			s = s.Substring(1);
			if (s.Length == 3 || s.Length == 4)
			{
				string expanded = "";
				for (int i = 0; i < s.Length; i++)
				{
					expanded += new string(s[i], 2);
				}
				s = expanded;
			}
			if (s.Length != 6 && s.Length != 8)
			{
				return false;
			}
			uint value;
			if (!uint.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
			{
				return false;
			}
			if (s.Length == 6)
			{
				value = (value << 8) | 0xFF;
			}
			color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
			return true;
		}

		private static bool TryNamedColor(string name, out Color color)
		{
			switch (name)
			{
				case "red": color = new Color32(255, 0, 0, 255); return true;
				case "cyan": color = new Color32(0, 255, 255, 255); return true;
				case "blue": color = new Color32(0, 0, 255, 255); return true;
				case "darkblue": color = new Color32(0, 0, 160, 255); return true;
				case "lightblue": color = new Color32(173, 216, 230, 255); return true;
				case "purple": color = new Color32(128, 0, 128, 255); return true;
				case "yellow": color = new Color32(255, 255, 0, 255); return true;
				case "lime": color = new Color32(0, 255, 0, 255); return true;
				case "fuchsia": color = new Color32(255, 0, 255, 255); return true;
				case "magenta": color = new Color32(255, 0, 255, 255); return true;
				case "white": color = new Color32(255, 255, 255, 255); return true;
				case "silver": color = new Color32(192, 192, 192, 255); return true;
				case "grey": color = new Color32(128, 128, 128, 255); return true;
				case "gray": color = new Color32(128, 128, 128, 255); return true;
				case "black": color = new Color32(0, 0, 0, 255); return true;
				case "orange": color = new Color32(255, 165, 0, 255); return true;
				case "brown": color = new Color32(165, 42, 42, 255); return true;
				case "maroon": color = new Color32(128, 0, 0, 255); return true;
				case "green": color = new Color32(0, 128, 0, 255); return true;
				case "olive": color = new Color32(128, 128, 0, 255); return true;
				case "navy": color = new Color32(0, 0, 128, 255); return true;
				case "teal": color = new Color32(0, 128, 128, 255); return true;
				case "aqua": color = new Color32(0, 255, 255, 255); return true;
				default: color = new Color(0f, 0f, 0f, 1f); return false;
			}
		}
	}
}
