/*
 * Adds generic AddService and GetService wrappers over GameServiceContainer keyed by typeof(T),
 * plus a Rectangle containment test for a Vector2.
 */
using System;
using System.Linq;

namespace Jalreza.XNA
{
  /// <summary>
  /// Helper code for XNA
  /// </summary>
  public static class Extensions
  {
    public static void AddService<T>(this Microsoft.Xna.Framework.GameServiceContainer services, T service) where T : class
    {
      services.AddService(typeof(T), service);
    }

    public static T GetService<T>(this Microsoft.Xna.Framework.GameServiceContainer services) where T : class
    {
      // The "as" cast yields null when nothing is registered for T.
      return services.GetService(typeof(T)) as T;
    }

    public static bool Contains(this Microsoft.Xna.Framework.Rectangle rectangle, Microsoft.Xna.Framework.Vector2 vector2)
    {
      // Coordinates are truncated toward zero; for example, (2.9, -0.5) is tested as the point (2,
      // 0).
      if (rectangle.Contains(new Microsoft.Xna.Framework.Point
      {
        X = (int)vector2.X,
        Y = (int)vector2.Y
      }))
      {
        return true;
      }

      return false;
    }
  }
}
