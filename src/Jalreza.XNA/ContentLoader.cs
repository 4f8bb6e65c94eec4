/*
 * Loads and caches game assets (textures, sprite sheet tiles, effects, sound effects, music and
 * fonts). Each asset type has its own dictionary keyed by name, so repeat requests return the same
 * object. Setup reads the sprite sheets listed in _sheetsToLoad through the registered
 * BinaryLoader and indexes their tiles, and LoadTexture then prefers a tile over a standalone
 * image. Image and font names gain a size suffix chosen from Screen.Scale. Purge drops the asset
 * caches and replaces the ContentManager, but the sheet and tile indexes survive, so textures
 * reload on the next request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Jalreza.Core;
using Jalreza.Core.Conversion;
using Android.Content;

namespace Jalreza.XNA
{
  public class ContentLoader
  {
    #region Fields

    protected readonly JalrezaGame _game;
    protected Texture2D _debugTexture;

    protected ContentManager _content;

    protected LanguageService _languageService;

    public string ImagesDirectory = "Images";
    public string FontsDirectory = "Fonts";
    public string SoundsDirectory = "Sounds";
    public string MusicDirectory = "Music";
    public string EffectsDirectory = "Effects";

    /// <summary>
    /// Keyed by the name passed to LoadTexture. A tile image and its sheet texture are therefore
    /// cached under different keys while sharing one Texture2D.
    /// </summary>
    protected readonly Dictionary<string, Image> _imageCache = new Dictionary<string, Image>();
    protected readonly Dictionary<string, Effect> _effectCache = new Dictionary<string, Effect>();
    protected readonly Dictionary<string, SoundEffect> _soundCache = new Dictionary<string, SoundEffect>();
    protected readonly Dictionary<string, Song> _musicCache = new Dictionary<string, Song>();
    protected readonly Dictionary<string, SpriteFont> _fontCache = new Dictionary<string, SpriteFont>();

    /// <summary>
    /// Maps each tile's File to its tile; Setup fills it and LoadTexture reads it. If two sheets
    /// contain the same File, the sheet loaded last wins.
    /// </summary>
    protected readonly Dictionary<string, SpriteTile> _tiles = new Dictionary<string, SpriteTile>();
    protected readonly Dictionary<string, SpriteSheet> _spriteSheets = new Dictionary<string, SpriteSheet>();

    /// <summary>
    /// Sheet names that Setup loads. Entries added after Setup are only picked up by another Setup
    /// call.
    /// </summary>
    protected readonly List<string> _sheetsToLoad = new List<string>();

    #endregion

    #region Constructors

    public ContentLoader(JalrezaGame game)
    {
      _game = game;
      _languageService = _game.Services.GetService<LanguageService>();

      // Purge calls the same helper to replace the manager after disposing it.
      CreateContentManager();
    }
    
    #endregion

    #region ContentLoader methods

    /// <summary>
    /// Every listed sheet is read again on each call, overwriting earlier entries, and nothing is
    /// ever removed from _spriteSheets or _tiles.
    /// </summary>
    public virtual void Setup()
    {
      var binaryLoader = _game.Services.GetService<BinaryLoader>();

      // Load our sprite sheets
      foreach (var sheet in _sheetsToLoad)
      {
        var spriteSheet = binaryLoader.LoadSpriteSheet(sheet);
        _spriteSheets[sheet] = spriteSheet;
        foreach (var tile in spriteSheet.Tiles.Values)
        {
          _tiles[tile.File] = tile;
        }
      }
    }

    private void CreateContentManager()
    {
      _content = new ContentManager(_game.Services) { RootDirectory = "Content" };
    }

    /// <summary>
    /// Returns a debug texture.
    /// </summary>
    public virtual Texture2D GetDebugTexture()
    {
      if (_debugTexture == null)
      {
        // Loaded once from the content root rather than ImagesDirectory. Purge resets the field to
        // null, so the next call reloads it.
        _debugTexture = _content.Load<Texture2D>("Pixel");
      }

      return _debugTexture;
    }

    /// <summary>
    /// Loads a regular effect.
    /// </summary>
    /// <param name="name">Name of the file</param>
    /// <returns>The effect loaded</returns>
    public virtual Effect LoadEffect(string name)
    {
      // Check for cache
      Effect effect = null;
      if (_effectCache.TryGetValue(name, out effect))
      {
        return effect;
      }

      // Effects bypass the ContentManager: the .mgfx file is opened from the activity's assets at
      // Content/Effects/name.mgfx and copied into memory, because this Effect constructor takes a
      // byte array.
      using (var effectStream = Game.Activity.Assets.Open(Path.Combine(_content.RootDirectory, EffectsDirectory, name) + ".mgfx"))
      {
        using (var ms = new MemoryStream())
        {
          effectStream.CopyTo(ms);
          ms.Seek(0, SeekOrigin.Begin);

          effect = new Effect(_game.GraphicsDevice, ms.ToArray());
        }
      }

      // The effect is cached only after it is built. An exception from opening the asset or
      // constructing the effect propagates and leaves no entry.
      _effectCache[name] = effect;

      return effect;
    }

    /// <summary>
    /// Loads an image from game content.
    /// </summary>
    /// <param name="name">Name of the file</param>
    /// <returns>The image loaded</returns>
    public virtual Image LoadTexture(string name, bool isSpriteSheet = false)
    {
      // Check for cache
      Image image = null;
      if (_imageCache.TryGetValue(name, out image))
      {
        return image;
      }

      try
      {
        SpriteTile tile;
        // The tile lookup uses the scale-suffixed name while the cache key stays unsuffixed; for
        // example, "Hero" at Screen.Scale 2 is looked up as "Hero_large" but cached as "Hero".
        // With no matching tile, Images/ plus the suffixed name is loaded through the
        // ContentManager.
        if (!isSpriteSheet && _tiles.TryGetValue(GetTextureName(name, false, true), out tile))
        {
          // Favor the sprite tile first
          image = LoadTexture(tile.Sheet, true);
          // The sheet texture comes from a recursive call with isSpriteSheet true, which caches it
          // under the bare sheet name. The new Image shares that texture and carries the tile.
          return _imageCache[name] = new Image
          {
            Texture = image.Texture,
            SpriteTile = tile
          };
        }
        else
        {
          // Load a regular .xnb image
          return _imageCache[name] = new Image
          {
            Texture = _content.Load<Texture2D>(Path.Combine(ImagesDirectory, GetTextureName(name, isSpriteSheet, false))),
          };
        }
      }
      catch (Exception)
      {
        // Any failure returns null and caches nothing for name, so the next call tries again. This
        // includes a missing asset, or a sheet load that returned null and then failed on
        // image.Texture.
        return null;
      }
    }

    /// <summary>
    /// Returns the scale of the sprite sheet
    /// </summary>
    public float GetSpriteSheetScale(string sheet)
    {
      SpriteSheet spriteSheet;


      // Check for cache
      if (_spriteSheets.TryGetValue(sheet, out spriteSheet))
      {
        return spriteSheet.Scale;
      }

      // A sheet that Setup did not load reports a neutral scale of 1.
      return 1f;
    }

    /// <summary>
    /// Loads a font from game content.
    /// </summary>
    /// <param name="name">Name of the file</param>
    /// <param name="size">Size of the Font</param>
    /// <returns>The SpriteFont loaded</returns>
    public virtual SpriteFont LoadFont(string name, FontSize size, bool IgnoreLanguageService = false)
    {
      int fontSize;
      switch (size)
      {
        case FontSize.Large:
          fontSize = _game.FontSizeLarge;
          break;
        case FontSize.Medium:
          fontSize = _game.FontSizeMedium;
          break;
        default:
          fontSize = _game.FontSizeSmall;
          break;
      }

      // For example, with FontSizeMedium 24, FontSize.Medium gives 12 at Scale 0.5, 24 at Scale 1
      // and 48 at Scale 2. The integer halving rounds down, so 25 becomes 12.
      if (Screen.Scale <= 0.5f)
      {
        fontSize /= 2;
      }
      else if (Screen.Scale > 1f)
      {
        fontSize *= 2;
      }

      // The size becomes part of both the asset name and the cache key; for example, "Title" at 48
      // loads Fonts/Title_48 and its Title_48.font metrics.
      name = name + "_" + fontSize.ToString();

      // Check for cache
      SpriteFont font = null;
      if (_fontCache.TryGetValue(name, out font))
      {
        return font;
      }

      return _fontCache[name] = LoadFontAsTexture(name);
    }

    public virtual SoundEffect LoadSound(string name)
    {
      // Check for cache
      SoundEffect sound = null;
      if (_soundCache.TryGetValue(name, out sound))
      {
        return sound;
      }

      // If the sound is missing, ContentManager.Load throws and nothing is cached.
      return _soundCache[name] = _content.Load<SoundEffect>(Path.Combine(SoundsDirectory, name));
    }

    public virtual Song LoadMusic(string name)
    {
      // Check for cache
      Song music = null;
      if (_musicCache.TryGetValue(name, out music))
      {
        return music;
      }

      // Load the music
      try
      {
        music = _content.Load<Song>(Path.Combine(MusicDirectory, name));
      }
      catch (Exception exc)
      {
        throw exc;
      }

      return _musicCache[name] = music;
    }

    public void UnloadMusic(string assetName)
    {
      if (_musicCache.ContainsKey(assetName))
      {
        // Unloads by the same MusicDirectory/name path that LoadMusic used. A name that is not
        // cached does nothing.
        _content.UnloadAsset(Path.Combine(MusicDirectory, assetName));
        _musicCache.Remove(assetName);
      }
    }

    protected virtual String GetTextureName(String name, bool isSpriteSheet, bool onSpriteSheet)
    {
      // Sheet names are used as given. Other names get a suffix only when Scale is exactly 0.5 or
      // 2, so every other scale keeps the bare name.
      if (isSpriteSheet)
      {
        return name;
            }
          if (Screen.Scale == 0.5f)
          {
            return name + "_small";
          }
          else if (Screen.Scale == 2f)
          {
            return name + "_large";
          }

      return name;
    }

    public virtual void Purge()
    {
      _imageCache.Clear();
      _effectCache.Clear();
      _soundCache.Clear();
      _musicCache.Clear();
      _fontCache.Clear();
      _debugTexture = null;

      // Disposing the manager unloads every asset it loaded, so textures, sounds, songs and fonts
      // still held by callers should not be used afterwards.
      _content.Dispose();
      CreateContentManager();
    }

    private SpriteFont LoadFontAsTexture(string name)
    {
      // The glyph texture comes through the ContentManager, but the metrics come from a raw asset
      // at Content/Fonts/name.font. That path names Content directly rather than RootDirectory.
      var glyphTexture = _content.Load<Texture2D>(Path.Combine(FontsDirectory, name));

      var croppingData = new List<Rectangle>();
      var glyphData = new List<Rectangle>();
      var characterMap = new List<char>();
      var kerning = new List<Vector3>();

      int lineSpacing = 0;
      float characterSpacing = 0;
      char defaultChar = ' ';

      // Load the binary file
      using (var stream = Game.Activity.Assets.Open(Path.Combine("Content", FontsDirectory, name + ".font")))
      {
        using (var input = new BinaryReader(stream))
        {
          // The file is read in this fixed order: int32 line spacing, float character spacing,
          // default char, int32 count, then count chars, count rectangles of four int32s, a second
          // set of count rectangles, and count vectors of three floats. Chars are decoded with
          // BinaryReader's default UTF-8 encoding.
          lineSpacing = input.ReadInt32();
          characterSpacing = input.ReadSingle();

          defaultChar = input.ReadChar();

          int characterCount = input.ReadInt32();

          for (int i = 0; i < characterCount; i++)
          {
            characterMap.Add(input.ReadChar());
          }

          for (int i = 0; i < characterCount; i++)
          {
            var rect = new Rectangle();
            rect.X = input.ReadInt32();
            rect.Y = input.ReadInt32();
            rect.Width = input.ReadInt32();
            rect.Height = input.ReadInt32();
            glyphData.Add(rect);
          }

          for (int i = 0; i < characterCount; i++)
          {
            var rect = new Rectangle();
            rect.X = input.ReadInt32();
            rect.Y = input.ReadInt32();
            rect.Width = input.ReadInt32();
            rect.Height = input.ReadInt32();
            croppingData.Add(rect);
          }

          for (int i = 0; i < characterCount; i++)
          {
            var vector = new Vector3();
            vector.X = input.ReadSingle();
            vector.Y = input.ReadSingle();
            vector.Z = input.ReadSingle();
            kerning.Add(vector);
          }
        }
      }

      return new SpriteFont(glyphTexture, croppingData, glyphData, characterMap, lineSpacing, characterSpacing, kerning, defaultChar);
    }

    #endregion
  }
}
