// Stand-in for the Unity engine (UnityEngine): asset types (Texture, Texture2D, Sprite, Font, Material, Shader,
// AudioClip, TextAsset). Texture2D keeps real pixels; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		internal int m_Width, m_Height;
		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
	}

	public sealed class Texture2D : Texture
	{
		internal Color32[] m_Pixels;
		public TextureFormat format { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = Math.Max(0, width); m_Height = Math.Max(0, height); this.format = format;
			m_Pixels = new Color32[m_Width * m_Height];
		}
		public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }
		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, m_Pixels, colors.Length);
		}
		internal Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0) return new Color(0, 0, 0, 0);
			// Out-of-range coordinates are always clamped here; Unity's GetPixel clamps or repeats
			// them by the texture's wrap mode.
			x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1);
			return m_Pixels[y * m_Width + x];
		}
		internal void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = c; }
		/// <summary>
		/// Apply uploads nothing in this stub; Unity sends the pixels to the GPU.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public bool Resize(int width, int height) { m_Width = width; m_Height = height; m_Pixels = new Color32[width * height]; return true; }
		/// Reads the screen: nothing is drawn, so the pixels read are blank.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, new Color(0, 0, 0, 0));
		}
		public byte[] EncodeToPNG() { return Png.Encode(m_Width, m_Height, m_Pixels); }
		/// Loads a PNG the stand-in wrote; other data leaves a blank 8x8 texture and returns false.
		internal bool LoadImage(byte[] data)
		{
			int w, h;
			Color32[] px = Png.Decode(data, out w, out h);
			if (px == null) { Resize(8, 8); return false; }
			m_Width = w; m_Height = h; m_Pixels = px;
			return true;
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		/// <summary>
		/// pixelsPerUnit is ignored here; Unity's Sprite keeps it as its pixelsPerUnit.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
		}
	}

	public sealed class Shader : Object
	{
		public static int globalMaximumLOD { get; set; } = int.MaxValue;
		/// <summary>
		/// Any name gives a new Shader here; Unity's Shader.Find returns null when no shader of
		/// that name exists.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static void WarmupAllShaders() { }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; lock (source.m_Props) foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value; name = source.name; }
		public Shader shader { get; set; }
		public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { SetTexture("_MainTex", value); } }
		public Color color { get { return Get("_Color", Color.white); } set { Set("_Color", value); } }
		T Get<T>(string n, T def) { object v; lock (m_Props) return m_Props.TryGetValue(n, out v) && v is T ? (T)v : def; }
		void Set(string n, object v) { lock (m_Props) m_Props[n] = v; }
		public void SetTexture(string n, Texture t) { Set(n, t); }
	}

	public enum FontStyle { Normal, Bold }

	public sealed class Font : Object
	{
		public Material material { get; set; }
	}

	public sealed class AudioClip : Object { }

	public class TextAsset : Object
	{
		internal byte[] m_Bytes;
		public TextAsset() { m_Bytes = new byte[0]; }
		internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes; }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return m_Bytes; } }
		public override string ToString() { return text; }
	}
}
