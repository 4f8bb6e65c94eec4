using System;
using Microsoft.Xna.Framework.Graphics;
using Jalreza.Core;

namespace Jalreza.XNA
{
  /// <summary>
  /// Serializable Image
  /// </summary>
  public class Image
  {
    /// <summary>
    /// Drawn whole when SpriteTile is null; otherwise the tile selects a region.
    /// </summary>
    public Texture2D Texture;
    public SpriteTile SpriteTile;

    /// <summary>
    /// Whether or not the image is on a spritesheet
    /// </summary>
    public bool IsFromSpriteSheet { get { return SpriteTile != null; } }

    public Image()
    {
    }
  }
}
