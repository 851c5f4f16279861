// Stand-in for the Unity engine: number formatting shared by the math types' ToString (internal helper).
using System.Globalization;

namespace UnityEngine
{
	internal static class MathFormat
	{
		// Unity's runtime never prints a negative zero ("-0.0"); .NET Core does, so the sign is dropped here.
		public static string Format(float value, string format)
		{
			string s = value.ToString(format, CultureInfo.InvariantCulture);
			if (s.Length > 1 && s[0] == '-' && s.Trim('-', '0', '.') == "")
			{
				return s.Substring(1);
			}
			return s;
		}
	}
}
