using Microsoft.Xna.Framework;

namespace Jalreza.XNA
{
	public static class ColorUtil
	{
		//premultiplies the colour by the alpha, as SpriteBatch blends
		public static void ApplyAlpha(ref Color color, byte alpha)
		{
			// premultiplied: alpha 128 scales every channel, alpha included, by about 0.5
			color *= alpha / 255f;
		}

		//tints the colour by the parent's, channel by channel
		public static void ApplyParentColor(ref Color color, ref Color parentColor)
		{
			// integer maths per channel; a white parent leaves the colour as it is; e.g. 200 * 128
			// / 255 = 100
			color = new Color(color.R * parentColor.R / 255, color.G * parentColor.G / 255, color.B * parentColor.B / 255, color.A * parentColor.A / 255);
		}
	}
}
