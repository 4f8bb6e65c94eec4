// Stand-in for Xamarin.Android's Android.Graphics.Point and Android.Graphics.Drawables.Drawable as this project
// calls them; a Drawable is made from PNG data and knows its size.
using System.Buffers.Binary;
using System.IO;

namespace Android.Graphics
{
	public class Point
	{
		public int X;
		public int Y;

		public Point()
		{
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

		private readonly int _width;
		private readonly int _height;

		private Drawable(int width, int height)
		{
			_width = width;
			_height = height;
		}

		public int IntrinsicWidth
		{
			get { return _width; }
		}

		public int IntrinsicHeight
		{
			get { return _height; }
		}

		// Reads a PNG's size from its header (the signature, then the IHDR chunk); null, as on Android,
		// when the data cannot be decoded.
		public static Drawable CreateFromStream(Stream stream, string srcName)
		{
			byte[] header = new byte[24];
			if (stream.ReadAtLeast(header, header.Length, false) < header.Length)
			{
				return null;
			}

			for (int i = 0; i < PngSignature.Length; i++)
			{
				if (header[i] != PngSignature[i])
				{
					return null;
				}
			}

			if (header[12] != 'I' || header[13] != 'H' || header[14] != 'D' || header[15] != 'R')
			{
				return null;
			}

			int width = BinaryPrimitives.ReadInt32BigEndian(new System.ReadOnlySpan<byte>(header, 16, 4));
			int height = BinaryPrimitives.ReadInt32BigEndian(new System.ReadOnlySpan<byte>(header, 20, 4));
			return new Drawable(width, height);
		}
	}
}
