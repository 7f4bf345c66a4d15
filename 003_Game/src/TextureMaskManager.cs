// Pixel masks of textures for pixel-exact clicks: a pixel is set where the texture's image is
// opaque (alpha above a half). Masks are read from the image files and cached by texture name.
using System.Collections.Generic;
using System.Drawing;
using Engine.FileSystem;
using Engine.MathEx;

namespace Game
{
	public static class TextureMaskManager
	{
		public class Mask
		{
			bool[,] values;

			public Mask(bool[,] values)
			{
				this.values = values;
			}

			/// <summary>
			/// True when the pixel under a texture-local position (0..1, Y down) is set.
			/// </summary>
			public bool GetValue(Vec2 local)
			{
				int width = values.GetLength(0);
				int height = values.GetLength(1);
				int x = (int)(local.X * width);
				int y = (int)(local.Y * height);
				if (x < 0 || y < 0 || x >= width || y >= height)
					return false;
				return values[x, y];
			}
		}

		const int alphaThreshold = 128;

		static Dictionary<string, Mask> masks = new Dictionary<string, Mask>();

		/// <summary>
		/// The mask of a texture, or null when its image is missing or can't be read.
		/// </summary>
		public static Mask GetMask(string textureName)
		{
			if (textureName == null)
				return null;

			Mask mask;
			if (!masks.TryGetValue(textureName, out mask))
			{
				mask = LoadMask(textureName);
				masks[textureName] = mask;
			}
			return mask;
		}

		static Mask LoadMask(string textureName)
		{
			string realPath = VirtualFileSystem.GetRealPathByVirtual(textureName);
			if (realPath == null)
				return null;

			try
			{
				using (Bitmap bitmap = new Bitmap(realPath))
				{
					bool[,] values = new bool[bitmap.Width, bitmap.Height];
					for (int y = 0; y < bitmap.Height; y++)
					{
						for (int x = 0; x < bitmap.Width; x++)
						{
							values[x, y] = bitmap.GetPixel(x, y).A >= alphaThreshold;
						}
					}
					return new Mask(values);
				}
			}
			catch (System.Exception e)
			{
				Engine.Log.Warning("TextureMaskManager: can't read \"" + textureName + "\": " + e.Message);
				return null;
			}
		}
	}
}
