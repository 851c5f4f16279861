// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent, GUISkin, GUIUtility).
// It draws nothing and no one clicks: a button returns false, a toggle its value, a text field its text.
using System;

namespace UnityEngine
{
	public class GUIContent
	{
		public static readonly GUIContent none = new GUIContent("");

		public string text = "";
		public Texture image;
		public string tooltip = "";

		public GUIContent()
		{
		}

		public GUIContent(string text)
		{
			this.text = text;
		}

		public GUIContent(string text, string tooltip)
		{
			this.text = text;
			this.tooltip = tooltip;
		}

		public GUIContent(Texture image)
		{
			this.image = image;
		}

		public GUIContent(string text, Texture image)
		{
			this.text = text;
			this.image = image;
		}

		public GUIContent(GUIContent src)
		{
			text = src.text;
			image = src.image;
			tooltip = src.tooltip;
		}
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public GUIStyleState focused = new GUIStyleState();
		public RectOffset border = new RectOffset();
		public RectOffset margin = new RectOffset();
		public RectOffset padding = new RectOffset();
		public RectOffset overflow = new RectOffset();
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
		public bool richText = true;
		public bool stretchWidth = true;
		public bool stretchHeight;
		public float fixedWidth;
		public float fixedHeight;

		public static GUIStyle none
		{
			get { return new GUIStyle(); }
		}

		public GUIStyle()
		{
		}

		/// <summary>
		/// The GUIStyleState and RectOffset objects are shared with other rather than copied, so
		/// changing copy.normal.textColor also changes the original; in Unity a copied style can be
		/// edited on its own.
		/// </summary>
		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = other.normal;
			hover = other.hover;
			active = other.active;
			focused = other.focused;
			border = other.border;
			margin = other.margin;
			padding = other.padding;
			overflow = other.overflow;
			font = other.font;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			richText = other.richText;
			stretchWidth = other.stretchWidth;
			stretchHeight = other.stretchHeight;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
		}

		/// <summary>
		/// This is a fixed estimate rather than Unity's font metrics: fontSize 20 gives 24, and an
		/// unset fontSize of 0 gives 16.
		/// </summary>
		public float lineHeight
		{
			get { return fontSize > 0 ? fontSize * 1.2f : 16f; }
		}

		/// <summary>
		/// The width is estimated as characters times 0.6 of the font size, with 13 used when
		/// fontSize is 0, instead of measuring glyphs as Unity does: "Play" gives 4 × 7.8 = 31.2
		/// plus padding.horizontal, with a height of 16 plus padding.vertical.
		/// </summary>
		public Vector2 CalcSize(GUIContent content)
		{
			var text = content == null ? "" : content.text ?? "";
			float charWidth = (fontSize > 0 ? fontSize : 13) * 0.6f;
			return new Vector2(text.Length * charWidth + padding.horizontal, lineHeight + padding.vertical);
		}

		/// <summary>
		/// The width argument is ignored, so wrapped text never grows taller, whereas Unity wraps
		/// to that width when wordWrap is set.
		/// </summary>
		public float CalcHeight(GUIContent content, float width)
		{
			return CalcSize(content).y;
		}

		/// <summary>
		/// This builds a blank style that only carries the name, whereas Unity looks the name up in
		/// the current skin.
		/// </summary>
		public static implicit operator GUIStyle(string str)
		{
			return new GUIStyle { name = str };
		}
	}

	public sealed class GUISkin : ScriptableObject
	{
		public Font font;
		public GUIStyle box = new GUIStyle { name = "box" };
		public GUIStyle label = new GUIStyle { name = "label" };
		public GUIStyle textField = new GUIStyle { name = "textfield" };
		public GUIStyle textArea = new GUIStyle { name = "textarea" };
		public GUIStyle button = new GUIStyle { name = "button" };
		public GUIStyle toggle = new GUIStyle { name = "toggle" };
		public GUIStyle window = new GUIStyle { name = "window" };
		public GUIStyle horizontalSlider = new GUIStyle { name = "horizontalslider" };
		public GUIStyle horizontalSliderThumb = new GUIStyle { name = "horizontalsliderthumb" };
		public GUIStyle verticalScrollbar = new GUIStyle { name = "verticalscrollbar" };
		public GUIStyle scrollView = new GUIStyle { name = "scrollview" };

		/// <summary>
		/// Any name gives a new blank style, even "button", which does not return the button field;
		/// Unity looks the name up among the skin's styles.
		/// </summary>
		public GUIStyle GetStyle(string styleName)
		{
			return new GUIStyle { name = styleName };
		}
	}

	public sealed class GUILayoutOption
	{
		internal readonly string m_Kind;
		internal readonly float m_Value;

		internal GUILayoutOption(string kind, float value)
		{
			m_Kind = kind;
			m_Value = value;
		}
	}

	public enum ScaleMode
	{
		StretchToFill,
		ScaleAndCrop,
		ScaleToFit
	}

	public static class GUI
	{
		static GUISkin sSkin;

		public static Color color = Color.white;
		public static Color backgroundColor = Color.white;
		public static Color contentColor = Color.white;
		public static bool enabled = true;
		public static bool changed;
		public static int depth;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static string tooltip = "";

		/// <summary>
		/// On first use this creates a blank GUISkin, whereas Unity returns its built-in default
		/// skin with real fonts and textures.
		/// </summary>
		public static GUISkin skin
		{
			get
			{
				if (sSkin == null)
				{
					sSkin = ScriptableObject.CreateInstance<GUISkin>();
				}
				return sSkin;
			}
			set { sSkin = value; }
		}

		public static void Label(Rect position, string text)
		{
		}

		public static void Label(Rect position, GUIContent content)
		{
		}

		public static void Label(Rect position, Texture image)
		{
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}

		public static void Label(Rect position, GUIContent content, GUIStyle style)
		{
		}

		public static void Box(Rect position, string text)
		{
		}

		public static void Box(Rect position, Texture image)
		{
		}

		public static void Box(Rect position, GUIContent content)
		{
		}

		public static void Box(Rect position, string text, GUIStyle style)
		{
		}

		public static void Box(Rect position, GUIContent content, GUIStyle style)
		{
		}

		public static bool Button(Rect position, string text)
		{
			return false;
		}

		public static bool Button(Rect position, Texture image)
		{
			return false;
		}

		public static bool Button(Rect position, GUIContent content)
		{
			return false;
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			return false;
		}

		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			return false;
		}

		public static bool Toggle(Rect position, bool value, string text)
		{
			return value;
		}

		public static bool Toggle(Rect position, bool value, GUIContent content)
		{
			return value;
		}

		public static string TextField(Rect position, string text)
		{
			return text;
		}

		public static string TextField(Rect position, string text, int maxLength)
		{
			return text;
		}

		public static string TextField(Rect position, string text, GUIStyle style)
		{
			return text;
		}

		public static string TextArea(Rect position, string text)
		{
			return text;
		}

		public static string PasswordField(Rect position, string password, char maskChar)
		{
			return password;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			return value;
		}

		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue)
		{
			return value;
		}

		public static void DrawTexture(Rect position, Texture image)
		{
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
		{
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
		{
		}

		public static void BeginGroup(Rect position)
		{
		}

		public static void EndGroup()
		{
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}

		/// <summary>
		/// func is never called here, so the window's contents never run, whereas Unity calls it to
		/// lay out the window.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			return clientRect;
		}

		public static void DragWindow()
		{
		}

		public static void DragWindow(Rect position)
		{
		}

		public static void FocusControl(string name)
		{
		}

		public static void SetNextControlName(string name)
		{
		}

		public static string GetNameOfFocusedControl()
		{
			return "";
		}

		public delegate void WindowFunction(int id);
	}

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options)
		{
		}

		public static void Label(GUIContent content, params GUILayoutOption[] options)
		{
		}

		public static void Label(Texture image, params GUILayoutOption[] options)
		{
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static void Box(string text, params GUILayoutOption[] options)
		{
		}

		public static void Box(GUIContent content, params GUILayoutOption[] options)
		{
		}

		public static void Box(Texture image, params GUILayoutOption[] options)
		{
		}

		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return false;
		}

		public static bool Button(GUIContent content, params GUILayoutOption[] options)
		{
			return false;
		}

		public static bool Button(Texture image, params GUILayoutOption[] options)
		{
			return false;
		}

		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return false;
		}

		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
		{
			return false;
		}

		public static bool RepeatButton(string text, params GUILayoutOption[] options)
		{
			return false;
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return value;
		}

		public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options)
		{
			return value;
		}

		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return value;
		}

		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options)
		{
			return selected;
		}

		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
		{
			return selected;
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			return text;
		}

		public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
		{
			return text;
		}

		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return text;
		}

		public static string TextArea(string text, params GUILayoutOption[] options)
		{
			return text;
		}

		public static string TextArea(string text, int maxLength, params GUILayoutOption[] options)
		{
			return text;
		}

		public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return text;
		}

		public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options)
		{
			return password;
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return value;
		}

		public static float VerticalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return value;
		}

		public static void Space(float pixels)
		{
		}

		public static void FlexibleSpace()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
		}

		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static void EndVertical()
		{
		}

		public static void BeginArea(Rect screenRect)
		{
		}

		public static void BeginArea(Rect screenRect, string text)
		{
		}

		public static void BeginArea(Rect screenRect, GUIStyle style)
		{
		}

		public static void EndArea()
		{
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}

		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
		{
			return screenRect;
		}

		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption("Width", width);
		}

		public static GUILayoutOption MinWidth(float minWidth)
		{
			return new GUILayoutOption("MinWidth", minWidth);
		}

		public static GUILayoutOption MaxWidth(float maxWidth)
		{
			return new GUILayoutOption("MaxWidth", maxWidth);
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption("Height", height);
		}

		public static GUILayoutOption MinHeight(float minHeight)
		{
			return new GUILayoutOption("MinHeight", minHeight);
		}

		public static GUILayoutOption MaxHeight(float maxHeight)
		{
			return new GUILayoutOption("MaxHeight", maxHeight);
		}

		public static GUILayoutOption ExpandWidth(bool expand)
		{
			return new GUILayoutOption("ExpandWidth", expand ? 1f : 0f);
		}

		public static GUILayoutOption ExpandHeight(bool expand)
		{
			return new GUILayoutOption("ExpandHeight", expand ? 1f : 0f);
		}
	}

	public static class GUIUtility
	{
		public static int hotControl;
		public static int keyboardControl;
		public static string systemCopyBuffer = "";

		/// <summary>
		/// This is always 0, whereas Unity gives each control in a GUI pass its own id.
		/// </summary>
		public static int GetControlID(FocusType focus)
		{
			return 0;
		}

		/// <summary>
		/// This returns the point unchanged, whereas Unity adds the offset of the groups and
		/// windows that enclose it.
		/// </summary>
		public static Vector2 GUIToScreenPoint(Vector2 guiPoint)
		{
			return guiPoint;
		}

		public static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
		{
			return screenPoint;
		}

		public static void ExitGUI()
		{
		}
	}

	public enum FocusType
	{
		Passive = 2,
		Keyboard = 1
	}
}
