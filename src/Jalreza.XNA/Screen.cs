/*
 * Adds static size, bounds and center helpers over the base Screen dimensions. Bounds truncates
 * the width and height to integers.
 */
using Microsoft.Xna.Framework;

namespace Jalreza.XNA
{
  public class Screen : Jalreza.Core.Screen
  {
    public static Vector2 Size { get { return new Vector2(Width, Height); } }

    public static Rectangle Bounds { get { return new Rectangle(0, 0, (int)Width, (int)Height); } }

    public static Vector2 Center { get { return new Vector2(Width / 2, Height / 2); } }
  }
}
