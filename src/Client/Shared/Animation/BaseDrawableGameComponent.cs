/*
 * Holds layout, transform, opacity and color settings for a drawable component and turns changes
 * into deferred recalculation. Each setter stores its value and raises one of three invalid flags:
 * geometry, alpha or color. Update checks the three flags and calls the matching Calculate method.
 * The base Calculate methods only clear their flag, so any actual derivation happens in overrides.
 * The constructor caches the SpriteBatch and ContentLoader from the game's services for use while
 * drawing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Jalreza.Core;

namespace Jalreza.XNA
{
    public class BaseDrawableGameComponent : BaseGameComponent
    {
        #region Property
        public string Name;
        public string Type;
        public ElementComponent ParentElement;

        /// <summary>
        /// The constructor sets this to 0; SetFrame here is empty, and this class never assigns
        /// _frames.
        /// </summary>
        protected short currentFrame;
        protected Dictionary<short, Frame> _frames;

        /// <summary>
        /// Every geometry setter raises this, and only CalculateRenderGeometry clears it.
        /// </summary>
        public bool RenderGeometryInvalid;
        /// <summary>
        /// Geometry fields start as NaN rather than 0, so an unset value differs from a real zero;
        /// tests must use float.IsNaN, since NaN equals nothing, not even itself.
        /// </summary>
        protected float _left = float.NaN;
        protected float _top = float.NaN;
        protected float _right = float.NaN;
        protected float _bottom = float.NaN;
        protected float _translateX = float.NaN;
        protected float _translateY = float.NaN;
        /// <summary>
        /// Nullable yet initialised to NaN, so null and NaN are two distinct states to check for.
        /// </summary>
        protected float? _width = float.NaN;
        protected float? _height = float.NaN;
        protected float _originX = float.NaN;
        protected float _originY = float.NaN;
        protected float _scaleX = float.NaN;
        protected float _scaleY = float.NaN;
        protected float _rotate = float.NaN;
        protected HorizontalAlignment _horizontalAlignment = HorizontalAlignment.None;
        protected VerticalAlignment _verticalAlignment = VerticalAlignment.None;

        public bool RenderAlphaInvalid;
        /// <summary>
        /// Null until Alpha is first assigned; until then the Alpha getter reports 0.
        /// </summary>
        protected byte? _alpha;
        /// <summary>
        /// Derived opacity; this class itself only ever stores the initial 255 here.
        /// </summary>
        protected byte _renderAlpha = 255;

        public Color RenderColor;
        public bool RenderColorInvalid;
        protected Color _color = Color.White;

        protected SpriteBatch _spriteBatch;
        protected ContentLoader _contentLoader;

        /// <summary>
        /// Setters do not compare against the old value, so assigning the same value still marks
        /// geometry for recalculation on the next Update.
        /// </summary>
        public float Left
        {
            get { return _left; }
            set
            {
                _left = value;
                RenderGeometryInvalid = true;
            }
        }
        public float Top
        {
            get { return _top; }
            set
            {
                _top = value;
                RenderGeometryInvalid = true;
            }
        }
        public float Right
        {
            get { return _right; }
            set
            {
                _right = value;
                RenderGeometryInvalid = true;
            }
        }
        public float Bottom
        {
            get { return _bottom; }
            set
            {
                _bottom = value;
                RenderGeometryInvalid = true;
            }
        }
        public float TranslateX
        {
            get { return _translateX; }
            set
            {
                _translateX = value;
                RenderGeometryInvalid = true;
            }
        }
        public float TranslateY
        {
            get { return _translateY; }
            set
            {
                _translateY = value;
                RenderGeometryInvalid = true;
            }
        }
        public virtual float? Width
        {
            get { return _width; }
            set
            {
                _width = value;
                RenderGeometryInvalid = true;
            }
        }
        public virtual float? Height
        {
            get { return _height; }
            set
            {
                _height = value;
                RenderGeometryInvalid = true;
            }
        }
        public float OriginX
        {
            get { return _originX; }
            set
            {
                _originX = value;
                RenderGeometryInvalid = true;
            }
        }
        public float OriginY
        {
            get { return _originY; }
            set
            {
                _originY = value;
                RenderGeometryInvalid = true;
            }
        }
        public float ScaleX
        {
            get { return _scaleX; }
            set
            {
                _scaleX = value;
                RenderGeometryInvalid = true;
            }
        }
        public float ScaleY
        {
            get { return _scaleY; }
            set
            {
                _scaleY = value;
                RenderGeometryInvalid = true;
            }
        }
        public virtual float Rotate
        {
            get { return _rotate; }
            set
            {
                _rotate = value;
                RenderGeometryInvalid = true;
            }
        }
        public HorizontalAlignment HorizontalAlignment
        {
            get { return _horizontalAlignment; }
            set
            {
                _horizontalAlignment = value;
                RenderGeometryInvalid = true;
            }
        }
        public VerticalAlignment VerticalAlignment
        {
            get { return _verticalAlignment; }
            set
            {
                _verticalAlignment = value;
                RenderGeometryInvalid = true;
            }
        }
        public byte Alpha
        {
            // An Alpha never assigned reads as 0, although _renderAlpha starts at 255.
            get { return _alpha ?? 0; }
            set
            {
                _alpha = value;
                RenderAlphaInvalid = true;
            }
        }
        public float AlphaPercent
        {
            // Reads the derived _renderAlpha, not Alpha: 255 gives 1.0 and 128 gives about 0.502.
            get { return _renderAlpha / 255f; }
        }
        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                RenderColorInvalid = true;
            }
        }

        public virtual Vector2 Location
        {
            get
            {
                // A coordinate is NaN while its Left or Top is still unset.
                return new Vector2(_left, _top);
            }
        }
        #endregion

        #region Constructor
        public BaseDrawableGameComponent(JalrezaGame game) 
            : base(game)
        {
            // Looked up once at construction, so both services must already be registered before
            // any component is created.
            this._spriteBatch = _game.Services.GetService<SpriteBatch>();
            this._contentLoader = _game.Services.GetService<ContentLoader>();

            this.currentFrame = 0;
        }
        #endregion

        public override void Update()
        {
            // Each flag is checked independently, so only changed categories are recalculated, and
            // a property set after this Update takes effect on the next one.
            if (this.RenderGeometryInvalid)
                this.CalculateRenderGeometry();

            if (this.RenderAlphaInvalid)
                this.CalculateRenderAlpha();

            if (this.RenderColorInvalid)
                this.CalculateRenderColor();
        }

        public override void Draw()
        {
            base.Draw();
        }
        
        /// <summary>
        /// These base versions only clear their flag; an override that skips calling base leaves
        /// the flag set and recalculates on every Update.
        /// </summary>
        public virtual void CalculateRenderGeometry()
        {
            this.RenderGeometryInvalid = false;
        }
        public virtual void CalculateRenderAlpha()
        {
            this.RenderAlphaInvalid = false;
        }
        public virtual void CalculateRenderColor()
        {
            this.RenderColorInvalid = false;
        }
        public virtual void SetFrame(short frame)
        {
        }
    }
}
