/*
 * Texture file helpers: writing output textures as PNG or TGA, reading TGA files (true-colour,
 * plain or RLE) and 16-bit raw heightmaps, and a grey preview of a raw heightmap. A 16-bit value is
 * kept in a texture as its high byte in red and its low byte in green.
 */
using System;
using System.IO;
using UnityEngine;

namespace Flowmap
{
	public enum ImageFileFormat
	{
		PNG,
		TGA
	}

	public static class TextureUtilities
	{
		/// <summary>
		/// Formats offered for output files; a generator's outputFileFormat indexes this array.
		/// </summary>
		public static readonly ImageFileFormat[] SupportedFormats = { ImageFileFormat.PNG, ImageFileFormat.TGA };

		public static string[] GetSupportedFormatsWithExtension()
		{
			string[] names = new string[SupportedFormats.Length];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = SupportedFormats[i] + " (" + GetExtension(SupportedFormats[i]) + ")";
			}
			return names;
		}

		public static string GetExtension(ImageFileFormat format)
		{
			return format == ImageFileFormat.TGA ? ".tga" : ".png";
		}

		/// <summary>
		/// Writes the texture to path plus the format's extension.
		/// </summary>
		public static void WriteTextureToFile(Texture2D texture, string path, ImageFileFormat format)
		{
			byte[] bytes = format == ImageFileFormat.TGA ? EncodeToTGA(texture) : texture.EncodeToPNG();
			File.WriteAllBytes(path + GetExtension(format), bytes);
		}

		public static void WriteRenderTextureToFile(RenderTexture renderTexture, string path, ImageFileFormat format)
		{
			RenderTexture previous = RenderTexture.active;
			RenderTexture.active = renderTexture;
			Texture2D texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
			texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
			texture.Apply();
			RenderTexture.active = previous;
			WriteTextureToFile(texture, path, format);
			UnityEngine.Object.Destroy(texture);
		}

		/// <summary>
		/// Uncompressed 32-bit TGA, rows bottom first as in the texture.
		/// </summary>
		public static byte[] EncodeToTGA(Texture2D texture)
		{
			int width = texture.width;
			int height = texture.height;
			Color[] pixels = texture.GetPixels();
			byte[] bytes = new byte[18 + width * height * 4];
			bytes[2] = 2;
			bytes[12] = (byte)(width & 0xff);
			bytes[13] = (byte)(width >> 8);
			bytes[14] = (byte)(height & 0xff);
			bytes[15] = (byte)(height >> 8);
			bytes[16] = 32;
			bytes[17] = 8;
			for (int i = 0; i < pixels.Length; i++)
			{
				int o = 18 + i * 4;
				bytes[o] = ToByte(pixels[i].b);
				bytes[o + 1] = ToByte(pixels[i].g);
				bytes[o + 2] = ToByte(pixels[i].r);
				bytes[o + 3] = ToByte(pixels[i].a);
			}
			return bytes;
		}

		/// <summary>
		/// Reads a true-colour (24 or 32-bit) TGA, plain or RLE; null for other kinds.
		/// </summary>
		public static Texture2D ImportTGA(string path)
		{
			byte[] data = File.ReadAllBytes(path);
			int imageType = data[2];
			int width = data[12] | (data[13] << 8);
			int height = data[14] | (data[15] << 8);
			int bytesPerPixel = data[16] / 8;
			int descriptor = data[17];
			if ((imageType != 2 && imageType != 10) || (bytesPerPixel != 3 && bytesPerPixel != 4) || width == 0 || height == 0)
			{
				return null;
			}

			//skip the id and any colour map
			int pos = 18 + data[0];
			if (data[1] != 0)
			{
				pos += (data[5] | (data[6] << 8)) * ((data[7] + 7) / 8);
			}

			Color[] read = new Color[width * height];
			int count = 0;
			while (count < read.Length)
			{
				int run = 1;
				bool repeat = false;
				if (imageType == 10)
				{
					int header = data[pos++];
					run = (header & 0x7f) + 1;
					repeat = (header & 0x80) != 0;
				}
				for (int i = 0; i < run && count < read.Length; i++)
				{
					read[count++] = ReadTGAPixel(data, pos, bytesPerPixel);
					if (!repeat)
					{
						pos += bytesPerPixel;
					}
				}
				if (repeat)
				{
					pos += bytesPerPixel;
				}
			}

			//bit 5 set: top row first; bit 4 set: right column first
			bool topFirst = (descriptor & 0x20) != 0;
			bool rightFirst = (descriptor & 0x10) != 0;
			Color[] pixels = new Color[read.Length];
			for (int y = 0; y < height; y++)
			{
				int row = topFirst ? height - 1 - y : y;
				for (int x = 0; x < width; x++)
				{
					int column = rightFirst ? width - 1 - x : x;
					pixels[row * width + column] = read[y * width + x];
				}
			}

			Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			texture.SetPixels(pixels);
			texture.Apply();
			return texture;
		}

		/// <summary>
		/// Reads a 16-bit raw heightmap (little-endian for PC, big-endian for Mac, top row first) into
		/// a texture holding the high byte in red and the low byte in green. Throws when the file's
		/// size isn't width * height * 2.
		/// </summary>
		public static Texture2D ReadRawImageToTexture(string path, int width, int height, bool pcByteOrder)
		{
			byte[] data = File.ReadAllBytes(path);
			if (width <= 0 || height <= 0 || data.Length != width * height * 2)
			{
				throw new ArgumentException("Raw file " + path + " holds " + data.Length + " bytes, not " + width + " x " + height + " 16-bit values.");
			}

			Color[] pixels = new Color[width * height];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int i = (y * width + x) * 2;
					byte high = pcByteOrder ? data[i + 1] : data[i];
					byte low = pcByteOrder ? data[i] : data[i + 1];
					pixels[(height - 1 - y) * width + x] = new Color(high / 255f, low / 255f, 0, 1);
				}
			}

			Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, false, true);
			texture.SetPixels(pixels);
			texture.Apply();
			return texture;
		}

		/// <summary>
		/// Grey texture showing the 16-bit values of a raw texture.
		/// </summary>
		public static Texture2D GetRawPreviewTexture(Texture2D rawTexture)
		{
			if (rawTexture == null)
			{
				return null;
			}
			Color[] pixels = rawTexture.GetPixels();
			for (int i = 0; i < pixels.Length; i++)
			{
				float value = GetRawValue(pixels[i]);
				pixels[i] = new Color(value, value, value, 1);
			}
			Texture2D preview = new Texture2D(rawTexture.width, rawTexture.height, TextureFormat.ARGB32, false);
			preview.name = rawTexture.name + " Preview";
			preview.SetPixels(pixels);
			preview.Apply();
			return preview;
		}

		/// <summary>
		/// The 0..1 value of a 16-bit raw pixel (high byte in red, low byte in green).
		/// </summary>
		public static float GetRawValue(Color c)
		{
			return (c.r * 255f * 256f + c.g * 255f) / 65535f;
		}

		private static Color ReadTGAPixel(byte[] data, int pos, int bytesPerPixel)
		{
			float a = bytesPerPixel == 4 ? data[pos + 3] / 255f : 1f;
			return new Color(data[pos + 2] / 255f, data[pos + 1] / 255f, data[pos] / 255f, a);
		}

		private static byte ToByte(float value)
		{
			return (byte)Mathf.RoundToInt(Mathf.Clamp01(value) * 255f);
		}
	}
}
