// Stand-in for TextMesh Pro: TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro; they keep their text, SetText formats as TMP.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = "";
		[SerializeField] protected float m_fontSize = 36f;

		public virtual string text
		{
			get { return m_text; }
			// Only the string is stored here, and null becomes an empty string. TextMesh Pro's
			// setter also marks the vertices and layout dirty so that the text mesh is rebuilt;
			// nothing is rebuilt here.
			set { m_text = value ?? ""; }
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set { m_fontSize = value; }
		}

		public float alpha
		{
			get { return color.a; }
			set
			{
				var c = color;
				c.a = value;
				color = c;
			}
		}

		public void SetText(string text)
		{
			this.text = text;
		}

		public void SetText(string text, float arg0)
		{
			this.text = Format(text, arg0, 0f, 0f);
		}

		public void SetText(string text, float arg0, float arg1)
		{
			this.text = Format(text, arg0, arg1, 0f);
		}

		public void SetText(string text, float arg0, float arg1, float arg2)
		{
			this.text = Format(text, arg0, arg1, arg2);
		}

		// As TMP: {i} and {i:N} give N decimals (rounded half away from zero), {i:00.0} pads the whole part with zeros.
		static string Format(string format, params float[] args)
		{
			if (format == null)
			{
				return "";
			}
			var sb = new StringBuilder(format.Length + 16);
			for (int i = 0; i < format.Length; i++)
			{
				int close = format[i] == '{' ? format.IndexOf('}', i) : -1;
				if (close > i)
				{
					string inner = format.Substring(i + 1, close - i - 1);
					int colon = inner.IndexOf(':');
					int index;
					if (int.TryParse(colon < 0 ? inner : inner.Substring(0, colon), NumberStyles.None, CultureInfo.InvariantCulture, out index) && index < args.Length)
					{
						AppendNumber(sb, args[index], colon < 0 ? "" : inner.Substring(colon + 1));
						i = close;
						continue;
					}
				}
				sb.Append(format[i]);
			}
			return sb.ToString();
		}

		static void AppendNumber(StringBuilder sb, float value, string spec)
		{
			int padding = 0;
			int precision = 0;
			if (spec.Length == 1 && char.IsDigit(spec[0]))
			{
				precision = spec[0] - '0';
			}
			else
			{
				int point = spec.IndexOf('.');
				padding = (point < 0 ? spec : spec.Substring(0, point)).Replace("#", "").Length;
				precision = point < 0 ? 0 : spec.Length - point - 1;
			}
			string digits;
			bool negative;
			if (float.IsNaN(value) || float.IsInfinity(value) || Math.Abs(value) > 1e27f)
			{
				negative = value < 0;
				digits = Math.Abs((double)value).ToString("F" + precision, CultureInfo.InvariantCulture);
			}
			else
			{
				var rounded = Math.Round((decimal)value, precision, MidpointRounding.AwayFromZero);
				negative = rounded < 0;
				digits = Math.Abs(rounded).ToString("F" + precision, CultureInfo.InvariantCulture);
			}
			int dot = digits.IndexOf('.');
			int wholeLength = dot < 0 ? digits.Length : dot;
			if (negative)
			{
				sb.Append('-');
			}
			sb.Append('0', Math.Max(0, padding - wholeLength));
			sb.Append(digits);
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TextMeshPro : TMP_Text
	{
	}
}
