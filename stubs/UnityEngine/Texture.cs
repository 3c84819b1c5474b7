// Stand-in for the Unity engine: Texture, Texture2D (real PNG/JPEG decoding and PNG encoding) and Sprite.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		// RGBA, 4 bytes a pixel, rows in the order the image file holds them.
		byte[] mPixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// The format and mip flag are ignored: pixels are always held as 4-byte RGBA.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			mPixels = new byte[width * height * 4];
		}

		public bool LoadImage(byte[] data)
		{
			ImageResult img;
			try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			width = img.Width;
			height = img.Height;
			mPixels = img.Data;
			return true;
		}

		public byte[] EncodeToPNG()
		{
			using (var ms = new MemoryStream())
			{
				new ImageWriter().WritePng(mPixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }  // in pixels, as in Unity
		public float pixelsPerUnit { get; private set; }
		public Bounds bounds { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0);
			return new Sprite
			{
				texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				bounds = new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0), size)
			};
		}
	}
}
