/*
 * Positions and draws one textured image, either as part of a parent element or directly against
 * the screen. Setup fills every still-unset layout value (NaN, or a null alpha) from a Sprite
 * description or from defaults, loads the image, applies frame zero and computes alpha, color and
 * geometry in that order. CalculateRenderGeometry turns margins, alignment, flips, scale,
 * translation and the parent's scale, location and rotation into a destination rectangle, source
 * rectangle, origin and rotation that Draw passes unchanged to the sprite batch. SetFrame applies
 * per-frame overrides through the public properties, and the flip setters mark geometry for
 * recalculation.
 */
using System;
using Jalreza.Core;
using Jalreza.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Jalreza.XNA
{
	public class SpriteComponent : BaseDrawableGameComponent
	{
	    /// <summary>
	    /// Used only for hard culling of rotated sprites: the larger side of the destination is
	    /// multiplied by this to get a half-size for a square cull box, e.g. a 100x50 destination
	    /// gives 142, so the box is 284 pixels wide.
	    /// </summary>
	    protected const float MaxHypotenuseRatio = 1.42f;

	    /// <summary>
	    /// Taken from the game services in Setup and read in Draw, so Draw needs Setup to have run
	    /// first.
	    /// </summary>
	    protected Camera _camera;

		protected string _textureName;

		protected Sprite _sprite;

		/// <summary>
		/// The texture, or the sprite-sheet tile, that is drawn; Setup and LoadImage assign it, and
		/// CalculateRenderGeometry reads its tile or texture bounds as the full source rectangle.
		/// </summary>
		public Image Image;

		protected bool _flipHorizontal;

		public bool FlippedHorizontal
		{
			get { return _flipHorizontal; }
			set
			{
				_flipHorizontal = value;
				// Flipping changes the sprite effects and, under a flipped parent, the origin, so
				// geometry must be computed again.
				RenderGeometryInvalid = true;
			}
		}

		protected bool _flipVertical;

		public bool FlippedVertical
		{
			get { return _flipVertical; }
			set
			{
				_flipVertical = value;
				RenderGeometryInvalid = true;
			}
		}

	    /// <summary>
	    /// When true, margins are not applied: width and height are used as given and alignment
	    /// places the sprite inside the parent's (or the screen's) full size.
	    /// </summary>
	    protected bool _ignoreMargins;

	    protected bool _tiled;

	    protected SpriteEffects _spriteEffects;

	    /// <summary>
	    /// Screen-space box tested against the camera bounds in Draw when HardCull is set;
	    /// CalculateRenderGeometry rebuilds it on every call.
	    /// </summary>
	    protected Rectangle _cullBounds;

        /// <summary>
        /// Rounded screen position and size handed to SpriteBatch.Draw; its X and Y hold the origin
        /// point, not the top-left corner.
        /// </summary>
        protected Rectangle _renderDestination;

        /// <summary>
        /// Part of the image to draw; it starts as the whole tile or texture and can be cropped
        /// when margins leave less room than the image needs.
        /// </summary>
        protected Rectangle _sourceRectangle;

		/// <summary>
		/// Top-left of the sprite in world space, before the origin offset and parent rotation are
		/// applied.
		/// </summary>
		protected Vector2 _location;

		public override Vector2 Location
		{
			get { return _location; }
		}

        /// <summary>
        /// World position of the origin point, which is where SpriteBatch.Draw places the origin.
        /// </summary>
        protected Vector2 _renderPosition;

        public Vector2 RenderPosition
	    {
	        get { return _renderPosition; }
	    }

        /// <summary>
        /// Origin offset in world units: the source-pixel origin times the stretch scale and the
        /// parent's inherited scale.
        /// </summary>
        protected Vector2 _worldOrigin;

        /// <summary>
        /// Origin in source-texture pixels, as SpriteBatch.Draw expects; for tiled sprites it is in
        /// destination units instead.
        /// </summary>
        protected Vector2 _renderOrigin;

        public Vector2 RenderOrigin
	    {
	        get { return _renderOrigin; }
	    }

        /// <summary>
        /// The sprite's own rotation plus the parent's relative rotation, negated when the parent
        /// is flipped horizontally.
        /// </summary>
        protected float _renderRotate;

		/// <summary>
		/// Applied in LoadImage to the texture name before it is loaded, so it also affects the
		/// name taken from a Sprite.
		/// </summary>
		public Func<string, string> TextureRenamer;

		/// <summary>
		/// When set, Draw skips the sprite if its cull box does not intersect the camera bounds.
		/// </summary>
		public bool HardCull;

		/// <summary>
		/// When set, SetFrame records the frame number but applies no frame overrides.
		/// </summary>
		public bool IgnoreAnimation;

		/// <summary>
		/// Own color combined with the parent's render color, before alpha; CalculateRenderAlpha
		/// reuses it so an alpha change does not need the parent color again.
		/// </summary>
		protected Color _inheritedColor;

		public bool IgnoreParentColor;

        public bool IgnoreMargins
        {
            get { return _ignoreMargins; }
        }

		/// <summary>
		/// When true, the parented geometry path skips moving the vertical origin to follow a
		/// cropped or shifted source rectangle.
		/// </summary>
		public bool WTFMargins;

		/// <summary>
		/// Defaults to ignoring margins; without a Sprite, Setup loads the named texture or falls
		/// back to the debug texture when no name is given.
		/// </summary>
		public SpriteComponent(JalrezaGame game, string textureName = null)
			: base(game)
		{
			_textureName = textureName;
			_ignoreMargins = true;
		}

		/// <summary>
		/// _ignoreMargins is not set here because Setup copies it from the sprite.
		/// </summary>
		public SpriteComponent(JalrezaGame game, Sprite sprite, ElementComponent elementComponent) : base(game)
		{
			ParentElement = elementComponent;
			_sprite = sprite;
		}

		/// <summary>
		/// NaN (or a NaN-valued width and height) is the marker for "not set", so values set before
		/// Setup win over the Sprite and the defaults. A null width or height is left alone because
		/// it means stretch to the available space.
		/// </summary>
		public override void Setup()
		{
            base.Setup();

		    _camera = _game.Services.GetService<Camera>();

			currentFrame = 0;

			if (_sprite != null)
			{
				Name = _sprite.Name;
				Type = _sprite.Type;

				if (string.IsNullOrEmpty(_textureName))
				{
					_textureName = _sprite.Texture;
				}

				// The name passed to the constructor takes precedence over the Sprite's texture.
				LoadImage(_textureName);

				if (float.IsNaN(_left))
				{
					_left = _sprite.Left;
				}
				if (float.IsNaN(_top))
				{
					_top = _sprite.Top;
				}
				if (float.IsNaN(_right))
				{
					_right = _sprite.Right;
				}
				if (float.IsNaN(_bottom))
				{
					_bottom = _sprite.Bottom;
				}
				if (_width.HasValue && float.IsNaN(_width.Value))
				{
				    _width = _sprite.Width;
				}
				if (_height.HasValue && float.IsNaN(_height.Value))
				{
				    _height = _sprite.Height;
				}
				if (float.IsNaN(_originX))
				{
					_originX = _sprite.OriginX;
				}
				if (float.IsNaN(_originY))
				{
					_originY = _sprite.OriginY;
				}
                if (float.IsNaN(_translateX))
                {
                    _translateX = _sprite.TranslateX;
                }
				if (float.IsNaN(_translateY))
				{
					_translateY = _sprite.TranslateY;
				}
				if (float.IsNaN(_scaleX))
				{
					_scaleX = _sprite.ScaleX;
				}
				if (float.IsNaN(_scaleY))
				{
					_scaleY = _sprite.ScaleY;
				}
				if (float.IsNaN(_rotate))
				{
					_rotate = _sprite.Rotate;
				}

				// Flips, tiling and the margin rule come from the Sprite unconditionally,
				// overwriting anything set before Setup.
				_flipHorizontal = _sprite.FlipHorizontal;
                _flipVertical = _sprite.FlipVertical;
                _tiled = _sprite.Tiled;

				if (_horizontalAlignment == HorizontalAlignment.Unspecified)
				{
					_horizontalAlignment = _sprite.HorizontalAlignment;
				}

				if (_verticalAlignment == VerticalAlignment.Unspecified)
				{
					_verticalAlignment = _sprite.VerticalAlignment;
				}
					
				if (!_alpha.HasValue)
				{
					_alpha = _sprite.Alpha;
				}

				_ignoreMargins = _sprite.IgnoreMargins;

				_spriteEffects = SpriteEffects.None;

                _frames = _sprite.Frames;
			}
			else
			{
			    if (!string.IsNullOrEmpty(_textureName))
			    {
			        LoadImage(_textureName);

			        // Sprite-sheet tiles can be stored at a different scale, so the tile size is
			        // divided by it: a tile 200 wide on a sheet of scale 2 gives a width of 100.
			        var scale = 1f/_contentLoader.GetSpriteSheetScale(Image.SpriteTile.Sheet);

			        if (_width.HasValue && float.IsNaN(_width.Value))
			        {
			            _width = Image.SpriteTile.Width*scale;
			        }
			        if (_height.HasValue && float.IsNaN(_height.Value))
			        {
			            _height = Image.SpriteTile.Height*scale;
			        }
			    }
			    else
			    {
			        Image = new Image
			        {
			            Texture = _contentLoader.GetDebugTexture(),
			        };
			    }

			    // Defaults for anything still unset: zero margins, size, origin, translation and
			    // rotation, unit scale and full alpha of 255. A width set from a texture tile
			    // above is no longer NaN and stays.
			    if (float.IsNaN(_left))
				{
					_left = 0f;
				}
				if (float.IsNaN(_top))
				{
					_top = 0f;
				}
				if (float.IsNaN(_right))
				{
					_right = 0f;
				}

				if (float.IsNaN(_bottom))
				{
					_bottom = 0f;
				}
                if (_width.HasValue && float.IsNaN(_width.Value))
                {
                    _width = 0f;
                }
				if (_height.HasValue && float.IsNaN(_height.Value))
				{
					_height = 0f;
				}

				if (float.IsNaN(_originX))
				{
					_originX = 0f;
				}
				if (float.IsNaN(_originY))
				{
					_originY = 0f;
				}

				if (float.IsNaN(_translateX))
				{
					_translateX = 0f;
				}
				if (float.IsNaN(_translateY))
				{
					_translateY = 0f;
				}

				if (float.IsNaN(_scaleX))
				{
					_scaleX = 1f;
				}
				if (float.IsNaN(_scaleY))
				{
					_scaleY = 1f;
				}

				if (float.IsNaN(_rotate))
				{
					_rotate = 0f;
				}

				if (!_alpha.HasValue)
				{
					_alpha = 255;
				}
			}

			// The frame is applied before the render values so its overrides take part in them.
			// Alpha is computed before color, and CalculateRenderColor then applies _renderAlpha
			// again, so RenderColor ends up with both.
			SetFrame(currentFrame);
            
			CalculateRenderAlpha();
			CalculateRenderColor();
			CalculateRenderGeometry();
		}

		/// <summary>
		/// Throws ArgumentException, naming the parent's element file when there is one, if the
		/// content loader returns no image.
		/// </summary>
		public virtual void LoadImage(string texture)
		{
			if (TextureRenamer != null)
			{
				texture = TextureRenamer(texture);
			}

			Image = _contentLoader.LoadTexture(texture, false);
			if (Image == null)
			{
				throw new ArgumentException("A sprite in element " + (ParentElement != null ? ParentElement.ElementFile : null) + " could not load an Image from texture " + texture);
			}
		}

		public override void Update()
		{
			base.Update();
		}

		public override void Draw()
		{
            base.Draw();

            // The cull test runs only when HardCull is set; otherwise the sprite is always
            // submitted to the batch.
            if (HardCull && !_camera.Bounds.Intersects(_cullBounds))
		    {
                return;
            }

            if (_spriteBatch != null)
			{
				_spriteBatch.Draw(Image.Texture, _renderDestination, _sourceRectangle, RenderColor, _renderRotate, _renderOrigin, _spriteEffects, 0f);
			}
		}

		/// <summary>
		/// Works in the parent's pre-scaled units first and converts to world space at the end.
		/// With no parent it uses the screen instead, and a zero scale on either axis leaves every
		/// render value from the previous call unchanged.
		/// </summary>
		public override void CalculateRenderGeometry()
		{
			base.CalculateRenderGeometry();

		    if (ParentElement == null)
		    {
                CalculateRenderGeometryNullParent();
		        return;
		    }

		    if (_scaleX == 0f || _scaleY == 0f)
		    {
		        return;
		    }

			Rectangle rect;

			if (Image.IsFromSpriteSheet)
			{
				rect = new Rectangle((int) Image.SpriteTile.X, (int) Image.SpriteTile.Y,
					(int) Image.SpriteTile.Width, (int) Image.SpriteTile.Height);
			}
			else
			{
				rect = Image.Texture.Bounds;
			}

			_renderRotate = _rotate;
			// Origin is stored as a fraction of the source size, e.g. 0.5 on a 64-pixel-wide tile
			// gives 32 pixels.
			_renderOrigin = new Vector2(_originX*rect.Width, _originY*rect.Height);
			
			var flipHorizontal = _flipHorizontal;

			// A horizontally flipped parent mirrors the sprite: the flip is toggled, rotation
			// reverses direction and the origin moves to the mirrored side, e.g. origin 0.25 on 64
			// pixels becomes 48.
			if (ParentElement.RelativeFlippedHorizontal)
			{
				flipHorizontal = !flipHorizontal;
				_renderRotate = -_renderRotate;
				_renderOrigin.X = (1f - _originX)*rect.Width;
			}

			_spriteEffects = SpriteEffects.None;
			if (flipHorizontal)
			{
				_spriteEffects |= SpriteEffects.FlipHorizontally;
			}
			if (_flipVertical)
			{
				_spriteEffects |= SpriteEffects.FlipVertically;
			}

			_sourceRectangle = rect;

			_renderPosition = new Vector2(_left, _top);

			Vector2 scale = new Vector2(1f, 1f);
            float width = _width.GetValueOrDefault();
            float height = _height.GetValueOrDefault();

            // In this mode a missing width or height counts as zero, since GetValueOrDefault is
            // used and no stretching happens.
            if (_ignoreMargins)
			{
                scale = new Vector2(width / rect.Width, height / rect.Height);

			    // Horizontal
				if (_horizontalAlignment == HorizontalAlignment.Left || _horizontalAlignment == HorizontalAlignment.Unspecified)
				{
					if (ParentElement.RelativeFlippedHorizontal)
					{
                        _renderPosition.X = ParentElement.PreScaledWidth - width;
					}
				}
				else if (_horizontalAlignment == HorizontalAlignment.Right)
				{
					if (!ParentElement.RelativeFlippedHorizontal)
					{
                        _renderPosition.X = ParentElement.PreScaledWidth - width;
					}
				}
				else if (_horizontalAlignment == HorizontalAlignment.Center || _horizontalAlignment == HorizontalAlignment.CenterAndStretch)
				{
	                _renderPosition.X = (ParentElement.PreScaledWidth - width) * 0.5f;
				}

			    // Vertical
				if (_verticalAlignment == VerticalAlignment.Bottom)
				{
                    _renderPosition.Y = ParentElement.PreScaledHeight - height;
				}
				else if (_verticalAlignment == VerticalAlignment.Middle || _verticalAlignment == VerticalAlignment.MiddleAndStretch)
				{
                    _renderPosition.Y = (ParentElement.PreScaledHeight - height) * 0.5f;
				}
			}
			else
			{
				// Here margins shrink the available area, e.g. parent 300 wide with _left 20 and
				// _right 30 leaves 250, and a null width or height stretches to fill it.
				bool horizontalStretch = false;
				bool verticalStretch = false;

			    var parentWidth = ParentElement.PreScaledWidth - _left - _right;
				var parentHeight = ParentElement.PreScaledHeight - _top - _bottom;

				if (!_width.HasValue)
				{
					width = parentWidth;
					horizontalStretch = true;
				}
				if (!_height.HasValue)
				{
				    height = parentHeight;
					verticalStretch = true;
				}

				// The source is cropped only when an explicit size exceeds the available space,
				// that space is smaller than the source and the parent has an explicit size of its
				// own. E.g. available 250, width 400 and a 400-pixel source give a 250-pixel
				// source and, with scale 1, a drawn width of 250.
				var horizontalFitSourceRectangle =
					parentWidth < _width.GetValueOrDefault() &&
					_width.HasValue &&
					parentWidth < rect.Width
					&& ParentElement.Width.HasValue
					;

				var verticalFitSourceRectangle =
					parentHeight < _height.GetValueOrDefault() &&
					_height.HasValue &&
					parentHeight < rect.Height
					&& ParentElement.Height.HasValue
					;

				// Scale maps source pixels to layout units and is computed before cropping, so the
				// cropped width keeps the same pixels-per-unit ratio.
				scale = new Vector2(width / rect.Width, height / rect.Height);

				if (horizontalFitSourceRectangle)
				{
					_sourceRectangle.Width = (int) parentWidth;
					width = parentWidth*scale.X;
				}
				if (verticalFitSourceRectangle)
				{
					_sourceRectangle.Height = (int) parentHeight;
				    height = parentHeight * scale.Y;
				}

				// Horizontal
				if (!horizontalStretch)
				{
					if (_horizontalAlignment == HorizontalAlignment.Left || _horizontalAlignment == HorizontalAlignment.Unspecified)
					{
						if (ParentElement.RelativeFlippedHorizontal)
						{
                            _renderPosition.X = ParentElement.PreScaledWidth - _left - width;
						}
					}
					else if (_horizontalAlignment == HorizontalAlignment.Right)
					{
						if (!ParentElement.RelativeFlippedHorizontal)
						{
							_renderPosition.X = ParentElement.PreScaledWidth - _right - width;
						}

						// With right alignment the crop keeps the right end of the image: in the
						// 400 to 250 example the source X moves by 150; centering moves it by
						// half, 75.
						if (horizontalFitSourceRectangle)
						{
							_sourceRectangle.X += (int) (rect.Width - parentWidth);
							if (_flipHorizontal)
							{
								_renderPosition.X -= _left;
							}
						}
					}
					else if (_horizontalAlignment == HorizontalAlignment.Center || _horizontalAlignment == HorizontalAlignment.CenterAndStretch)
					{
						if (horizontalFitSourceRectangle)
						{
							_sourceRectangle.X += (int) ((rect.Width - parentWidth)*0.5f);
						}
                        // Centering within the margins: parent 300, width 100, _left 20, _right 30
                        // gives (300 - 100 + 20 - 30) / 2 = 95.
                        _renderPosition.X = (ParentElement.PreScaledWidth - width + _left - _right) * 0.5f;
					}

					// The origin is in source pixels, so when the source start moves right the
					// origin moves left by the same amount and stays on the same texture point.
					_renderOrigin.X += rect.X - _sourceRectangle.X;
				}

                // Vertical
				if (!verticalStretch)
				{
					if (_verticalAlignment == VerticalAlignment.Top || _verticalAlignment == VerticalAlignment.Unspecified)
					{
						if (ParentElement.RelativeFlippedVertical)
						{
						    _renderPosition.Y = ParentElement.PreScaledHeight - _top - height;
						}
					}
					else if (_verticalAlignment == VerticalAlignment.Bottom)
					{
					    if (!ParentElement.RelativeFlippedVertical)
					    {
					        _renderPosition.Y = ParentElement.PreScaledHeight - _bottom - height;
					    }

					    if (verticalFitSourceRectangle)
					    {
					        _sourceRectangle.Y += (int) (rect.Height - parentHeight);
					        if (_flipVertical)
					        {
					            _renderPosition.Y -= _top;
					        }
					    }
					}
					else if (_verticalAlignment == VerticalAlignment.Middle || _verticalAlignment == VerticalAlignment.MiddleAndStretch)
					{
						if (verticalFitSourceRectangle)
						{
							_sourceRectangle.Y += (int) ((rect.Height - parentHeight)*0.5f);
						}
					    _renderPosition.Y = (ParentElement.PreScaledHeight - height + _top - _bottom) * 0.5f;
					}

					if (!WTFMargins)
					{
						_renderOrigin.Y += rect.Y - _sourceRectangle.Y;
					}
				}
			}

            // Translation follows the parent's flips, so a mirrored parent moves the sprite the
            // opposite way.
            if (ParentElement.RelativeFlippedHorizontal)
			{
				_renderPosition.X -= _translateX;
			}
			else
			{
				_renderPosition.X += _translateX;
			}
			if (ParentElement.RelativeFlippedVertical)
			{
				_renderPosition.Y -= _translateY;
			}
			else
			{
				_renderPosition.Y += _translateY;
			}

		    // Everything so far is in the parent's unscaled units; the parent's inherited scale
		    // and its location turn it into world space.
		    _renderPosition.X *= ParentElement.InheritedScaleX;
		    _renderPosition.Y *= ParentElement.InheritedScaleY;

		    _renderPosition += ParentElement.PreRotatedLocation;

			// Location is recorded before the origin offset, so it is the top-left corner and not
			// the origin point.
			_location = _renderPosition;

			_worldOrigin = _renderOrigin * scale;

		    _worldOrigin.X *= ParentElement.InheritedScaleX;
		    _worldOrigin.Y *= ParentElement.InheritedScaleY;

			// SpriteBatch.Draw places the origin at the destination position, so the position is
			// moved to the origin point, keeping the top-left at _location.
			_renderPosition += _worldOrigin;

			// The origin point is rotated about the parent's pre-rotation world origin with the
			// standard 2D rotation, then shifted by the parent's rotation delta, and the parent's
			// rotation is added to the sprite's.
			if (ParentElement.RelativeRotation != 0f)
			{
				double cosRot = Math.Cos(ParentElement.RelativeRotation);
				double sinRot = Math.Sin(ParentElement.RelativeRotation);
				float x = _renderPosition.X - ParentElement.PreRotatedWorldOrigin.X;
				float y = _renderPosition.Y - ParentElement.PreRotatedWorldOrigin.Y;
				_renderPosition.X = (float) ((cosRot*x) - (sinRot*y) + ParentElement.PreRotatedWorldOrigin.X);
				_renderPosition.Y = (float) ((sinRot*x) + (cosRot*y) + ParentElement.PreRotatedWorldOrigin.Y);

				_renderPosition += ParentElement.RotationDelta;

				_renderRotate += ParentElement.RelativeRotation;
			}

            _renderDestination.X = (int)Math.Round(_renderPosition.X);
            _renderDestination.Y = (int)Math.Round(_renderPosition.Y);
            // Final size includes the sprite's own scale and the parent's, e.g. width 100, _scaleX
            // 1.5 and inherited scale 2 give 300.
            _renderDestination.Width = (int)Math.Round(width * _scaleX * ParentElement.InheritedScaleX);
            _renderDestination.Height = (int)Math.Round(height * _scaleY * ParentElement.InheritedScaleY);

            _cullBounds = new Rectangle();

            // A rotated sprite is bounded by a square centered on its origin point whose half-size
            // is the larger side times MaxHypotenuseRatio; otherwise the box is the unrotated
            // destination from _location.
            if (HardCull && (_rotate != 0f || ParentElement.RelativeRotation != 0f))
            {
                float maxSize;
                if (_renderDestination.Height > _renderDestination.Width)
                {
                    maxSize = _renderDestination.Height * MaxHypotenuseRatio;
                }
                else
                {
                    maxSize = _renderDestination.Width * MaxHypotenuseRatio;
                }
                _cullBounds.X = (int)(_renderPosition.X - maxSize);
                _cullBounds.Y = (int)(_renderPosition.Y - maxSize);
                _cullBounds.Width = (int)(maxSize * 2);
                _cullBounds.Height = (int) (maxSize*2);
            }
            else
            {
                _cullBounds.X = (int)_location.X;
                _cullBounds.Y = (int)_location.Y;
                _cullBounds.Width = _renderDestination.Width;
                _cullBounds.Height = _renderDestination.Height;
            }

		    // Tiling is rejected for sprite-sheet images by throwing. For plain textures the
		    // source rectangle is set to the layout size, which can exceed the texture, and the
		    // origin is taken in those same units.
		    if (_tiled)
			{
                if (Image.IsFromSpriteSheet)
			    {
                    throw new Exception();
                }

			    _renderOrigin.X = _originX*width;
                _renderOrigin.Y = _originY*height;

                _sourceRectangle = new Rectangle(0, 0, (int)width, (int)height);
			}
		}

        /// <summary>
        /// Screen-space version of the geometry step: the screen size takes the parent's place,
        /// with no parent flips, inherited scale or parent rotation. Left and Top alignment simply
        /// keep _left and _top.
        /// </summary>
        public void CalculateRenderGeometryNullParent()
        {
            base.CalculateRenderGeometry();

            if (_scaleX == 0f || _scaleY == 0f)
            {
                return;
            }

            Rectangle rect;

            if (Image.IsFromSpriteSheet)
            {
                rect = new Rectangle((int)Image.SpriteTile.X, (int)Image.SpriteTile.Y,
                    (int)Image.SpriteTile.Width, (int)Image.SpriteTile.Height);
            }
            else
            {
                rect = Image.Texture.Bounds;
            }

            _renderRotate = _rotate;
            _renderOrigin = new Vector2(_originX * rect.Width, _originY * rect.Height);

            _spriteEffects = SpriteEffects.None;
            if (_flipHorizontal)
            {
                _spriteEffects |= SpriteEffects.FlipHorizontally;
            }
            if (_flipVertical)
            {
                _spriteEffects |= SpriteEffects.FlipVertically;
            }

            _sourceRectangle = rect;

            _renderPosition = new Vector2(_left, _top);

            Vector2 scale = new Vector2(1f, 1f);
            float width = _width.GetValueOrDefault();
            float height = _height.GetValueOrDefault();

            if (_ignoreMargins)
            {
                scale = new Vector2(width / rect.Width, height / rect.Height);

                // Horizontal
                if (_horizontalAlignment == HorizontalAlignment.Right)
                {
                    _renderPosition.X = Screen.Width - width;
                }
                else if (_horizontalAlignment == HorizontalAlignment.Center || _horizontalAlignment == HorizontalAlignment.CenterAndStretch)
                {
                    _renderPosition.X = (Screen.Width - width) * 0.5f;
                }

                // Vertical
                if (_verticalAlignment == VerticalAlignment.Bottom)
                {
                    _renderPosition.Y = Screen.Height - height;
                }
                else if (_verticalAlignment == VerticalAlignment.Middle || _verticalAlignment == VerticalAlignment.MiddleAndStretch)
                {
                    _renderPosition.Y = (Screen.Height - height) * 0.5f;
                }
            }
            else
            {
                bool horizontalStretch = false;
                bool verticalStretch = false;

                var parentWidth = Screen.Width - _left - _right;
                var parentHeight = Screen.Height - _top - _bottom;

                if (!_width.HasValue)
                {
                    width = parentWidth;
                    horizontalStretch = true;
                }
                if (!_height.HasValue)
                {
                    height = parentHeight;
                    verticalStretch = true;
                }

                // Unlike the parented path, cropping here does not depend on any explicit size of
                // the screen.
                var horizontalFitSourceRectangle =
                    parentWidth < _width.GetValueOrDefault() &&
                    _width.HasValue &&
                    parentWidth < rect.Width;

                var verticalFitSourceRectangle =
                    parentHeight < _height.GetValueOrDefault() &&
                    _height.HasValue &&
                    parentHeight < rect.Height;

                scale = new Vector2(width / rect.Width, height / rect.Height);

                if (horizontalFitSourceRectangle)
                {
                    _sourceRectangle.Width = (int)parentWidth;
                    width = parentWidth * scale.X;
                }
                if (verticalFitSourceRectangle)
                {
                    _sourceRectangle.Height = (int)parentHeight;
                    height = parentHeight * scale.Y;
                }

                // Horizontal
                if (!horizontalStretch)
                {
                    if (_horizontalAlignment == HorizontalAlignment.Right)
                    {
                        _renderPosition.X = Screen.Width - _right - width;

                        if (horizontalFitSourceRectangle)
                        {
                            _sourceRectangle.X += (int)(rect.Width - parentWidth);
                            if (_flipHorizontal)
                            {
                                _renderPosition.X -= _left;
                            }
                        }
                    }
                    else if (_horizontalAlignment == HorizontalAlignment.Center || _horizontalAlignment == HorizontalAlignment.CenterAndStretch)
                    {
                        if (horizontalFitSourceRectangle)
                        {
                            _sourceRectangle.X += (int)((rect.Width - parentWidth) * 0.5f);
                        }
                        _renderPosition.X = (Screen.Width - width + _left - _right) * 0.5f;
                    }

                    _renderOrigin.X += rect.X - _sourceRectangle.X;
                }

                // Vertical
                if (!verticalStretch)
                {
                    if (_verticalAlignment == VerticalAlignment.Bottom)
                    {
                        _renderPosition.Y = Screen.Height - _bottom - height;

                        if (verticalFitSourceRectangle)
                        {
                            _sourceRectangle.Y += (int)(rect.Height - parentHeight);
                            if (_flipVertical)
                            {
                                _renderPosition.Y -= _top;
                            }
                        }
                    }
                    else if (_verticalAlignment == VerticalAlignment.Middle || _verticalAlignment == VerticalAlignment.MiddleAndStretch)
                    {
                        if (verticalFitSourceRectangle)
                        {
                            _sourceRectangle.Y += (int)((rect.Height - parentHeight) * 0.5f);
                        }
                        _renderPosition.Y = (Screen.Height - height + _top - _bottom) * 0.5f;
                    }

                    _renderOrigin.Y += rect.Y - _sourceRectangle.Y;
                }
            }
            
            // The origin offset uses only the stretch scale, as there is no inherited scale to
            // apply.
            _worldOrigin = _renderOrigin * scale;

            _renderPosition.X += _translateX;
            _renderPosition.Y += _translateY;

            _location = _renderPosition;

            _renderPosition += _worldOrigin;

            _renderDestination.X = (int)Math.Round(_renderPosition.X);
            _renderDestination.Y = (int)Math.Round(_renderPosition.Y);
            _renderDestination.Width = (int)Math.Round(width * _scaleX);
            _renderDestination.Height = (int)Math.Round(height * _scaleY);

            _cullBounds = new Rectangle();

            // Only the sprite's own rotation counts here, and the square box is centered on the
            // middle of the unrotated destination rather than on the origin point.
            if (HardCull && _rotate != 0f)
            {
                float maxSize;
                if (_renderDestination.Height > _renderDestination.Width)
                {
                    maxSize = _renderDestination.Height * MaxHypotenuseRatio;
                }
                else
                {
                    maxSize = _renderDestination.Width * MaxHypotenuseRatio;
                }
                _cullBounds.X = (int)(_location.X + _renderDestination.Width * 0.5f - maxSize);
                _cullBounds.Y = (int)(_location.Y + _renderDestination.Height * 0.5f - maxSize);
                _cullBounds.Width = (int)(maxSize * 2);
                _cullBounds.Height = (int)(maxSize * 2);
            }
            else
            {
                _cullBounds.X = (int)_location.X;
                _cullBounds.Y = (int)_location.Y;
                _cullBounds.Width = _renderDestination.Width;
                _cullBounds.Height = _renderDestination.Height;
            }

            if (_tiled)
            {
                if (Image.IsFromSpriteSheet)
                {
                    throw new Exception();
                }

                _renderOrigin.X = _originX * width;
                _renderOrigin.Y = _originY * height;

                _sourceRectangle = new Rectangle(0, 0, (int)width, (int)height);
            }
        }

		/// <summary>
		/// The sprite's alpha is scaled by the parent's alpha percentage, e.g. 200 at 0.5 gives
		/// 100, and the result is cast to a byte; with no parent the alpha is used as is, and a
		/// null alpha counts as zero.
		/// </summary>
		public override void CalculateRenderAlpha()
		{
			base.CalculateRenderAlpha();

			if (ParentElement != null)
			{
				_renderAlpha = (byte) (_alpha.GetValueOrDefault()*ParentElement.AlphaPercent);
			}
			else
			{
				_renderAlpha = _alpha.GetValueOrDefault();
			}

			RenderColor = _inheritedColor;
			ColorUtil.ApplyAlpha(ref RenderColor, _renderAlpha);
		}

		/// <summary>
		/// The parent's render color is combined in unless IgnoreParentColor is set or there is no
		/// parent; alpha is then applied from the last computed _renderAlpha.
		/// </summary>
		public override void CalculateRenderColor()
		{
			base.CalculateRenderColor();

			_inheritedColor = _color;

			if (!IgnoreParentColor && ParentElement != null)
			{
				ColorUtil.ApplyParentColor(ref _inheritedColor, ref ParentElement.RenderColor);
			}

			RenderColor = _inheritedColor;
			ColorUtil.ApplyAlpha(ref RenderColor, _renderAlpha);
		}

		/// <summary>
		/// Overrides go through the public properties, not the fields, so any side effects of their
		/// setters happen too, including the flip setters marking geometry invalid.
		/// </summary>
		public override void SetFrame(short frame)
		{
			base.SetFrame(frame);

			currentFrame = frame;

			// The frame number is still stored when animation is ignored or the component has no
			// frames, so only the overrides are skipped.
			if (IgnoreAnimation || _frames == null)
			{
				return;
			}

			Frame value;
			// Only values present in the frame are applied, so anything a frame leaves out keeps
			// the value set earlier, including values set by earlier frames; a frame number
			// missing from the table changes nothing.
			if (_frames.TryGetValue(currentFrame, out value))
			{
				if (value.Left.HasValue)
				{
					Left = value.Left.Value;
				}
				if (value.Top.HasValue)
				{
					Top = value.Top.Value;
				}
				if (value.Right.HasValue)
				{
					Right = value.Right.Value;
				}
				if (value.Bottom.HasValue)
				{
					Bottom = value.Bottom.Value;
				}
                if (value.Width.HasValue)
                {
                    Width = value.Width.Value;
                }

				if (value.Height.HasValue)
				{
					Height = value.Height.Value;
				}

                if (value.OriginX.HasValue)
                {
                    OriginX = value.OriginX.Value;
                }
                if (value.OriginY.HasValue)
                {
                    OriginY = value.OriginY.Value;
                }
				if (value.Alpha.HasValue)
				{
					Alpha = value.Alpha.Value;
				}
                if (value.Rotate.HasValue)
                {
                    Rotate = value.Rotate.Value;
                }
                if (value.ScaleX.HasValue)
                {
                    ScaleX = value.ScaleX.Value;
                }
                if (value.ScaleY.HasValue)
                {
                    ScaleY = value.ScaleY.Value;
                }
                if (value.TranslateX.HasValue)
				{
					TranslateX = value.TranslateX.Value;
				}
                if (value.TranslateY.HasValue)
				{
					TranslateY = value.TranslateY.Value;
				}
				if (value.FlipHorizontal.HasValue)
				{
					FlippedHorizontal = (bool) value.FlipHorizontal;
				}
				if (value.FlipVertical.HasValue)
				{
					FlippedVertical = (bool) value.FlipVertical;
				}
			}
		}
	}
}
