// Stand-in for the Unity engine: Font, TextMesh and the text enums (UnityEngine.TextRenderingModule); nothing is drawn.
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public enum TextAlignment
	{
		Left,
		Center,
		Right
	}

	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic
	}

	public class Font : Object
	{
		public Material material;
		/// <summary>
		/// This field can be written here, while Unity's Font.fontSize is read-only.
		/// </summary>
		public int fontSize;

		public Font()
		{
		}

		public Font(string name)
		{
			this.name = name;
		}
	}

	public sealed class TextMesh : Component
	{
		public string text = "";
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public float offsetZ;
		public TextAlignment alignment;
		public TextAnchor anchor;
		public float characterSize = 1f;
		public float lineSpacing = 1f;
		public float tabSize = 4f;
		public bool richText = true;
		public Color color = Color.white;
	}
}
