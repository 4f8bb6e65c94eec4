/*
 * Data model that BinaryLoader fills from JSON. An Element has named states. Each ElementState
 * lists its children, which are sprites, texts or nested elements chosen by a type tag, along with
 * events keyed by frame number. Each child carries its base values and a per-frame table of
 * overrides. SpriteSheet maps tile names to rectangles within sheets.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalreza.Core
{
	//an animated Flash-style symbol: named states, each a timeline of sprites, texts and child elements
	public class Element
	{
		/// <summary>
		/// This is not part of the data: LoadElement sets it to the requested file name after
		/// deserializing.
		/// </summary>
		public string File;
		public string Name;
		public string Type;
		public string InitialState;
		public List<ElementState> States = new List<ElementState>();
		public float FramesPerSecond;

		/// <summary>
		/// These are nullable, so a value the JSON leaves out stays null rather than becoming zero.
		/// </summary>
		public double? Left;
		public double? Top;
		public double? Right;
		public double? Bottom;
		public double? Width;
		public double? Height;
		public float? OriginX;
		public float? OriginY;
		public float? ScaleX;
		public float? ScaleY;
		public float? Rotate;
		/// <summary>
		/// The initializer runs before deserialization, so an element whose data omits Alpha is
		/// fully opaque, which is 255.
		/// </summary>
		public byte? Alpha = 255;
		/// <summary>
		/// JsonStringEnumConverter reads these by name, and an omitted value is 0, which the enum
		/// treats as not set.
		/// </summary>
		public HorizontalAlignment HorizontalAlignment;
		public VerticalAlignment VerticalAlignment;
		public bool FlipHorizontal;
		public bool FlipVertical;
		public bool AltFlip;
	}

	public class ElementState
	{
		public string Name;
		public string ClickState;
		public string GoToState;
		public short MaxFrame;
		public bool Loops;
		public short? LoopStart;
		public short? LoopEnd;
		public short? LoopCount;
		public List<BaseObject> Children = new List<BaseObject>();
		/// <summary>
		/// Keys are frame numbers. JSON object keys are strings such as "12", and System.Text.Json
		/// parses them to short.
		/// </summary>
		public Dictionary<short, Event> Events = new Dictionary<short, Event>();
	}

	public class Event
	{
		public string Name;
		public string Parameter;
	}

	//the values that change on a frame of an object's timeline
	public class Frame
	{
		public byte? Alpha;
		public float? Left;
		public float? Top;
		public float? Right;
		public float? Bottom;
		public float? TranslateX;
		public float? TranslateY;
		public float? Width;
		public float? Height;
		public float? OriginX;
		public float? OriginY;
		public float? ScaleX;
		public float? ScaleY;
		public float? Rotate;
		public bool? FlipHorizontal;
		public bool? FlipVertical;
	}

	/// <summary>
	/// The "$type" property picks the subclass, for example "Sprite". BinaryLoader's
	/// AllowOutOfOrderMetadataProperties lets it appear anywhere in the object. Without it, the
	/// abstract base cannot be created.
	/// </summary>
	[JsonDerivedType(typeof(Sprite), "Sprite")]
	[JsonDerivedType(typeof(TextObject), "TextObject")]
	[JsonDerivedType(typeof(ChildElement), "ChildElement")]
	public abstract class BaseObject
	{
		public string Name;
		public string Type;
		public float Left;
		public float Top;
		public float Right;
		public float Bottom;
		public float OriginX;
		public float OriginY;
		public float TranslateX;
		public float TranslateY;
		/// <summary>
		/// With the defaults of scale 1 and alpha 255, an object whose data omits these is drawn
		/// unscaled and opaque.
		/// </summary>
		public float ScaleX = 1f;
		public float ScaleY = 1f;
		public float Rotate;
		public byte Alpha = 255;
		public HorizontalAlignment HorizontalAlignment;
		public VerticalAlignment VerticalAlignment;
		/// <summary>
		/// Keyed by frame number. A Frame holds only the values that differ on that frame, and the
		/// rest stay null.
		/// </summary>
		public Dictionary<short, Frame> Frames = new Dictionary<short, Frame>();
	}

	public class Sprite : BaseObject
	{
		public string Texture;
		public float? Width;
		public float? Height;
		public bool FlipHorizontal;
		public bool FlipVertical;
		public bool Tiled;
		public bool IgnoreMargins;
	}

	public class TextObject : BaseObject
	{
		public string Font;
		public string TextKey;
		public bool IsLiteral;
		public bool TextWrap;
		public bool IgnoreSpecialLanguageFlags;
		public byte Red;
		public byte Green;
		public byte Blue;
		public FontSize FontSize;
		public TextAlignment TextAlignment;
		public float? Width;
		public float? Height;
		public float? ScaleForeignLatin;
	}

	public class ChildElement : BaseObject
	{
		//the element this child shows
		public string ElementFile;
		public string InitialState;
		public double? Width;
		public double? Height;
		public bool FlipHorizontal;
		public bool FlipVertical;
	}

	public class SpriteSheet
	{
		/// <summary>
		/// A sheet whose data gives no scale keeps its tiles at a scale of 1.
		/// </summary>
		public float Scale = 1f;
		public Dictionary<string, SpriteTile> Tiles = new Dictionary<string, SpriteTile>();
	}

	public class SpriteTile
	{
		public string File;
		public string Sheet;
		public float X;
		public float Y;
		public float Width;
		public float Height;
	}
}
