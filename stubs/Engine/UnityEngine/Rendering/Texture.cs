// Stand-in for the Unity engine: Texture, Texture2D, RenderTexture, Cubemap and Sprite; pixels, sizes and settings
// are kept, nothing is drawn or uploaded.
using System;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		R16 = 9,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		BGRA32 = 14,
		RHalf = 15,
		RGHalf = 16,
		RGBAHalf = 17,
		RFloat = 18,
		RGFloat = 19,
		RGBAFloat = 20,
		PVRTC_RGB2 = 30,
		PVRTC_RGBA2 = 31,
		PVRTC_RGB4 = 32,
		PVRTC_RGBA4 = 33,
		ETC_RGB4 = 34,
		ATC_RGB4 = 35,
		ATC_RGBA8 = 36,
		EAC_R = 41,
		ETC2_RGB = 45,
		ETC2_RGBA1 = 46,
		ETC2_RGBA8 = 47,
		ASTC_RGB_4x4 = 48,
		ASTC_RGBA_4x4 = 54
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp,
		Mirror,
		MirrorOnce
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Shadowmap = 3,
		RGB565 = 4,
		ARGB4444 = 5,
		ARGB1555 = 6,
		Default = 7,
		DefaultHDR = 9,
		ARGBFloat = 11,
		RFloat = 14,
		RHalf = 15,
		R8 = 16
	}

	public enum RenderTextureReadWrite
	{
		Default,
		Linear,
		sRGB
	}

	public enum SpriteMeshType
	{
		FullRect,
		Tight
	}

	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
		public int anisoLevel = 1;
		public float mipMapBias;

		protected Texture()
		{
			m_Width = 2;
			m_Height = 2;
		}

		public virtual int width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public virtual int height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		public Vector2 texelSize
		{
			get { return new Vector2(m_Width == 0 ? 0f : 1f / m_Width, m_Height == 0 ? 0f : 1f / m_Height); }
		}

		/// <summary>
		/// Always IntPtr.Zero in this stub; Unity returns the graphics API's native handle.
		/// </summary>
		public IntPtr GetNativeTexturePtr()
		{
			return IntPtr.Zero;
		}
	}

	public sealed class Texture2D : Texture
	{
		Color[] m_Pixels;
		TextureFormat m_Format;
		bool m_MipChain;

		internal Texture2D() : this(2, 2)
		{
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
		{
			m_Width = width;
			m_Height = height;
			m_Format = format;
			m_MipChain = mipChain;
			m_Pixels = NewPixels(width, height);
		}

		static Color[] NewPixels(int width, int height)
		{
			var pixels = new Color[Math.Max(0, width * height)];
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = new Color(1f, 1f, 1f, 1f);
			}
			return pixels;
		}

		public TextureFormat format
		{
			get { return m_Format; }
		}

		public int mipmapCount
		{
			get { return m_MipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) : 1; }
		}

		static Texture2D sWhite;
		static Texture2D sBlack;

		public static Texture2D whiteTexture
		{
			get
			{
				if (sWhite == null)
				{
					sWhite = new Texture2D(4, 4) { name = "UnityWhite" };
				}
				return sWhite;
			}
		}

		public static Texture2D blackTexture
		{
			get
			{
				if (sBlack == null)
				{
					sBlack = new Texture2D(4, 4) { name = "UnityBlack" };
					var black = new Color[16];
					for (int i = 0; i < black.Length; i++)
					{
						black[i] = new Color(0f, 0f, 0f, 1f);
					}
					sBlack.SetPixels(black);
				}
				return sBlack;
			}
		}

		/// <summary>
		/// Out-of-range coordinates are always clamped to the edge, so GetPixel(-3, 0) on a 4x4
		/// texture reads (0, 0); Unity clamps or repeats according to wrapMode, which this stub
		/// ignores.
		/// </summary>
		int Index(int x, int y)
		{
			x = m_Width == 0 ? 0 : Mathf.Clamp(x, 0, m_Width - 1);
			y = m_Height == 0 ? 0 : Mathf.Clamp(y, 0, m_Height - 1);
			return y * m_Width + x;
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
			{
				return;
			}
			m_Pixels[y * m_Width + x] = color;
		}

		public Color GetPixel(int x, int y)
		{
			return m_Pixels.Length == 0 ? new Color(0f, 0f, 0f, 0f) : m_Pixels[Index(x, y)];
		}

		/// <summary>
		/// Takes the one pixel at floor(u * width), floor(v * height) with no filtering, so u = 0.6
		/// on a 4-wide texture reads column 2; Unity blends the four surrounding pixels.
		/// </summary>
		public Color GetPixelBilinear(float u, float v)
		{
			return GetPixel(Mathf.FloorToInt(u * m_Width), Mathf.FloorToInt(v * m_Height));
		}

		public Color[] GetPixels()
		{
			return (Color[])m_Pixels.Clone();
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					result[j * blockWidth + i] = GetPixel(x + i, y + j);
				}
			}
			return result;
		}

		public Color32[] GetPixels32()
		{
			var result = new Color32[m_Pixels.Length];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = m_Pixels[i];
			}
			return result;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length < m_Pixels.Length)
			{
				throw new ArgumentException("Array size must be at least width*height");
			}
			Array.Copy(colors, m_Pixels, m_Pixels.Length);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
				}
			}
		}

		public void SetPixels32(Color32[] colors)
		{
			for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++)
			{
				m_Pixels[i] = colors[i];
			}
		}

		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		public bool Resize(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = NewPixels(width, height);
			return true;
		}

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			m_Format = format;
			m_MipChain = hasMipMap;
			return Resize(width, height);
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
			ReadPixels(source, destX, destY, true);
		}

		/// <summary>
		/// Nothing is read from the active render target: the covered pixels are just set to opaque
		/// black.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			for (int j = 0; j < (int)source.height; j++)
			{
				for (int i = 0; i < (int)source.width; i++)
				{
					SetPixel(destX + i, destY + j, new Color(0f, 0f, 0f, 1f));
				}
			}
		}

		public bool LoadImage(byte[] data)
		{
			return LoadImage(data, false);
		}

		/// <summary>
		/// Only the width and height are read from the data and the pixels are reset to white; data
		/// that isn't recognised gives an 8x8 white texture and false, whereas Unity decodes the
		/// image.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			int w;
			int h;
			if (!ImageSize(data, out w, out h))
			{
				Resize(8, 8);
				return false;
			}
			Resize(w, h);
			return true;
		}

		/// <summary>
		/// Ignores data, and GetRawTextureData returns zeros sized four bytes per pixel, unlike
		/// Unity, which uses the texture's real bytes.
		/// </summary>
		public void LoadRawTextureData(byte[] data)
		{
		}

		public byte[] GetRawTextureData()
		{
			return new byte[m_Pixels.Length * 4];
		}

		/// <summary>
		/// Returns only a 24-byte header with width and height, no pixel data; the JPG encoders
		/// return these same bytes, whereas Unity produces whole PNG or JPEG files.
		/// </summary>
		public byte[] EncodeToPNG()
		{
			return PngHeader(m_Width, m_Height);
		}

		public byte[] EncodeToJPG()
		{
			return PngHeader(m_Width, m_Height);
		}

		public byte[] EncodeToJPG(int quality)
		{
			return PngHeader(m_Width, m_Height);
		}

		public void Compress(bool highQuality)
		{
		}

		static byte[] PngHeader(int width, int height)
		{
			var bytes = new byte[24];
			var signature = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 };
			Array.Copy(signature, bytes, signature.Length);
			WriteBigEndian(bytes, 16, width);
			WriteBigEndian(bytes, 20, height);
			return bytes;
		}

		static void WriteBigEndian(byte[] bytes, int at, int value)
		{
			bytes[at] = (byte)(value >> 24);
			bytes[at + 1] = (byte)(value >> 16);
			bytes[at + 2] = (byte)(value >> 8);
			bytes[at + 3] = (byte)value;
		}

		static int ReadBigEndian(byte[] bytes, int at)
		{
			return (bytes[at] << 24) | (bytes[at + 1] << 16) | (bytes[at + 2] << 8) | bytes[at + 3];
		}

		internal static bool ImageSize(byte[] data, out int width, out int height)
		{
			width = height = 0;
			if (data == null || data.Length < 24)
			{
				return false;
			}
			if (data[0] == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71)
			{
				width = ReadBigEndian(data, 16);
				height = ReadBigEndian(data, 20);
				return width > 0 && height > 0;
			}
			if (data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < data.Length)
				{
					if (data[i] != 0xFF)
					{
						i++;
						continue;
					}
					int marker = data[i + 1];
					if (marker >= 0xC0 && marker <= 0xC3)
					{
						height = (data[i + 5] << 8) | data[i + 6];
						width = (data[i + 7] << 8) | data[i + 8];
						return width > 0 && height > 0;
					}
					i += 2 + ((data[i + 2] << 8) | data[i + 3]);
				}
			}
			return false;
		}
	}

	public sealed class Cubemap : Texture
	{
		internal Cubemap() : this(1, TextureFormat.RGBA32, false)
		{
		}

		/// <summary>
		/// format and mipmap are ignored in this stub.
		/// </summary>
		public Cubemap(int width, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = width;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public int depth;
		public RenderTextureFormat format;
		public int antiAliasing = 1;
		public bool useMipMap;
		public bool autoGenerateMips = true;
		bool m_Created;

		internal RenderTexture() : this(256, 256, 0)
		{
		}

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format)
		{
		}

		public bool isPowerOfTwo
		{
			get { return Mathf.IsPowerOfTwo(m_Width) && Mathf.IsPowerOfTwo(m_Height); }
			set { }
		}

		public bool Create()
		{
			m_Created = true;
			return true;
		}

		public void Release()
		{
			m_Created = false;
		}

		public bool IsCreated()
		{
			return m_Created;
		}

		public void DiscardContents()
		{
		}

		/// <summary>
		/// Each call allocates a new texture and ReleaseTemporary does nothing, unlike Unity, which
		/// reuses textures from a pool.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height)
		{
			return new RenderTexture(width, height, 0);
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			return new RenderTexture(width, height, depthBuffer);
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
		}
	}

	public sealed class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		float m_PixelsPerUnit = 100f;
		Vector4 m_Border;

		internal Sprite()
		{
			m_Texture = new Texture2D(2, 2);
			m_Rect = new Rect(0f, 0f, 2f, 2f);
			m_Pivot = new Vector2(1f, 1f);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
		{
			if (texture == null)
			{
				return null;
			}
			var sprite = new Sprite();
			sprite.m_Texture = texture;
			sprite.m_Rect = rect;
			sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite.m_PixelsPerUnit = pixelsPerUnit;
			sprite.m_Border = border;
			sprite.name = texture.name;
			return sprite;
		}

		public Texture2D texture
		{
			get { return m_Texture; }
		}

		public Texture2D associatedAlphaSplitTexture
		{
			get { return null; }
		}

		public Rect rect
		{
			get { return m_Rect; }
		}

		public Rect textureRect
		{
			get { return m_Rect; }
		}

		public Vector2 textureRectOffset
		{
			get { return Vector2.zero; }
		}

		public Vector2 pivot
		{
			get { return m_Pivot; }
		}

		public float pixelsPerUnit
		{
			get { return m_PixelsPerUnit; }
		}

		public Vector4 border
		{
			get { return m_Border; }
		}

		public bool packed
		{
			get { return false; }
		}

		public Bounds bounds
		{
			get
			{
				var size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
				var center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}
	}
}
