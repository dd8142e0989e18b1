// Stand-in for UnityEngine rendering: Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, TrailRenderer,
// LineRenderer), Projector, TextMesh, Mesh, Material, Shader, Texture, Texture2D, RenderTexture, TextureFormat,
// TextureWrapMode and SystemInfo.npotSupport. Nothing is drawn: the objects keep the values the scripts read back.
// Renderer.material/.materials give a per-renderer copy named "<name> (Instance)" on first access, as Unity does.
// Materials keep their named properties. Textures carry a size and a name; their art is blank (no pixels
// are stored until something writes them). ReadPixels reads blank, opaque black pixels, and EncodeToPNG
// returns a real PNG of the texture's pixels.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum NPOTSupport { None, Restricted, Full }

	public static class SystemInfo
	{
		// The stand-in device supports any texture size.
		public static NPOTSupport npotSupport { get { return NPOTSupport.Full; } }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		// Every shader name is found; the same name gives the same Shader.
		public static Shader Find(string name)
		{
			Shader s;
			if (!shaders.TryGetValue(name, out s))
			{
				s = new Shader { name = name };
				shaders[name] = s;
			}
			return s;
		}
	}

	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		public Shader shader { get; set; }

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			CopyProperties(source);
		}

		void CopyProperties(Material source)
		{
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
			scales = new Dictionary<string, Vector2>(source.scales);
		}

		protected internal override Object EngineClone()
		{
			var copy = (Material)base.EngineClone();
			copy.CopyProperties(this);
			return copy;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { Texture t; return textures.TryGetValue("_MainTex", out t) ? t : null; }
			set { textures["_MainTex"] = value; }
		}

		public Vector2 mainTextureOffset
		{
			get { Vector2 v; return offsets.TryGetValue("_MainTex", out v) ? v : Vector2.zero; }
			set { offsets["_MainTex"] = value; }
		}

		public Vector2 mainTextureScale
		{
			get { Vector2 v; return scales.TryGetValue("_MainTex", out v) ? v : new Vector2(1f, 1f); }
			set { scales["_MainTex"] = value; }
		}

		// Colors start white, as the usual shaders' _Color does.
		public Color GetColor(string name)
		{
			Color c;
			return colors.TryGetValue(name, out c) ? c : Color.white;
		}

		public void SetColor(string name, Color value) { colors[name] = value; }

		public float GetFloat(string name)
		{
			float f;
			return floats.TryGetValue(name, out f) ? f : 0f;
		}

		public void SetFloat(string name, float value) { floats[name] = value; }

		// Every shader here is taken to have _Color and _MainTex; other properties exist once set.
		public bool HasProperty(string name)
		{
			return name == "_Color" || name == "_MainTex" || colors.ContainsKey(name) || floats.ContainsKey(name)
				|| textures.ContainsKey(name);
		}
	}

	public class Renderer : Component
	{
		bool isEnabled = true;
		Material[] sharedMats = new Material[0];
		// Materials this renderer copied for itself (runtime only: a clone makes its own copies).
		[NonSerialized] HashSet<Material> ownCopies;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		public Material sharedMaterial
		{
			get { return sharedMats.Length > 0 ? sharedMats[0] : null; }
			set
			{
				if (sharedMats.Length == 0) sharedMats = new Material[1];
				sharedMats[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])sharedMats.Clone(); }
			set { sharedMats = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		public Material material
		{
			get { return sharedMats.Length > 0 ? OwnCopy(0) : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < sharedMats.Length; i++) OwnCopy(i);
				return (Material[])sharedMats.Clone();
			}
			set { sharedMaterials = value; }
		}

		Material OwnCopy(int index)
		{
			Material m = sharedMats[index];
			if (m == null) return null;
			if (ownCopies == null) ownCopies = new HashSet<Material>();
			if (ownCopies.Contains(m)) return m;
			var copy = new Material(m) { name = m.name + " (Instance)" };
			ownCopies.Add(copy);
			sharedMats[index] = copy;
			return copy;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}

	public class TrailRenderer : Renderer { }

	public class LineRenderer : Renderer { }

	public sealed class Mesh : Object { }

	public sealed class TextMesh : Component
	{
		public string text { get; set; }
	}

	public sealed class Projector : Behaviour
	{
		public float farClipPlane { get; set; } = 100f;
	}

	public class Texture : Object
	{
		protected int texWidth;
		protected int texHeight;

		public virtual int width { get { return texWidth; } }
		public virtual int height { get { return texHeight; } }
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			texWidth = width;
			texHeight = height;
		}
	}

	public sealed class Texture2D : Texture
	{
		readonly TextureFormat format;
		// RGBA bytes, row 0 at the bottom as in Unity; null while the texture is blank.
		byte[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			texWidth = width;
			texHeight = height;
			format = textureFormat;
		}

		protected internal override Object EngineClone()
		{
			var copy = (Texture2D)base.EngineClone();
			if (pixels != null) copy.pixels = (byte[])pixels.Clone();
			return copy;
		}

		byte[] Pixels()
		{
			if (pixels == null) pixels = new byte[texWidth * texHeight * 4];
			return pixels;
		}

		// Reads from RenderTexture.active, or the screen: both are blank here, so opaque black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			byte[] p = Pixels();
			int w = (int)source.width, h = (int)source.height;
			for (int y = 0; y < h; y++)
			{
				int ty = destY + y;
				if (ty < 0 || ty >= texHeight) continue;
				for (int x = 0; x < w; x++)
				{
					int tx = destX + x;
					if (tx < 0 || tx >= texWidth) continue;
					int i = (ty * texWidth + tx) * 4;
					p[i] = 0; p[i + 1] = 0; p[i + 2] = 0; p[i + 3] = 255;
				}
			}
		}

		// Uploads to the GPU in Unity; nothing to do here.
		public void Apply() { }

		// Packs the textures into this one (rows left to right, bottom up) and returns each one's UV rect,
		// in the order given. The atlas takes the power-of-two size that holds them, at most
		// maximumAtlasSize on a side; a larger layout is scaled down to fit.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
		{
			var place = new int[textures.Length, 2];
			int x = 0, y = 0, rowHeight = 0, usedW = 0;
			for (int i = 0; i < textures.Length; i++)
			{
				int w = textures[i].width, h = textures[i].height;
				if (x > 0 && x + w > maximumAtlasSize)
				{
					x = 0;
					y += rowHeight + padding;
					rowHeight = 0;
				}
				place[i, 0] = x;
				place[i, 1] = y;
				x += w + padding;
				usedW = Math.Max(usedW, x - padding);
				rowHeight = Math.Max(rowHeight, h);
			}
			int layoutW = Mathf.NextPowerOfTwo(Math.Max(1, usedW));
			int layoutH = Mathf.NextPowerOfTwo(Math.Max(1, y + rowHeight));
			texWidth = Math.Min(layoutW, maximumAtlasSize);
			texHeight = Math.Min(layoutH, maximumAtlasSize);
			pixels = null;

			var rects = new Rect[textures.Length];
			for (int i = 0; i < textures.Length; i++)
			{
				rects[i] = new Rect((float)place[i, 0] / layoutW, (float)place[i, 1] / layoutH,
					(float)textures[i].width / layoutW, (float)textures[i].height / layoutH);
				if (textures[i].pixels != null) CopyInto(textures[i], rects[i]);
			}
			return rects;
		}

		// Nearest-pixel copy of src into the given UV rect of this texture.
		void CopyInto(Texture2D src, Rect uv)
		{
			byte[] p = Pixels();
			int x0 = (int)(uv.x * texWidth), y0 = (int)(uv.y * texHeight);
			int w = (int)(uv.width * texWidth), h = (int)(uv.height * texHeight);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int sx = x * src.texWidth / Math.Max(1, w), sy = y * src.texHeight / Math.Max(1, h);
					Buffer.BlockCopy(src.pixels, (sy * src.texWidth + sx) * 4, p, ((y0 + y) * texWidth + x0 + x) * 4, 4);
				}
		}

		// A real PNG (8-bit RGB for RGB24, RGBA otherwise) of the pixels, top row first.
		public byte[] EncodeToPNG()
		{
			bool alpha = format != TextureFormat.RGB24;
			int channels = alpha ? 4 : 3;
			byte[] p = Pixels();
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				var line = new byte[1 + texWidth * channels];
				for (int row = texHeight - 1; row >= 0; row--)
				{
					line[0] = 0;
					for (int x = 0; x < texWidth; x++)
						Buffer.BlockCopy(p, (row * texWidth + x) * 4, line, 1 + x * channels, channels);
					z.Write(line, 0, line.Length);
				}
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var header = new byte[13];
			WriteInt(header, 0, texWidth);
			WriteInt(header, 4, texHeight);
			header[8] = 8;
			header[9] = (byte)(alpha ? 6 : 2);
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", raw.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			WriteInt(head, 0, data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = Crc32(head, 4, 4, 0xFFFFFFFFu);
			crc = Crc32(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
			var tail = new byte[4];
			WriteInt(tail, 0, (int)crc);
			s.Write(tail, 0, 4);
		}

		static uint[] crcTable;

		static uint Crc32(byte[] data, int start, int count, uint crc)
		{
			if (crcTable == null)
			{
				var t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				crcTable = t;
			}
			for (int i = start; i < start + count; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}
}
