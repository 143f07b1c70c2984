// Stand-in for Unity's Texture, Texture2D and RenderTexture: pixels kept in memory, real PNG encoding and decoding.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public int anisoLevel { get; set; }
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;
		int w;
		int h;

		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.format = format;
			Allocate(width, height);
		}

		void Allocate(int width, int height)
		{
			w = width;
			h = height;
			pixels = new Color32[Math.Max(0, width * height)];
		}

		public override int width { get { return w; } }
		public override int height { get { return h; } }

		/// <summary>
		/// Coordinates outside the texture are always clamped to the nearest edge here, where Unity
		/// follows the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y)
		{
			x = Math.Clamp(x, 0, w - 1);
			y = Math.Clamp(y, 0, h - 1);
			return pixels[y * w + x];
		}

		public void SetPixel(int x, int y, Color c)
		{
			if (x >= 0 && x < w && y >= 0 && y < h)
				pixels[y * w + x] = c;
		}

		/// <summary>
		/// Both overloads do nothing because pixels are read straight from memory; Unity's Apply
		/// uploads the changes to the graphics card.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		/// <summary>
		/// The format and pixels stay as they are, unlike Unity, which converts the texture to a
		/// compressed format.
		/// </summary>
		public void Compress(bool highQuality) { }

		/// <summary>
		/// All pixels become transparent black and the format is kept; Unity leaves the contents
		/// undefined after a resize.
		/// </summary>
		public bool Resize(int width, int height)
		{
			Allocate(width, height);
			return true;
		}

		// Nothing is rendered, so the read leaves the pixels as they are.
		public void ReadPixels(Rect source, int destX, int destY) { }

		// Row 0 of the PNG is the top row, which is the texture's last row.
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int row = 0; row < h; row++)
			{
				raw.WriteByte(0);
				int y = h - 1 - row;
				for (int x = 0; x < w; x++)
				{
					Color32 c = pixels[y * w + x];
					raw.WriteByte(c.r);
					raw.WriteByte(c.g);
					raw.WriteByte(c.b);
					raw.WriteByte(c.a);
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
				raw.WriteTo(zs);

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] ihdr = new byte[13];
			WriteBE(ihdr, 0, w);
			WriteBE(ihdr, 4, h);
			ihdr[8] = 8;
			ihdr[9] = 6;
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", z.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// No JPEG encoder here: the bytes are the PNG encoding.
		public byte[] EncodeToJPG() { return EncodeToPNG(); }
		public byte[] EncodeToJPG(int quality) { return EncodeToPNG(); }

		// Reads a non-interlaced 8-bit PNG (grey, RGB, grey+alpha or RGBA); other data leaves the texture as it is and answers false.
		public bool LoadImage(byte[] data)
		{
			// JPEG data, which Unity's LoadImage also reads, is refused here with false.
			if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71)
				return false;
			int pw = 0, ph = 0, depth = 0, type = 0, interlace = 0;
			MemoryStream idat = new MemoryStream();
			int p = 8;
			while (p + 8 <= data.Length)
			{
				int len = ReadBE(data, p);
				string kind = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
				if (p + 12 + len > data.Length)
					return false;
				if (kind == "IHDR")
				{
					pw = ReadBE(data, p + 8);
					ph = ReadBE(data, p + 12);
					depth = data[p + 16];
					type = data[p + 17];
					interlace = data[p + 20];
				}
				else if (kind == "IDAT")
					idat.Write(data, p + 8, len);
				else if (kind == "IEND")
					break;
				p += 12 + len;
			}
			int channels = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
			if (pw <= 0 || ph <= 0 || depth != 8 || channels == 0 || interlace != 0)
				return false;

			byte[] raw;
			try
			{
				idat.Position = 0;
				MemoryStream o = new MemoryStream();
				using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress))
					zs.CopyTo(o);
				raw = o.ToArray();
			}
			catch (InvalidDataException)
			{
				return false;
			}
			int stride = pw * channels;
			if (raw.Length < ph * (stride + 1))
				return false;

			byte[] prev = new byte[stride];
			byte[] cur = new byte[stride];
			Allocate(pw, ph);
			for (int row = 0; row < ph; row++)
			{
				int f = raw[row * (stride + 1)];
				Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= channels ? cur[i - channels] : 0;
					int b = prev[i];
					int c = i >= channels ? prev[i - channels] : 0;
					int add = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? Paeth(a, b, c) : 0;
					cur[i] = (byte)(cur[i] + add);
				}
				int y = ph - 1 - row;
				for (int x = 0; x < pw; x++)
				{
					int i = x * channels;
					Color32 col;
					if (channels == 1)
						col = new Color32(cur[i], cur[i], cur[i], 255);
					else if (channels == 2)
						col = new Color32(cur[i], cur[i], cur[i], cur[i + 1]);
					else if (channels == 3)
						col = new Color32(cur[i], cur[i + 1], cur[i + 2], 255);
					else
						col = new Color32(cur[i], cur[i + 1], cur[i + 2], cur[i + 3]);
					pixels[y * pw + x] = col;
				}
				byte[] t = prev;
				prev = cur;
				cur = t;
			}
			return true;
		}

		/// <summary>
		/// markNonReadable is ignored, so the pixels stay readable, unlike Unity, which drops its
		/// readable copy when it is true.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable) { return LoadImage(data); }

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}

		static void WriteBE(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static int ReadBE(byte[] b, int at)
		{
			return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
		}

		static uint[] crcTable;

		static void WriteChunk(Stream s, string kind, byte[] body)
		{
			byte[] head = new byte[8];
			WriteBE(head, 0, body.Length);
			System.Text.Encoding.ASCII.GetBytes(kind, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(body, 0, body.Length);
			if (crcTable == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				crcTable = t;
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8; i++)
				crc = crcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
			foreach (byte x in body)
				crc = crcTable[(crc ^ x) & 0xFF] ^ (crc >> 8);
			byte[] tail = new byte[4];
			WriteBE(tail, 0, (int)(crc ^ 0xFFFFFFFFu));
			s.Write(tail, 0, 4);
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public int depth { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		public void Release() { }
	}
}
