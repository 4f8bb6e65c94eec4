/*
 * Draws a block of text as a drawable game component. Setup fills any unset layout values from an
 * optional TextObject description, or from defaults when there is none, and then loads a sprite
 * font suited to the current language. CalculateRenderGeometry calls ParseText to wrap the text
 * into _lines, then turns those lines into per-line screen positions using alignment, origin,
 * rotation and any parent's scale. Draw reads _lines and _linePositions, so Setup, or a text
 * change that recomputes geometry, must run before anything is drawn. Update drives a pulsing
 * bounce scale and re-wraps the text when ParsingInvalid is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Jalreza.Core;
using Jalreza.XNA;

namespace Jalreza.XNA
{
	public class TextObjectComponent : BaseDrawableGameComponent
	{
		/// <summary>
		/// Outline offsets in ScreenUnit. Draw adds and subtracts these four vectors to get eight
		/// outline directions around the glyphs.
		/// </summary>
		public static readonly Vector2 BorderVertical = new Vector2( 0f, new ScreenUnit( 2f ) );
		public static readonly Vector2 BorderHorizontal = new Vector2( new ScreenUnit( 2f ), 0f );
		public static readonly Vector2 BorderDiagonal1 = new Vector2( new ScreenUnit(  2f ), new ScreenUnit( 2f ) );
		public static readonly Vector2 BorderDiagonal2 = new Vector2( new ScreenUnit( -2f ), new ScreenUnit( 2f ) );

		public TextObject TextObject;
		protected LanguageService _languageService;

		public string Font;
		protected SpriteFont _spriteFont;
		protected string _text;
		protected List<string> _lines;
		protected List<Vector2> _linePositions;
		protected float _lineHeight;
		/// <summary>
		/// When set, the next Update re-runs ParseText and then clears the flag.
		/// </summary>
		public bool ParsingInvalid;

		protected Vector2 _location;

		protected Vector2 _boxPosition;
		protected Vector2 _boxOrigin;
		protected Rectangle _boxBounds;
		protected Vector2 _renderScale;
		protected bool _textWrap;
		protected TextAlignment _textAlignment;

		public Func<string,string> TextOverride;
		public FontSize? InitialFontSize;

		private bool _bordered;
		private Color _renderBorderColor;
		public static Color BorderColor;

		/// <summary>
		/// True when a Large font request was served with a Medium font. Every measurement and the
		/// render scale are then doubled.
		/// </summary>
		private bool _fakeLarge;
		public bool IgnoreSpacingRules;
		public bool IgnoreSpecialLanguageFlags;
		/// <summary>
		/// Null unless the language allows it. When set, it multiplies measured widths, heights and
		/// the render scale.
		/// </summary>
		private float? _scaleForeignLatin;

		private float _bounceMinScale;
		private float _bounceMaxScale;
		private float? _bounceDuration;
		private float _bounceInterval;
		private float _bounceCounter;
		/// <summary>
		/// Current bounce multiplier. While it is non-null, CalculateRenderGeometry shrinks or
		/// grows the text about the centre of its bounds.
		/// </summary>
		private float? _bounceScale;

		public override Vector2 Location { get { return _location; } }
		public Vector2 BoxPosition { get { return _boxPosition; } }
		public Vector2 BoxOrigin { get { return _boxOrigin; } }
		public Rectangle BoxBounds { get { return _boxBounds; } }

		public bool TextWrap
		{
			get
			{
				return _textWrap;
			}
			set
			{
				_textWrap = value;
			}
		}

		public override float? Width
		{
			set
			{
				// With wrapping on, a new width changes where lines break, so the text is marked
				// for re-parsing as well as for new geometry.
				if( _textWrap )
					ParsingInvalid = true;
				_width = value;
				RenderGeometryInvalid = true;
			}
			get
			{
				return _width;
			}
		}

		public override float? Height
		{
			set
			{
				if( _textWrap )
					ParsingInvalid = true;
				_height = value;
				RenderGeometryInvalid = true;
			}
			get
			{
				return _height;
			}
		}

		public override float Rotate
		{
			set
			{
				_rotate = value;
				RenderGeometryInvalid = true;
			}
			get
			{
				return _rotate;
			}
		}

		public float ScaleForeignLatin
		{
			// Returns 0 while no value has been set.
			get { return _scaleForeignLatin.GetValueOrDefault(); }
			set
			{
				// The setter does nothing outside Vietnamese or non-English Roman-character
				// languages. In those other languages no foreign-Latin scaling ever applies.
				if( _languageService.Culture == Culture.Vietnamese || ( _languageService.RomanCharacters && _languageService.Culture != Culture.English ) )
				{
					_scaleForeignLatin = value;
					RenderGeometryInvalid = true;
				}
			}
		}

		public TextObjectComponent( JalrezaGame game ) : base( game )
		{
			_languageService = _game.Services.GetService<LanguageService>();
		}

		public override void Setup()
		{
			base.Setup();

			currentFrame = 0;

			if( TextObject != null )
			{
				// This can only turn the flag on, so a true value set before Setup is kept.
				if( !IgnoreSpecialLanguageFlags )
					IgnoreSpecialLanguageFlags = TextObject.IgnoreSpecialLanguageFlags;

				if( string.IsNullOrEmpty( Font ) )
				{
					if( !string.IsNullOrEmpty( TextObject.Font ) )
						Font = TextObject.Font;
					else
						Font = _game.Font;
				}

				// The TextObject colour replaces any colour set earlier.
				_color = RenderColor = new Color( TextObject.Red, TextObject.Green, TextObject.Blue );

				FontSize fontSize;
				if( InitialFontSize.HasValue )
				{
					fontSize = InitialFontSize.Value;
				}
				else
				{
					fontSize = TextObject.FontSize;
				}

				// For languages flagged OversizedLarge, a Large request loads the Medium font and
				// sets _fakeLarge, which later doubles sizes. The result is roughly Large text
				// from a smaller font.
				if( _languageService.OversizedLarge && !IgnoreSpecialLanguageFlags && Jalreza.Core.Screen.Scale >= 1f && fontSize == FontSize.Large )
				{
					fontSize = FontSize.Medium;
					_fakeLarge = true;
				}

				// Non-Roman languages ignore the requested font and always use the game font.
				if( _languageService.RomanCharacters || IgnoreSpecialLanguageFlags )
				{
					_spriteFont = _contentLoader.LoadFont( Font, fontSize, IgnoreSpecialLanguageFlags );
				}
				else
				{
					_spriteFont = _contentLoader.LoadFont( _game.Font, fontSize, false );
				}

				// Falls back to the game font if the requested font could not be loaded.
				if( _spriteFont == null )
					_spriteFont = _contentLoader.LoadFont( _game.Font, fontSize, false );

				Type = TextObject.Type;

				// NaN marks a value as unset. Values assigned before Setup win over the
				// TextObject's values.
				if( float.IsNaN( _left ) ) _left = TextObject.Left;
				if( float.IsNaN( _top ) ) _top = TextObject.Top;
				if( float.IsNaN( _right ) ) _right = TextObject.Right;
				if( float.IsNaN( _bottom ) ) _bottom = TextObject.Bottom;
				// A null width or height stays null and means the size is measured from the text.
				// Only a NaN value is replaced.
				if( _width.HasValue && float.IsNaN( _width.Value ) ) _width = TextObject.Width;
				if( _height.HasValue && float.IsNaN( _height.Value ) ) _height = TextObject.Height;
				if( float.IsNaN( _originX ) ) _originX = TextObject.OriginX;
				if( float.IsNaN( _originY ) ) _originY = TextObject.OriginY;
				if( float.IsNaN( _translateX ) ) _translateX = TextObject.TranslateX;
				if( float.IsNaN( _translateY ) ) _translateY = TextObject.TranslateY;
				if( float.IsNaN( _scaleX ) ) _scaleX = TextObject.ScaleX;
				if( float.IsNaN( _scaleY ) ) _scaleY = TextObject.ScaleY;
				if( float.IsNaN( _rotate ) ) _rotate = TextObject.Rotate;
				if( _alpha == null ) _alpha = TextObject.Alpha;

				if( _horizontalAlignment == HorizontalAlignment.None ) _horizontalAlignment = TextObject.HorizontalAlignment;
				if( _verticalAlignment == VerticalAlignment.None ) _verticalAlignment = TextObject.VerticalAlignment;

				if( _scaleForeignLatin == null )
				{
					if( _languageService.Culture == Culture.Vietnamese || ( _languageService.RomanCharacters && _languageService.Culture != Culture.English ) )
					{
						_scaleForeignLatin = TextObject.ScaleForeignLatin;
					}
				}

				_frames = TextObject.Frames;

				// Text supplied before Setup, for example through SetText, is kept. Otherwise
				// TextOverride maps the key, a literal key is used as it is, or the key is looked
				// up in the language service.
				if( string.IsNullOrEmpty( _text ) )
				{
					if( TextOverride != null )
					{
						_text = TextOverride( TextObject.TextKey );
					}
					else
					{
						if( TextObject.IsLiteral )
						{
							_text = TextObject.TextKey;
						}
						else
						{
							_text = _languageService.GetString( TextObject.TextKey, false );
						}
					}
				}

				_textAlignment = TextObject.TextAlignment;
				_textWrap = TextObject.TextWrap;
			}
			else
			{
				if( string.IsNullOrEmpty( Font ) )
				{
					Font = _game.Font;
				}

				_color = RenderColor = Color.White;

				FontSize fontSize;
				if( InitialFontSize.HasValue )
				{
					fontSize = InitialFontSize.Value;
				}
				else
				{
					fontSize = FontSize.Small;
				}

				if( fontSize == FontSize.Large && _languageService.OversizedLarge && !IgnoreSpecialLanguageFlags )
				{
					fontSize = FontSize.Medium;
					_fakeLarge = true;
				}

				if( _languageService.RomanCharacters || IgnoreSpecialLanguageFlags )
				{
					_spriteFont = _contentLoader.LoadFont( Font, fontSize, IgnoreSpecialLanguageFlags );
				}
				else
				{
					_spriteFont = _contentLoader.LoadFont( _game.Font, fontSize, false );
				}

				// With no TextObject, alpha is forced to fully opaque, even if it was set earlier.
				_alpha = 255;

				if( float.IsNaN( _left ) ) _left = 0f;
				if( float.IsNaN( _top ) ) _top = 0f;
				if( float.IsNaN( _right ) ) _right = 0f;
				if( float.IsNaN( _bottom ) ) _bottom = 0f;
				if( _width.HasValue && float.IsNaN( _width.Value ) ) _width = null;
				if( _height.HasValue && float.IsNaN( _height.Value ) ) _height = null;
				if( float.IsNaN( _originX ) ) _originX = 0f;
				if( float.IsNaN( _originY ) ) _originY = 0f;
				if( float.IsNaN( _translateX ) ) _translateX = 0f;
				if( float.IsNaN( _translateY ) ) _translateY = 0f;
				if( float.IsNaN( _rotate ) ) _rotate = 0f;
				if( float.IsNaN( _scaleX ) ) _scaleX = 1f;
				if( float.IsNaN( _scaleY ) ) _scaleY = 1f;
			}

			// The outline is drawn only for non-Roman languages whose font name contains
			// "Bordered".
			if( !IgnoreSpecialLanguageFlags && !_languageService.RomanCharacters && Font.Contains( "Bordered" ) )
				_bordered = true;

			// Applies frame 0's overrides before the alpha, colour and geometry are first
			// computed, so those reflect the starting frame.
			SetFrame( currentFrame );

			CalculateRenderAlpha();
			CalculateRenderColor();
			CalculateRenderGeometry();
		}

		public override void Update()
		{
			if( !Enabled )
				return;

			if( ParsingInvalid )
			{
				ParseText();
				ParsingInvalid = false;
			}

			// Bounce phase. delta is the fraction of the current interval, and odd intervals ramp
			// from min to max while even ones ramp back. For example, interval 0.5, min 0.8, max
			// 1.2: at counter 0.1 the scale is 0.88 (rising), and at 0.6 it is 1.12 (falling).
			if( _bounceDuration != null )
			{
				_bounceCounter += _game.Elapsed;
				float delta = _bounceCounter % _bounceInterval / _bounceInterval;
				if( Math.Ceiling( _bounceCounter / _bounceInterval ) % 2d == 1d )
				{
					delta = _bounceMinScale + ( _bounceMaxScale - _bounceMinScale ) * delta;
				}
				else
				{
					delta = _bounceMaxScale - ( _bounceMaxScale - _bounceMinScale ) * delta;
				}
				_bounceScale = delta;
				RenderGeometryInvalid = true;
				if( _bounceCounter > _bounceDuration.Value )
					_bounceDuration = null;
			}
			else if( _bounceScale != null )
			{
				if( _bounceScale != 1f )
				{
					RenderGeometryInvalid = true;
					if( _bounceScale > 1f )
					{
						_bounceScale -= _game.Elapsed;
						if( _bounceScale < 1f )
						{
							_bounceScale = 1f;
							_bounceScale = null;
						}
					}
					else
					{
						_bounceScale += _game.Elapsed;
						if( _bounceScale > 1f )
						{
							_bounceScale = 1f;
							_bounceScale = null;
						}
					}
				}
			}

			base.Update();
		}

		public override void Draw()
		{
			if( !Enabled )
				return;

			if( !string.IsNullOrEmpty( _text ) && _spriteBatch != null && _spriteFont != null && _lines != null && _linePositions != null )
			{
				// The loop stops at the shorter of the two lists, so a mismatch between lines and
				// positions cannot index past either list.
				for( int i = 0; i < _lines.Count && i < _linePositions.Count; i++ )
				{
					// Outline copies are drawn first so the main text lies on top of them. At
					// GraphicsLevel 0 only the four diagonal copies are drawn.
					if( _bordered )
					{
						if( _game.GraphicsLevel > 0 )
						{
							_spriteBatch.DrawString( _spriteFont, _lines[i], _linePositions[i] + BorderVertical, _renderBorderColor, _rotate, _boxOrigin, _renderScale, SpriteEffects.None, 0f );
							_spriteBatch.DrawString( _spriteFont, _lines[i], _linePositions[i] + BorderHorizontal, _renderBorderColor, _rotate, _boxOrigin, _renderScale, SpriteEffects.None, 0f );
							_spriteBatch.DrawString( _spriteFont, _lines[i], _linePositions[i] - BorderVertical, _renderBorderColor, _rotate, _boxOrigin, _renderScale, SpriteEffects.None, 0f );
							_spriteBatch.DrawString( _spriteFont, _lines[i], _linePositions[i] - BorderHorizontal, _renderBorderColor, _rotate, _boxOrigin, _renderScale, SpriteEffects.None, 0f );
						}
						_spriteBatch.DrawString( _spriteFont, _lines[i], _linePositions[i] + BorderDiagonal1, _renderBorderColor, _rotate, _boxOrigin, _renderScale, SpriteEffects.None, 0f );
						_spriteBatch.DrawString( _spriteFont, _lines[i], _linePositions[i] + BorderDiagonal2, _renderBorderColor, _rotate, _boxOrigin, _renderScale, SpriteEffects.None, 0f );
						_spriteBatch.DrawString( _spriteFont, _lines[i], _linePositions[i] - BorderDiagonal1, _renderBorderColor, _rotate, _boxOrigin, _renderScale, SpriteEffects.None, 0f );
						_spriteBatch.DrawString( _spriteFont, _lines[i], _linePositions[i] - BorderDiagonal2, _renderBorderColor, _rotate, _boxOrigin, _renderScale, SpriteEffects.None, 0f );
					}

					_spriteBatch.DrawString( _spriteFont, _lines[i], _linePositions[i], RenderColor, _rotate, _boxOrigin, _renderScale, SpriteEffects.None, 0f );
				}
			}

			base.Draw();
		}

		public void SetText( string text, bool safe = false )
		{
			// Safe mode drops every character that is not in the loaded font's character set.
			// _spriteFont must already be loaded for this to work.
			if( safe )
			{
				var sb = new StringBuilder();
				foreach( char c in text )
				{
					if( _spriteFont.Characters.Contains( c ) )
						sb.Append( c );
				}
				text = sb.ToString();
			}

			_text = text;
			// Geometry is recomputed immediately, which also re-wraps the lines.
			CalculateRenderGeometry();
		}

		public void SetTextByKey( string textKey )
		{
			_text = _languageService.GetString( textKey, false );
			CalculateRenderGeometry();
		}

		/// <summary>
		/// Breaks a word at its hyphens, placing each piece on the current line if it fits and
		/// starting a new line otherwise. Every piece except the last gets its hyphen back. In
		/// space-separated languages it is also prefixed with a space, which is trimmed when the
		/// piece starts a new line. Returns false when the word has no hyphen, leaving the caller
		/// to break normally.
		/// </summary>
		public bool SplitOnHyphens( float width, string word, ref string currentLine )
		{
			var parts = word.Split( '-' );
			if( parts.Length > 1 )
			{
				for( int j = 0; j < parts.Length; j++ )
				{
					string part = parts[j];
					if( j < parts.Length - 1 )
					{
						if( !IgnoreSpacingRules && !IgnoreSpecialLanguageFlags && _languageService.NeverRemoveSpaces )
						{
							part += "-";
						}
						else
						{
							part = " " + part + "-";
						}
					}
					float newWidth = _spriteFont.MeasureString( currentLine + part ).X;
					if( _fakeLarge ) newWidth *= 2f;
					if( _scaleForeignLatin != null ) newWidth *= _scaleForeignLatin.Value;
					// Overflow pushes the current line into _lines and carries this piece over as
					// the start of the next line.
					if( newWidth > width )
					{
						_lines.Add( currentLine );
						currentLine = part.Trim();
					}
					else
					{
						currentLine = currentLine + part;
					}
				}
				return true;
			}
			return false;
		}

		public void ParseText()
		{
			if( string.IsNullOrEmpty( _text ) || _spriteFont == null )
				return;

			// Without an explicit width, the limit is the width of the whole text. Only paragraph
			// breaks, or hyphen handling of a single over-wide word, then create extra lines.
			float width;
			if( _width.HasValue )
			{
				width = _width.Value;
			}
			else
			{
				width = _spriteFont.MeasureString( _text ).X;
				if( _fakeLarge ) width *= 2f;
				if( _scaleForeignLatin != null ) width *= _scaleForeignLatin.Value;
			}
			float height;
			if( _height.HasValue )
			{
				height = _height.Value;
			}
			else
			{
				height = _spriteFont.MeasureString( _text ).Y;
				if( _fakeLarge ) height *= 2f;
				if( _scaleForeignLatin != null ) height *= _scaleForeignLatin.Value;
			}

			_lines = new List<string>();
			// Empty entries are removed, so "\r\n" and blank lines create no extra paragraphs.
			string[] paragraphs = _text.Split( new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
			foreach( var paragraph in paragraphs )
			{
				string[] words;
				// NeverRemoveSpaces languages split only on '┐', so spaces stay inside words.
				// Other languages split on spaces as well.
				if( !IgnoreSpacingRules && !IgnoreSpecialLanguageFlags && _languageService.NeverRemoveSpaces )
				{
					words = paragraph.Split( new[] { '┐' }, StringSplitOptions.RemoveEmptyEntries );
				}
				else
				{
					words = paragraph.Split( new[] { ' ', '┐' }, StringSplitOptions.RemoveEmptyEntries );
				}

				string firstWord = words.FirstOrDefault();
				if( !string.IsNullOrEmpty( firstWord ) )
				{
					// The line step is 80% of the first word's height. It is reassigned for each
					// paragraph, so the last paragraph's value is used for all lines.
					_lineHeight = _spriteFont.MeasureString( firstWord ).Y * 0.8f;

					string currentLine = string.Empty;
					foreach( var word in words )
					{
						if( currentLine == string.Empty )
						{
							float newWidth = _spriteFont.MeasureString( word ).X;
							if( _fakeLarge ) newWidth *= 2f;
							if( _scaleForeignLatin != null ) newWidth *= _scaleForeignLatin.Value;
							// A first word that does not fit is offered to SplitOnHyphens. If it
							// has no hyphen, it becomes the line anyway and may overflow.
							if( newWidth <= width || !SplitOnHyphens( width, word, ref currentLine ) )
								currentLine = word;
						}
						else
						{
							// NeedRemoveSpaces languages join words with no space between them.
							if( !IgnoreSpacingRules && !IgnoreSpecialLanguageFlags && _languageService.NeedRemoveSpaces )
							{
								float newWidth = _spriteFont.MeasureString( currentLine + word ).X;
								if( _fakeLarge ) newWidth *= 2f;
								if( _scaleForeignLatin != null ) newWidth *= _scaleForeignLatin.Value;
								if( newWidth > width )
								{
									if( !SplitOnHyphens( width, word, ref currentLine ) )
									{
										_lines.Add( currentLine );
										currentLine = word;
									}
								}
								else
								{
									currentLine = currentLine + word;
								}
							}
							else
							{
								float newWidth = _spriteFont.MeasureString( currentLine + ' ' + word ).X;
								if( _fakeLarge ) newWidth *= 2f;
								if( _scaleForeignLatin != null ) newWidth *= _scaleForeignLatin.Value;
								if( newWidth > width )
								{
									// A lone "!", "?" or ":" is not allowed to start a line, so
									// the previous word moves down with it. For example, "Are you
									// ready" plus "?" overflowing gives the lines "Are you " and
									// "ready ?". On a one-word line the mark is appended even
									// though it overflows.
									if( word == "!" || word == "?" || word == ":" )
									{
										var lineWords = currentLine.Split( ' ' );
										if( lineWords.Length > 1 )
										{
											var lastWord = lineWords.LastOrDefault();
											currentLine = currentLine.Remove( currentLine.Length - lastWord.Length, lastWord.Length );
											_lines.Add( currentLine );
											currentLine = lastWord + ' ' + word;
										}
										else
										{
											currentLine = currentLine + ' ' + word;
										}
									}
									else if( !SplitOnHyphens( width, word, ref currentLine ) )
									{
										_lines.Add( currentLine );
										currentLine = word;
									}
								}
								else
								{
									currentLine = currentLine + ' ' + word;
								}
							}
						}
					}
					if( currentLine != string.Empty )
					{
						_lines.Add( currentLine );
					}
				}
				else
				{
					// A paragraph made only of separators becomes a single-space line, so it still
					// takes up vertical space.
					_lines.Add( " " );
				}
			}
		}

		public override void CalculateRenderAlpha()
		{
			base.CalculateRenderAlpha();

			// A null alpha renders as 0.
			_renderAlpha = _alpha.GetValueOrDefault();

			if( _bordered )
			{
				_renderBorderColor = BorderColor;
				ColorUtil.ApplyAlpha( ref _renderBorderColor, _renderAlpha );
			}

			// Both render colours are rebuilt from the base colours each time, so repeated calls
			// do not compound the alpha.
			RenderColor = _color;
			ColorUtil.ApplyAlpha( ref RenderColor, _renderAlpha );
		}

		public override void CalculateRenderColor()
		{
			base.CalculateRenderColor();

			if( _bordered )
			{
				_renderBorderColor = BorderColor;
				ColorUtil.ApplyAlpha( ref _renderBorderColor, _renderAlpha );
			}

			RenderColor = _color;
			ColorUtil.ApplyAlpha( ref RenderColor, _renderAlpha );
		}

		public override void CalculateRenderGeometry()
		{
			base.CalculateRenderGeometry();

			// With no text or a zero scale, nothing is recomputed and the previous positions are
			// left as they were.
			if( string.IsNullOrEmpty( _text ) || _scaleX == 0 || _scaleY == 0 )
				return;

			// The doubling and foreign-Latin factors go into the render scale for both axes. For
			// that reason the width and height below stay in unscaled font units.
			float renderWidthFactor = _fakeLarge ? 2 : 1;
			if( _scaleForeignLatin != null ) renderWidthFactor *= _scaleForeignLatin.Value;

			ParseText();

			float width;
			if( _width.HasValue )
			{
				width = _width.Value;
			}
			else
			{
				width = _spriteFont.MeasureString( _text ).X;
			}

			float height;
			if( _height.HasValue )
			{
				height = _height.Value;
			}
			else
			{
				// The estimated height is 92% of the measured text height, multiplied by the line
				// count when there is more than one line.
				height = _spriteFont.MeasureString( _text ).Y * 0.92f;
				if( _lines.Count > 1 )
					height *= _lines.Count;
			}

			_boxOrigin = new Vector2( _originX * width, _originY * height );
			_boxPosition = Vector2.Zero;
			_renderScale = new Vector2();
			_renderScale.X = _scaleX * renderWidthFactor;
			_renderScale.Y = _scaleY * renderWidthFactor;

			_boxPosition.X += _translateX;
			_boxPosition.Y += _translateY;

			// With a parent, alignment is done inside the parent's pre-scaled size instead of the
			// screen.
			float screenWidth = Screen.Width;
			float screenHeight = Screen.Height;
			if( ParentElement != null )
			{
				screenWidth = ParentElement.PreScaledWidth;
				screenHeight = ParentElement.PreScaledHeight;
			}

			if( _horizontalAlignment == HorizontalAlignment.Left || _horizontalAlignment == HorizontalAlignment.None )
			{
				_boxPosition.X += _left;
			}
			else if( _horizontalAlignment == HorizontalAlignment.Right )
			{
				_boxPosition.X += ( screenWidth - width - _right );
			}
			else
			{
				// Centre alignment offsets by half the difference of the margins. For example,
				// screen 800, width 200, left 10, right 30 gives X = (800 - 200 + 10 - 30) * 0.5 =
				// 290.
				_boxPosition.X += ( screenWidth - width + _left - _right ) * 0.5f;
			}

			if( _verticalAlignment == VerticalAlignment.Top || _verticalAlignment == VerticalAlignment.None )
			{
				_boxPosition.Y += _top;
			}
			else if( _verticalAlignment == VerticalAlignment.Bottom )
			{
				_boxPosition.Y += ( screenHeight - height - _bottom );
			}
			else
			{
				_boxPosition.Y += ( screenHeight - height + _top - _bottom ) * 0.5f;
			}

			if( ParentElement != null )
			{
				_boxPosition.X *= ParentElement.InheritedScaleX;
				_boxPosition.Y *= ParentElement.InheritedScaleY;
				_boxPosition.X += ParentElement.Location.X;
				_boxPosition.Y += ParentElement.Location.Y;

				_renderScale.X *= ParentElement.InheritedScaleX;
				_renderScale.Y *= ParentElement.InheritedScaleY;

				// _location is the top-left corner after scaling about the origin. With origin 100
				// and scale 2 it moves 100 left, so the origin point stays fixed.
				_location.X = _boxPosition.X + _boxOrigin.X * ( 1f - _scaleX * renderWidthFactor ) * ParentElement.InheritedScaleX;
				_location.Y = _boxPosition.Y + _boxOrigin.Y * ( 1f - _scaleY ) * ParentElement.InheritedScaleY;

				_boxBounds.X = (int)_location.X;
				_boxBounds.Y = (int)_location.Y;
				_boxBounds.Width = (int)( width * _renderScale.X );
				_boxBounds.Height = (int)( height * _renderScale.Y );

				// _boxPosition ends as the pivot point, which is the position plus the origin.
				_boxPosition.X += _boxOrigin.X * ParentElement.InheritedScaleX;
				_boxPosition.Y += _boxOrigin.Y * ParentElement.InheritedScaleY;
			}
			else
			{
				_location.X = _boxPosition.X + _boxOrigin.X * ( 1f - _scaleX * renderWidthFactor );
				_location.Y = _boxPosition.Y + _boxOrigin.Y * ( 1f - _scaleY );

				_boxBounds.X = (int)_location.X;
				_boxBounds.Y = (int)_location.Y;
				_boxBounds.Width = (int)( width * _renderScale.X );
				_boxBounds.Height = (int)( height * _renderScale.Y );

				_boxPosition.X += _boxOrigin.X;
				_boxPosition.Y += _boxOrigin.Y;
			}

			_linePositions = new List<Vector2>();

			double cos = 1d;
			double sin = 0d;
			if( _rotate != 0f )
			{
				cos = Math.Cos( _rotate );
				sin = Math.Sin( _rotate );
			}

			for( int i = 0; i < _lines.Count; i++ )
			{
				Vector2 textPosition = Vector2.Zero;
				// Each line is offset down by _lineHeight, and by the width slack for right- or
				// centre-aligned text. That offset is then rotated by _rotate about the origin.
				textPosition.Y += _lineHeight * i;
				if( _textAlignment == TextAlignment.Right )
				{
					textPosition.X += ( width - _spriteFont.MeasureString( _lines[i] ).X );
				}
				else if( _textAlignment == TextAlignment.Center )
				{
					textPosition.X += ( width - _spriteFont.MeasureString( _lines[i] ).X ) * 0.5f;
				}

				var renderPosition = _boxOrigin;
				renderPosition.X += (float)( cos * textPosition.X - sin * textPosition.Y );
				renderPosition.Y += (float)( sin * textPosition.X + cos * textPosition.Y );
				// Scaling the origin-plus-offset and adding _location places each line relative to
				// the pivot. Because DrawString also receives _boxOrigin as its origin, lines
				// rotate and scale together as one block.
				renderPosition *= _renderScale;
				renderPosition += _location;

				if( _bounceScale != null )
				{
					// Shifts each line by half of the bounds' shrink, so the bounced text stays
					// centred. For example, bounds width 200 at scale 0.9 gives a shift of 10.
					textPosition.X = ( _boxBounds.Width * ( 1f - _bounceScale.Value ) ) * 0.5f;
					textPosition.Y = ( _boxBounds.Height * ( 1f - _bounceScale.Value ) ) * 0.5f;
					renderPosition += textPosition;
				}
				_linePositions.Add( renderPosition );
			}

			// The bounce is applied to the scale only after the positions are built, so the
			// positions are computed from the unbounced scale.
			if( _bounceScale != null )
				_renderScale *= _bounceScale.Value;
		}

		/// <summary>
		/// Starts a bounce at scale 1 with the counter reset. Update divides by interval, so
		/// interval should be nonzero.
		/// </summary>
		public void Bounce( float duration, float interval, float minScale, float maxScale )
		{
			_bounceDuration = duration;
			_bounceInterval = interval;
			_bounceMinScale = minScale;
			_bounceMaxScale = maxScale;
			_bounceScale = 1f;
			_bounceCounter = 0f;
		}

		public override void SetFrame( short frame )
		{
			// Without frame data, the base SetFrame is not called either.
			if( _frames == null )
				return;

			base.SetFrame( frame );

			currentFrame = frame;
			Frame fd;
			if( _frames.TryGetValue( currentFrame, out fd ) )
			{
				if( fd.Alpha != null )
					Alpha = fd.Alpha.Value;
				if( fd.Left != null )
					Left = fd.Left.Value;
				if( fd.Top != null )
					Top = fd.Top.Value;
				if( fd.Right != null )
					Right = fd.Right.Value;
				if( fd.Bottom != null )
					Bottom = fd.Bottom.Value;
				if( fd.TranslateX != null )
					TranslateX = fd.TranslateX.Value;
				if( fd.TranslateY != null )
					TranslateY = fd.TranslateY.Value;
				if( fd.Width != null )
					Width = fd.Width.Value;
				if( fd.Height != null )
					Height = fd.Height.Value;
				if( fd.OriginX != null )
					OriginX = fd.OriginX.Value;
				if( fd.OriginY != null )
					OriginY = fd.OriginY.Value;
				if( fd.ScaleX != null )
					ScaleX = fd.ScaleX.Value;
				if( fd.ScaleY != null )
					ScaleY = fd.ScaleY.Value;
				if( fd.Rotate != null )
					Rotate = fd.Rotate.Value;
			}
		}
	}
}
