// Stand-in for the Unity engine (UnityEngine): the PNG encoding behind Texture2D.EncodeToPNG / LoadImage
// (8-bit RGB/RGBA, not interlaced). Unity's row 0 is the bottom row; a PNG's is the top one.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	internal static class Png
	{
		static readonly byte[] s_Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] s_Crc;

		internal static byte[] Encode(int w, int h, Color32[] px)
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				for (int y = h - 1; y >= 0; y--)
				{
					byte[] row = new byte[1 + w * 4];
					for (int x = 0; x < w; x++)
					{
						Color32 c = px[y * w + x];
						row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a;
					}
					z.Write(row, 0, row.Length);
				}
			MemoryStream o = new MemoryStream();
			o.Write(s_Signature, 0, 8);
			byte[] ihdr = new byte[13];
			Put(ihdr, 0, (uint)w); Put(ihdr, 4, (uint)h);
			ihdr[8] = 8; ihdr[9] = 6;
			Chunk(o, "IHDR", ihdr);
			Chunk(o, "IDAT", raw.ToArray());
			Chunk(o, "IEND", new byte[0]);
			return o.ToArray();
		}

		/// Reads width and height only; false if the data is no PNG.
		internal static bool Size(byte[] data, out int w, out int h)
		{
			w = h = 0;
			if (data == null || data.Length < 24) return false;
			for (int i = 0; i < 8; i++) if (data[i] != s_Signature[i]) return false;
			w = (int)Get(data, 16); h = (int)Get(data, 20);
			return true;
		}

		internal static Color32[] Decode(byte[] data, out int w, out int h)
		{
			if (!Size(data, out w, out h)) return null;
			try
			{
				int colorType = data[25], depth = data[24], interlace = data[28];
				// Palette, greyscale, 16-bit and interlaced PNGs, and JPEG data, give null here,
				// though Unity's Texture2D.LoadImage reads these formats.
				if (depth != 8 || interlace != 0 || (colorType != 6 && colorType != 2)) return null;
				int bpp = colorType == 6 ? 4 : 3;
				MemoryStream idat = new MemoryStream();
				for (int p = 8; p + 8 <= data.Length;)
				{
					int len = (int)Get(data, p);
					string type = Encoding.ASCII.GetString(data, p + 4, 4);
					// Chunk CRCs are never checked while reading, so damaged chunk data is only
					// caught if decompression throws.
					if (type == "IDAT") idat.Write(data, p + 8, len);
					if (type == "IEND") break;
					p += 12 + len;
				}
				idat.Position = 0;
				MemoryStream raw = new MemoryStream();
				using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
				byte[] b = raw.ToArray();
				int stride = w * bpp;
				byte[] prev = new byte[stride], cur = new byte[stride];
				Color32[] px = new Color32[w * h];
				for (int y = 0; y < h; y++)
				{
					int f = b[y * (stride + 1)];
					Array.Copy(b, y * (stride + 1) + 1, cur, 0, stride);
					for (int i = 0; i < stride; i++)
					{
						int a = i >= bpp ? cur[i - bpp] : 0, up = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
						int pred = f == 1 ? a : f == 2 ? up : f == 3 ? (a + up) / 2 : f == 4 ? Paeth(a, up, c) : 0;
						cur[i] = (byte)(cur[i] + pred);
					}
					int row = h - 1 - y;
					for (int x = 0; x < w; x++)
						px[row * w + x] = new Color32(cur[x * bpp], cur[x * bpp + 1], cur[x * bpp + 2], bpp == 4 ? cur[x * bpp + 3] : (byte)255);
					byte[] t = prev; prev = cur; cur = t;
				}
				return px;
			}
			catch (Exception) { return null; }
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}
		static void Put(byte[] b, int i, uint v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }
		static uint Get(byte[] b, int i) { return (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]); }

		static void Chunk(Stream o, string type, byte[] data)
		{
			byte[] head = new byte[8];
			Put(head, 0, (uint)data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			o.Write(head, 0, 8);
			o.Write(data, 0, data.Length);
			uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
			byte[] c = new byte[4];
			Put(c, 0, crc);
			o.Write(c, 0, 4);
		}
		static uint Crc(uint crc, byte[] b, int off, int len)
		{
			if (s_Crc == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
				s_Crc = t;
			}
			for (int i = off; i < off + len; i++) crc = s_Crc[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}
}
