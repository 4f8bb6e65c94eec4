/*
 * Runs one animated, clickable UI element loaded from an element definition, either at the top
 * level or nested inside a parent element. Setup resolves the definition and fills every layout
 * property still holding its "unset" marker (NaN, null, FromParent or an unset flag) from the
 * Element or ChildElement. It then queues a first state and computes render color, alpha and
 * geometry. State changes are deferred: SetState only records a pending state, and the next
 * enabled Update calls ApplyNewState, which builds or reuses an ElementStateComponent. Update then
 * advances the frame timer, updates the state component and handles press coloring and
 * click-on-release. CalculateRenderGeometry places the element on the screen for roots, or in its
 * parent's space for children, then pushes the refresh down through the state component so
 * descendants recompute from the parent's finished values.
 */
using Jalreza.Core;
using Jalreza.Core.Conversion;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalreza.XNA
{
    /// <summary>
    /// Shows one ElementStateComponent at a time, for CurrentState. That component holds the
    /// sprites, text objects and child elements made through CreateSprite, CreateTextObject and
    /// CreateChildElement. GetState reads _states, which Setup assigns, so Setup has to run before
    /// any state lookup.
    /// </summary>
    public class ElementComponent : BaseDrawableGameComponent
    {
        /// <summary>
        /// Resolved in the constructor from the game's service container. The "as" casts leave a
        /// field null when GetService returns nothing of that type.
        /// </summary>
        protected Builder _builder;
        protected BinaryLoader _binaryLoader;
        protected InputManager _inputManager;
        protected SoundManager _soundManager;
        protected ScreenManager _screenManager;
        protected Camera _camera;

        /// <summary>
        /// Assigned by ApplyNewState from the pending _newState, so a SetState call is not
        /// reflected here until the next enabled Update.
        /// </summary>
        public ElementState CurrentState;
        /// <summary>
        /// The state to switch to when clicked, looked up from the current state component's
        /// ClickState in ApplyNewState. When it is null and OnClickAction is also null, Update does
        /// no click detection.
        /// </summary>
        protected ElementState _clickState;
        public string ElementFile;
        public Element Element;
        public ChildElement ChildElement;
        /// <summary>
        /// Created lazily and filled only when ReuseStates is true. It is keyed by state name, so
        /// each state's component is built once and then Reset on later visits.
        /// </summary>
        protected Dictionary<string, ElementStateComponent> _cachedStates;

        /// <summary>
        /// A non-null value means a state change is queued. ApplyNewState consumes it and clears it
        /// at the start of the next enabled Update.
        /// </summary>
        protected ElementState _newState = null;
        protected ElementStateComponent _stateComponent;
        public ElementStateComponent StateComponent
        {
            get
            {
                return _stateComponent;
            }
        }

        /// <summary>
        /// Refers to Element.States, set in Setup. GetState searches this list.
        /// </summary>
        protected List<ElementState> _states;

        protected Vector2 _location;
        public override Vector2 Location
        {
            get
            {
                return _location;
            }
        }

        /// <summary>
        /// The final location before any parent rotation is applied. GetRotatedAABB uses it as the
        /// corner of the unrotated rectangle.
        /// </summary>
        public Vector2 PreRotatedLocation = new Vector2();

        public bool RelativeFlippedHorizontal
        {
            get
            {
                return _relativeFlippedHorizontal;
            }
        }
        /// <summary>
        /// The effective flip after combining with the parent's relative flip. A flipped child
        /// inside a flipped parent ends up unflipped.
        /// </summary>
        protected bool _relativeFlippedHorizontal;
        /// <summary>
        /// Set by the FlippedHorizontal setter so Setup doesn't overwrite a value assigned before
        /// it. Setup's own assignment goes through the setter too, so it also raises this flag.
        /// </summary>
        protected bool _flippedHorizontalSet = false;
        protected bool _flippedHorizontal;
        public bool FlippedHorizontal
        {
            get
            {
                return _flippedHorizontal;
            }
            set
            {
                _flippedHorizontalSet = true;
                _flippedHorizontal = value;
                // Flipping changes placement, so the geometry is marked for recalculation.
                RenderGeometryInvalid = true;
            }
        }
        public bool RelativeFlippedVertical
        {
            get
            {
                return _relativeFlippedVertical;
            }
        }
        protected bool _relativeFlippedVertical;
        protected bool _flippedVerticalSet = false;
        protected bool _flippedVertical;
        public bool FlippedVertical
        {
            get
            {
                return _flippedVertical;
            }
            set
            {
                _flippedVerticalSet = true;
                _flippedVertical = value;
                RenderGeometryInvalid = true;
            }
        }

        /// <summary>
        /// Own _rotate plus the parent's RelativeRotation, accumulated down the tree. It is passed
        /// to Math.Cos/Sin, so it is in radians.
        /// </summary>
        public float RelativeRotation;
        /// <summary>
        /// How far the world origin moved because of the parent's rotation. Roots reset it to zero.
        /// </summary>
        public Vector2 RotationDelta;

        /// <summary>
        /// Unscaled size. A null _width or _height falls back to the screen size for roots, or to
        /// the parent's pre-scaled size minus margins for children.
        /// </summary>
        public float PreScaledWidth;
        public float PreScaledHeight;
        /// <summary>
        /// The product of this element's scale and its ancestors' inherited scales. With
        /// IgnoreParentScale it is just the element's own scale.
        /// </summary>
        public float InheritedScaleX;
        public float InheritedScaleY;
        /// <summary>
        /// Location plus _relativeOrigin, before the parent's rotation. Children rotate their
        /// location around this point of their parent.
        /// </summary>
        protected Vector2 _preRotatedWorldOrigin;
        public Vector2 PreRotatedWorldOrigin
        {
            get
            {
                return _preRotatedWorldOrigin;
            }
        }
        /// <summary>
        /// The origin after rotating about the parent's WorldOrigin. Children rotate their own
        /// origin around it.
        /// </summary>
        protected Vector2 _worldOrigin;
        public Vector2 WorldOrigin
        {
            get
            {
                return _worldOrigin;
            }
        }
        /// <summary>
        /// Offset of the origin from the location, in units scaled by this element's own scale
        /// only.
        /// </summary>
        protected Vector2 _relativeOrigin;
        public Vector2 RelativeOrigin
        {
            get
            {
                return _relativeOrigin;
            }
        }

        /// <summary>
        /// Integer screen rectangle with truncated coordinates. Update uses it for hit tests and
        /// Draw uses it for HardCull. Its size is never rotated.
        /// </summary>
        protected Rectangle _worldRectangle;
        public Rectangle WorldRectangle
        {
            get
            {
                return _worldRectangle;
            }
        }

        protected Vector2 _center;
        public Vector2 Center
        {
            get
            {
                return _center;
            }
        }

        /// <summary>
        /// With CalculateAABB, this is the axis-aligned box around the rotated rectangle. Otherwise
        /// it is just _worldRectangle.
        /// </summary>
        public Rectangle AABB;
        public bool CalculateAABB = true;
        /// <summary>
        /// When true, GetRotatedAABB stores the four rotated corners in OBB. That method runs only
        /// while CalculateAABB is true.
        /// </summary>
        public bool CalculateOBB = false;
        public Vector2[] OBB;

        /// <summary>
        /// Replaced with a new empty list on every ApplyNewState and filled by CreateChildElement.
        /// </summary>
        protected List<ElementComponent> _childElementComponents;
        public List<ElementComponent> ChildElementComponents
        {
            get
            {
                return _childElementComponents;
            }
        }

        /// <summary>
        /// Time accumulated toward the next frame step, compared against _frameDuration in
        /// UpdateFrameCounter.
        /// </summary>
        protected float _frameTimer;
        protected float _frameDuration;
        public float FrameDuration
        {
            get
            {
                return _frameDuration;
            }
        }

        /// <summary>
        /// If left empty, Setup takes it from the Element or ChildElement. If no state has that
        /// name, the first state in the list is used.
        /// </summary>
        public string InitialStateName;

        /// <summary>
        /// Invoked by OnClick. Its presence alone turns on hit testing and press coloring in
        /// Update, even without a click state.
        /// </summary>
        public Action<ElementComponent> OnClickAction;
        public Action<ElementComponent> OnClickFinishedAction;
        /// <summary>
        /// When true, Draw returns early if _worldRectangle doesn't intersect the camera bounds.
        /// </summary>
        public bool HardCull = false;

        /// <summary>
        /// Works like _flippedHorizontalSet: once AltFlip is assigned, Setup keeps that value
        /// instead of Element.AltFlip.
        /// </summary>
        protected bool _altFlipSet = false;
        protected bool _altFlip = false;
        /// <summary>
        /// For a flipped child, AltFlip mirrors Left/Right and Top/Bottom placement inside the
        /// parent and subtracts the translate and origin-scale shift instead of adding it.
        /// </summary>
        public bool AltFlip
        {
            get
            {
                return _altFlip;
            }
            set
            {
                _altFlipSet = true;
                _altFlip = value;
            }
        }
        /// <summary>
        /// When true, the child is sized and placed with its own scale only, and offsets are
        /// measured against the parent's scaled WorldRectangle.
        /// </summary>
        public bool IgnoreParentScale = false;

        public Color DefaultColor
        {
            get
            {
                return _defaultColor;
            }
            set
            {
                _defaultColor = value;
            }
        }
        public Color PressOverColor
        {
            get
            {
                return _pressOverColor;
            }
            set
            {
                _pressOverColor = value;
            }
        }

        /// <summary>
        /// Update switches Color between these two while the pointer is over a clickable element
        /// and GrayOnPressed is set.
        /// </summary>
        protected Color _defaultColor = Color.White;
        protected Color _pressOverColor = Color.Gray;
        public bool GrayOnPressed = true;

        /// <summary>
        /// Resuse Expanded and Collapsed states during click state
        /// </summary>
        public bool ReuseStates;

        /// <summary>
        /// Caches the services that Setup, Update, Draw and the Create methods rely on.
        /// </summary>
        public ElementComponent(JalrezaGame game) : base(game)
        {
            _builder = _game.Services.GetService(typeof(Builder)) as Builder;
            _binaryLoader = _game.Services.GetService(typeof(BinaryLoader)) as BinaryLoader;
            _camera = _game.Services.GetService(typeof(Camera)) as Camera;
            _inputManager = _game.Services.GetService(typeof(InputManager)) as InputManager;
            _soundManager = _game.Services.GetService(typeof(SoundManager)) as SoundManager;
            _screenManager = _game.Services.GetService(typeof(ScreenManager)) as ScreenManager;
        }

        /// <summary>
        /// Compares by name against the state currently shown. It returns false before the first
        /// ApplyNewState.
        /// </summary>
        public bool IsState(string stateName)
        {
            return CurrentState != null && CurrentState.Name == stateName;
        }
        /// <summary>
        /// Checks the queued state, which is not yet applied. It returns false once Update has
        /// consumed it.
        /// </summary>
        public bool IsNewState(string newStateName)
        {
            return _newState != null && _newState.Name == newStateName;
        }

        /// <summary>
        /// Ordering matters here: the base Setup runs first, then the definition is resolved, unset
        /// properties are defaulted, the first state is queued, and the render values are computed
        /// last because they read the defaulted fields.
        /// </summary>
        public override void Setup()
        {
            base.Setup();
            // An Element assigned directly wins over ElementFile. A missing file and a missing
            // name both throw.
            if (Element == null)
            {
                if (!string.IsNullOrEmpty(ElementFile))
                {
                    Element = _binaryLoader.LoadElement(ElementFile);
                    if (Element == null)
                    {
                        throw new Exception("ElementFile is not a file name that exists in this project");
                    }
                }
                else
                {
                    throw new Exception("ElementComponents need an Element or ElementFile string to load an element, or they're pretty much useless");
                }
            }

            // Keeps ElementFile consistent with the Element actually used, including one assigned
            // directly.
            ElementFile = Element.File;

            _states = Element.States;
            // For example, 24 frames per second gives about 0.0417 per frame. A FramesPerSecond of
            // 0 gives infinity, so after the first step UpdateFrameCounter never steps again.
            _frameDuration = 1f / Element.FramesPerSecond;

            // A root element takes its defaults from the Element. An element created for a
            // ChildElement takes them from the ChildElement, which describes its placement inside
            // the parent.
            if (ChildElement == null)
            {
                if (string.IsNullOrEmpty(InitialStateName))
                {
                    InitialStateName = Element.InitialState;
                }
                // NaN marks a property as not set by the caller. Missing Element margins become 0
                // through GetValueOrDefault.
                if (float.IsNaN(_left))
                {
                    _left = (float)Element.Left.GetValueOrDefault();
                }
                if (float.IsNaN(_top))
                {
                    _top = (float)Element.Top.GetValueOrDefault();
                }
                if (float.IsNaN(_right))
                {
                    _right = (float)Element.Right.GetValueOrDefault();
                }
                if (float.IsNaN(_bottom))
                {
                    _bottom = (float)Element.Bottom.GetValueOrDefault();
                }
                // Only a width holding NaN is replaced. A null width stays null and means "fill
                // the available space" in CalculateRenderGeometry.
                if (_width.HasValue && float.IsNaN(_width.Value))
                {
                    _width = Element.Width.HasValue ? (float)Element.Width.Value : (float?)null;
                }
                if (_height.HasValue && float.IsNaN(_height.Value))
                {
                    _height = Element.Height.HasValue ? (float)Element.Height.Value : (float?)null;
                }
                if (float.IsNaN(_originX))
                {
                    _originX = Element.OriginX ?? 0f;
                }
                if (float.IsNaN(_originY))
                {
                    _originY = Element.OriginY ?? 0f;
                }
                // The Element has no translate values, so an unset translate becomes 0.
                if (float.IsNaN(_translateX))
                {
                    _translateX = 0;
                }
                if (float.IsNaN(_translateY))
                {
                    _translateY = 0;
                }
                // A missing Element scale defaults to 1, which leaves the size unchanged.
                if (float.IsNaN(_scaleX))
                {
                    _scaleX = Element.ScaleX ?? 1f;
                }
                if (float.IsNaN(_scaleY))
                {
                    _scaleY = Element.ScaleY ?? 1f;
                }
                if (float.IsNaN(_rotate))
                {
                    _rotate = Element.Rotate ?? 0;
                }
                // Only a null alpha is filled. Any explicit value, including 0, is kept.
                if (_alpha == null)
                {
                    _alpha = Element.Alpha;
                }
                // FromParent is the "unset" value. It is replaced by the Element's alignment.
                if (_horizontalAlignment == HorizontalAlignment.FromParent)
                {
                    _horizontalAlignment = Element.HorizontalAlignment;
                }
                if (_verticalAlignment == VerticalAlignment.FromParent)
                {
                    _verticalAlignment = Element.VerticalAlignment;
                }
                // Goes through the property setters, so the set flags are raised and the geometry
                // is invalidated.
                if (!_flippedHorizontalSet)
                {
                    FlippedHorizontal = Element.FlipHorizontal;
                }
                if (!_flippedVerticalSet)
                {
                    FlippedVertical = Element.FlipVertical;
                }
                if (string.IsNullOrEmpty(Name))
                {
                    Name = Element.Name;
                }
                if (string.IsNullOrEmpty(Type))
                {
                    Type = Element.Type;
                }
            }
            else
            {
                // Child placement is computed from the parent's size, scale, flip and rotation, so
                // a ChildElement without ParentElement is rejected before any field is read.
                if (ParentElement == null)
                {
                    throw new Exception("ElementComponents assigned a ChildElement must also assing an ElementComponent toParentElement");
                }
                if (string.IsNullOrEmpty(InitialStateName))
                {
                    InitialStateName = ChildElement.InitialState;
                }
                if (float.IsNaN(_left))
                {
                    _left = ChildElement.Left;
                }
                if (float.IsNaN(_top))
                {
                    _top = ChildElement.Top;
                }
                if (float.IsNaN(_right))
                {
                    _right = ChildElement.Right;
                }
                if (float.IsNaN(_bottom))
                {
                    _bottom = ChildElement.Bottom;
                }
                // Width fallback order: the ChildElement's width, then the Element's, otherwise
                // null, which means the parent's width minus margins.
                if (_width.HasValue && float.IsNaN(_width.Value))
                {
                    if (ChildElement.Width.HasValue)
                    {
                        _width = (float)ChildElement.Width.Value;
                    }
                    else
                    {
                        _width = Element.Width.HasValue ? (float)Element.Width.Value : (float?)null;
                    }
                }
                if (_height.HasValue && float.IsNaN(_height.Value))
                {
                    if (ChildElement.Height.HasValue)
                    {
                        _height = (float)ChildElement.Height.Value;
                    }
                    else
                    {
                        _height = Element.Height.HasValue ? (float)Element.Height.Value : (float?)null;
                    }
                }
                if (float.IsNaN(_originX))
                {
                    _originX = ChildElement.OriginX;
                }
                if (float.IsNaN(_originY))
                {
                    _originY = ChildElement.OriginY;
                }
                if (float.IsNaN(_scaleX))
                {
                    _scaleX = ChildElement.ScaleX;
                }
                if (float.IsNaN(_scaleY))
                {
                    _scaleY = ChildElement.ScaleY;
                }
                if (float.IsNaN(_rotate))
                {
                    _rotate = ChildElement.Rotate;
                }
                if (float.IsNaN(_translateX))
                {
                    _translateX = ChildElement.TranslateX;
                }
                if (float.IsNaN(_translateY))
                {
                    _translateY = ChildElement.TranslateY;
                }
                if (_alpha == null)
                {
                    _alpha = ChildElement.Alpha;
                }
                if (_horizontalAlignment == HorizontalAlignment.FromParent)
                {
                    _horizontalAlignment = ChildElement.HorizontalAlignment;
                }
                if (_verticalAlignment == VerticalAlignment.FromParent)
                {
                    _verticalAlignment = ChildElement.VerticalAlignment;
                }
                // An empty ChildElement name or type falls back to the Element's.
                if (string.IsNullOrEmpty(Name))
                {
                    if (!string.IsNullOrEmpty(ChildElement.Name))
                    {
                        Name = ChildElement.Name;
                    }
                    else
                    {
                        Name = Element.Name;
                    }
                }
                if (string.IsNullOrEmpty(Type))
                {
                    if (!string.IsNullOrEmpty(ChildElement.Type))
                    {
                        Type = ChildElement.Type;
                    }
                    else
                    {
                        Type = Element.Type;
                    }
                }
                if (!_flippedHorizontalSet)
                {
                    FlippedHorizontal = ChildElement.FlipHorizontal;
                }
                if (!_flippedVerticalSet)
                {
                    FlippedVertical = ChildElement.FlipVertical;
                }
                // Per-frame property overrides come from the ChildElement. Calling SetFrame
                // applies the override for the current frame right away, before the first geometry
                // pass.
                _frames = ChildElement.Frames;
                SetFrame(currentFrame);
            }

            // AltFlip comes from the Element even for children, unless it was assigned beforehand.
            if (!_altFlipSet)
                AltFlip = Element.AltFlip;

            // set first state
            var firstState = GetState(InitialStateName);
            // If no state has the initial name, the first listed state is used. With no states at
            // all, firstState stays null and SetState(null) queues nothing, because CurrentState
            // is also null.
            if (firstState == null)
            {
                firstState = _states.FirstOrDefault();
            }
            // When the game enables ReuseButtonStates and the first state's click state returns to
            // it through GoToState, ReuseStates is switched on. Both states then keep cached
            // components instead of being rebuilt on each toggle.
            if (firstState != null && !ReuseStates && !string.IsNullOrEmpty(firstState.ClickState) && _game.ReuseButtonStates)
            {
                var clickState = GetState(firstState.ClickState);
                ReuseStates = clickState != null && clickState.GoToState == firstState.Name;
            }
            // Only queues the state. The state component is built on the first enabled Update, so
            // _stateComponent is still null during the calculations below, unless Setup runs
            // again.
            SetState(firstState);

            // these are for inheriting properties from parents, like color, alpha and geometry
            PreFirstCalculations();
            CalculateRenderColor();
            CalculateRenderAlpha();
            CalculateRenderGeometry();
        }

        /// <summary>
        /// Empty hook for subclasses. It runs after the state is queued and before the first color,
        /// alpha and geometry pass.
        /// </summary>
        public virtual void PreFirstCalculations()
        {

        }
        /// <summary>
        /// A disabled component does nothing: no state switch, no frame advance and no input
        /// handling.
        /// </summary>
        public override void Update()
        {
            if (Enabled)
            {
                base.Update();

                // The queued state is applied before the frame step and input handling, so both
                // act on the new state component.
                if (_newState != null)
                {
                    ApplyNewState();
                }

                UpdateFrameCounter();

                if (_stateComponent != null && _stateComponent.Enabled)
                {
                    _stateComponent.Update();

                    // The hit test uses the unrotated integer _worldRectangle, not AABB.
                    if ((_clickState != null || OnClickAction != null) && _worldRectangle.Contains(_inputManager.ScreenPosition))
                    {
                        // While the pointer is over the element, the press color shows during a
                        // press and the default color otherwise.
                        if (GrayOnPressed)
                        {
                            if (_inputManager.Pressed)
                            {
                                Color = _pressOverColor;
                            }
                            else
                            {
                                Color = _defaultColor;
                            }
                        }
                        // on release over, perform the click
                        if (_inputManager.JustReleased)
                        {
                            OnClick();
                        }
                    }
                    else
                    {
                        // Outside the rectangle, the color is reset only if it is still the press
                        // color, so a color set elsewhere is kept.
                        if (GrayOnPressed)
                        {
                            if (Color == _pressOverColor)
                            {
                                Color = _defaultColor;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draw runs only when a sprite batch exists. The element's own base draw comes before its
        /// state component's children, so the children draw on top.
        /// </summary>
        public override void Draw()
        {
            if (Enabled && _spriteBatch != null)
            {
                // Culling tests _worldRectangle against the camera bounds. When it is culled, the
                // state component's children are skipped as well.
                if (HardCull)
                {
                    if (!_camera.Bounds.Intersects(_worldRectangle))
                    {
                        return;
                    }
                }

                base.Draw();

                if (_stateComponent != null && _stateComponent.Enabled)
                {
                    _stateComponent.Draw();
                }
            }
        }

        /// <summary>
        /// A root uses its own alpha, with null giving 0. A child scales its alpha by the parent's
        /// AlphaPercent and truncates to a byte: for example, 200 with a parent AlphaPercent of 0.5
        /// gives 100. Children are then refreshed through the state component.
        /// </summary>
        public override void CalculateRenderAlpha()
        {
            base.CalculateRenderAlpha();
            if (ParentElement == null)
            {
                _renderAlpha = _alpha.GetValueOrDefault();
            }
            else
            {
                _renderAlpha = (byte)(_alpha * ParentElement.AlphaPercent);
            }
            if (_stateComponent != null)
            {
                _stateComponent.RefreshChildrenAlpha();
            }
        }
        /// <summary>
        /// Starts from the element's own color and combines it with the parent's final RenderColor,
        /// so the parent has to be computed first. The refresh then cascades to the children.
        /// </summary>
        public override void CalculateRenderColor()
        {
            base.CalculateRenderColor();
            RenderColor = _color;
            if (ParentElement != null)
            {
                ColorUtil.ApplyParentColor(ref RenderColor, ref ParentElement.RenderColor);
            }
            if (_stateComponent != null)
            {
                _stateComponent.RefreshChildrenColor();
            }
        }

        /// <summary>
        /// Computes location, origin, size, rotation and bounds. Children read their parent's
        /// PreScaledWidth/Height, InheritedScale, Location, origins, flips and RelativeRotation, so
        /// a parent finishes before RefreshChildrenGeometry reaches its children.
        /// </summary>
        public override void CalculateRenderGeometry()
        {
            base.CalculateRenderGeometry();

            if (ParentElement == null)
            {
                InheritedScaleX = _scaleX;
                InheritedScaleY = _scaleY;
                // A root's null width or height fills the screen.
                if (_width.HasValue)
                {
                    PreScaledWidth = (float)_width;
                }
                else
                {
                    PreScaledWidth = Screen.Width;
                }
                if (_height.HasValue)
                {
                    PreScaledHeight = (float)_height;
                }
                else
                {
                    PreScaledHeight = Screen.Height;
                }

                // The origin is a fraction of the unscaled size. For example, width 200 with
                // origin 0.5 gives 100, and scale 2 makes the relative origin 200.
                Vector2 preScaledOrigin = new Vector2(PreScaledWidth * _originX, PreScaledHeight * _originY);
                _relativeOrigin.X = preScaledOrigin.X * _scaleX;
                _relativeOrigin.Y = preScaledOrigin.Y * _scaleY;

                // Centering splits the leftover screen width and shifts it by half of (left minus
                // right). For example, screen 800, width 200, left 20 and right 0 give
                // (800-200+20)*0.5 = 310.
                if (_horizontalAlignment == HorizontalAlignment.Center)
                {
                    _location.X = (Screen.Width - PreScaledWidth + _left - _right) * 0.5f;
                }
                else if (_horizontalAlignment == HorizontalAlignment.Right)
                {
                    // Right alignment measures from the screen's right edge: screen 800, width 200
                    // and right 10 give 590.
                    _location.X = Screen.Width - PreScaledWidth - _right;
                }
                else
                {
                    _location.X = _left;
                }

                if (_verticalAlignment == VerticalAlignment.Middle)
                {
                    _location.Y = (Screen.Height - PreScaledHeight + _top - _bottom) * 0.5f;
                }
                else if (_verticalAlignment == VerticalAlignment.Bottom)
                {
                    _location.Y = Screen.Height - PreScaledHeight - _bottom;
                }
                else
                {
                    _location.Y = _top;
                }

                // Shifting by origin*(1-scale) keeps the origin fixed while scaling. With origin
                // 100 and scale 2, the location moves by -100 and the origin stays at
                // location+100, since (x-100)+200 = x+100.
                _location.X += (_translateX + preScaledOrigin.X * (1f - _scaleX));
                _location.Y += (_translateY + preScaledOrigin.Y * (1f - _scaleY));
                PreRotatedLocation = _location;

                _worldRectangle.X = (int)_location.X;
                _worldRectangle.Y = (int)_location.Y;

                // A root's size is scaled by its own scale only. The truncation to int can drop up
                // to one pixel.
                _worldRectangle.Width = (int)(PreScaledWidth * _scaleX);
                _worldRectangle.Height = (int)(PreScaledHeight * _scaleY);

                // A root has no parent rotation, so its world origin is its pre-rotated origin and
                // its rotation is just _rotate.
                RotationDelta = Vector2.Zero;
                _preRotatedWorldOrigin = PreRotatedLocation + _relativeOrigin;
                _worldOrigin = _preRotatedWorldOrigin;

                _relativeFlippedHorizontal = _flippedHorizontal;
                _relativeFlippedVertical = _flippedVertical;

                RelativeRotation = _rotate;
            }
            else
            {
                // The inherited scale multiplies down the tree: for example, 2 under a parent with
                // inherited scale 0.5 gives 1.
                if (IgnoreParentScale)
                {
                    InheritedScaleX = _scaleX;
                    InheritedScaleY = _scaleY;
                }
                else
                {
                    InheritedScaleX = _scaleX * ParentElement.InheritedScaleX;
                    InheritedScaleY = _scaleY * ParentElement.InheritedScaleY;
                }

                if (_width.HasValue)
                {
                    PreScaledWidth = (float)_width;
                }
                else
                {
                    // A child with no width fills its parent's unscaled width minus its margins,
                    // truncated: parent 300, left 10 and right 20 give 270.
                    PreScaledWidth = (int)(ParentElement.PreScaledWidth - _left - _right);
                }
                if (_height.HasValue)
                {
                    PreScaledHeight = (float)_height;
                }
                else
                {
                    PreScaledHeight = (int)(ParentElement.PreScaledHeight - _top - _bottom);
                }

                // This is an XOR with the parent's relative flip, so flips cancel in pairs down
                // the tree.
                if (ParentElement.RelativeFlippedHorizontal)
                {
                    _relativeFlippedHorizontal = !_flippedHorizontal;
                }
                else
                {
                    _relativeFlippedHorizontal = _flippedHorizontal;
                }
                if (ParentElement.RelativeFlippedVertical)
                {
                    _relativeFlippedVertical = !_flippedVertical;
                }
                else
                {
                    _relativeFlippedVertical = _flippedVertical;
                }

                var preScaledOrigin = new Vector2(PreScaledWidth * _originX, PreScaledHeight * _originY);
                _relativeOrigin.X = preScaledOrigin.X * _scaleX;
                _relativeOrigin.Y = preScaledOrigin.Y * _scaleY;

                // Positions are in the parent's unscaled space here and are scaled later. With
                // IgnoreParentScale, the parent's scaled WorldRectangle size is used instead.
                // Under AltFlip a flipped child mirrors its left margin: parent 300, width 50 and
                // left 10 give x = 240.
                if (_horizontalAlignment == HorizontalAlignment.FromParent || _horizontalAlignment == HorizontalAlignment.Left)
                {
                    if (AltFlip && _relativeFlippedHorizontal)
                    {
                        if (IgnoreParentScale)
                        {
                            _location.X = ParentElement.WorldRectangle.Width - PreScaledWidth - _left;
                        }
                        else
                        {
                            _location.X = ParentElement.PreScaledWidth - PreScaledWidth - _left;
                        }
                    }
                    else
                    {
                        _location.X = _left;
                    }
                }
                else if (_horizontalAlignment == HorizontalAlignment.Right)
                {
                    // In the mirrored case, right alignment places the child _right from the
                    // parent's left edge.
                    if (AltFlip && _relativeFlippedHorizontal)
                    {
                        _location.X = _right;
                    }
                    else if (IgnoreParentScale)
                    {
                        _location.X = ParentElement.WorldRectangle.Width - PreScaledWidth - _right;
                    }
                    else
                    {
                        _location.X = ParentElement.PreScaledWidth - PreScaledWidth - _right;
                    }
                }
                else //Center
                {
                    // Center alignment uses the same half-of-leftover rule as the root case,
                    // applied against the parent's width.
                    if (IgnoreParentScale)
                    {
                        _location.X = (ParentElement.WorldRectangle.Width - PreScaledWidth + _left - _right) * 0.5f;
                    }
                    else
                    {
                        _location.X = (ParentElement.PreScaledWidth - PreScaledWidth + _left - _right) * 0.5f;
                    }
                }

                // The vertical placement follows the same rules as the horizontal placement, using
                // top/bottom, _relativeFlippedVertical and heights.
                if (_verticalAlignment == VerticalAlignment.FromParent || _verticalAlignment == VerticalAlignment.Top)
                {
                    if (AltFlip && _relativeFlippedVertical)
                    {
                        if (IgnoreParentScale)
                        {
                            _location.Y = ParentElement.WorldRectangle.Height - PreScaledHeight - _top;
                        }
                        else
                        {
                            _location.Y = ParentElement.PreScaledHeight - PreScaledHeight - _top;
                        }
                    }
                    else
                    {
                        _location.Y = _top;
                    }
                }
                else if (_verticalAlignment == VerticalAlignment.Bottom)
                {
                    if (AltFlip && _relativeFlippedVertical)
                    {
                        _location.Y = _bottom;
                    }
                    else if (IgnoreParentScale)
                    {
                        _location.Y = ParentElement.WorldRectangle.Height - PreScaledHeight - _bottom;
                    }
                    else
                    {
                        _location.Y = ParentElement.PreScaledHeight - PreScaledHeight - _bottom;
                    }
                }
                else
                {
                    if (IgnoreParentScale)
                    {
                        _location.Y = (ParentElement.WorldRectangle.Height - PreScaledHeight + _top - _bottom) * 0.5f;
                    }
                    else
                    {
                        _location.Y = (ParentElement.PreScaledHeight - PreScaledHeight + _top - _bottom) * 0.5f;
                    }
                }

                // When the child is mirrored, the translate and the origin-scale shift are
                // subtracted so they point the mirrored way too.
                if (AltFlip && _relativeFlippedHorizontal)
                {
                    _location.X -= (_translateX + preScaledOrigin.X * (1f - _scaleX));
                }
                else
                {
                    _location.X += (_translateX + preScaledOrigin.X * (1f - _scaleX));
                }
                if (AltFlip && _relativeFlippedVertical)
                {
                    _location.Y -= (_translateY + preScaledOrigin.Y * (1f - _scaleY));
                }
                else
                {
                    _location.Y += (_translateY + preScaledOrigin.Y * (1f - _scaleY));
                }

                // Converts from parent-local unscaled space to world space: local x 40, parent
                // inherited scale 0.5 and parent location 100 give 120.
                if (!IgnoreParentScale)
                {
                    _location.X *= ParentElement.InheritedScaleX;
                    _location.Y *= ParentElement.InheritedScaleY;
                    _location += ParentElement.Location;
                }
                else
                {
                    // With IgnoreParentScale, the offset is not scaled. The parent's location
                    // divided by its inherited scale is added instead: location 100 at scale 0.5
                    // adds 200.
                    _location.X += ParentElement.Location.X / ParentElement.InheritedScaleX;
                    _location.Y += ParentElement.Location.Y / ParentElement.InheritedScaleY;
                }

                PreRotatedLocation = _location;

                // Both origins equal location plus _relativeOrigin until the parent's rotation, if
                // any, moves _worldOrigin.
                _worldOrigin = _preRotatedWorldOrigin = PreRotatedLocation + _relativeOrigin;

                RelativeRotation = _rotate;
                // Standard 2D rotation about a pivot. The location turns around the parent's
                // pre-rotated world origin: with a rotation of π/2, an offset of (10, 0) becomes
                // (0, 10).
                if (ParentElement.RelativeRotation != 0)
                {
                    double cos = Math.Cos(ParentElement.RelativeRotation);
                    double sin = Math.Sin(ParentElement.RelativeRotation);
                    float deltaX;
                    float deltaY;

                    deltaX = _location.X - ParentElement.PreRotatedWorldOrigin.X;
                    deltaY = _location.Y - ParentElement.PreRotatedWorldOrigin.Y;
                    _location.X = (float)(cos * deltaX - sin * deltaY + ParentElement.PreRotatedWorldOrigin.X);
                    _location.Y = (float)(sin * deltaX + cos * deltaY + ParentElement.PreRotatedWorldOrigin.Y);

                    _worldRectangle.X = (int)_location.X;
                    _worldRectangle.Y = (int)_location.Y;

                    // The world origin is rotated separately, around the parent's rotated
                    // WorldOrigin rather than its pre-rotated one.
                    deltaX = _worldOrigin.X - ParentElement.WorldOrigin.X;
                    deltaY = _worldOrigin.Y - ParentElement.WorldOrigin.Y;
                    _worldOrigin.X = (float)(cos * deltaX - sin * deltaY + ParentElement.WorldOrigin.X);
                    _worldOrigin.Y = (float)(sin * deltaX + cos * deltaY + ParentElement.WorldOrigin.Y);

                    // Rotation accumulates so grandchildren rotate by the whole chain.
                    // RotationDelta records how far the origin moved.
                    RelativeRotation += ParentElement.RelativeRotation;
                    RotationDelta = _worldOrigin - _preRotatedWorldOrigin;
                }

                _worldRectangle.X = (int)_location.X;
                _worldRectangle.Y = (int)_location.Y;

                // The rectangle keeps its unrotated size and only its position reflects the
                // rotation. Rotated bounds come from AABB.
                if (!IgnoreParentScale)
                {
                    _worldRectangle.Width = (int)(PreScaledWidth * _scaleX * ParentElement.InheritedScaleX);
                    _worldRectangle.Height = (int)(PreScaledHeight * _scaleY * ParentElement.InheritedScaleY);
                }
                else
                {
                    _worldRectangle.Width = (int)(PreScaledWidth * _scaleX);
                    _worldRectangle.Height = (int)(PreScaledHeight * _scaleY);
                }
            }

            // The unrotated rectangle at PreRotatedLocation is rotated about the world origin by
            // the accumulated rotation, and its bounding box is taken.
            if (CalculateAABB)
                AABB = GetRotatedAABB(new Vector2(_worldOrigin.X, _worldOrigin.Y), new Rectangle((int)PreRotatedLocation.X, (int)PreRotatedLocation.Y, _worldRectangle.Width, _worldRectangle.Height), RelativeRotation);
            else
                AABB = _worldRectangle;

            // Uses the integer center of the world rectangle, so the center is whole-pixel.
            _center = new Vector2(_worldRectangle.Center.X, _worldRectangle.Center.Y);

            // Runs last, so children see this element's finished geometry.
            if (_stateComponent != null)
            {
                _stateComponent.RefreshChildrenGeometry();
            }
        }

        /// <summary>
        /// The four corners in clockwise order in screen coordinates (y down): top-left, top-right,
        /// bottom-right, bottom-left.
        /// </summary>
        private Vector2[] GetVectors(Rectangle rect)
        {
            return new Vector2[] {
                        new Vector2(rect.X, rect.Y),                        // Top Left
                        new Vector2(rect.X + rect.Width, rect.Y),           // Top Right
                        new Vector2(rect.X + rect.Width, rect.Y + rect.Height),         // Bottom Right
                        new Vector2(rect.X, rect.Y + rect.Height)};
        }
        /// <summary>
        /// Rotates each corner about the pivot, truncating the rotated offsets to int, and keeps
        /// the min and max. For example, rect (0,0,10,10), pivot (5,5) and π/4 give corners (5,-2),
        /// (12,5), (5,12) and (-2,5), so the result is (-2,-2,14,14).
        /// </summary>
        private Rectangle GetRotatedAABB(Vector2 pivotPoint, Rectangle worldRectangle, float relativeRotation)
        {
            var rectVectors = GetVectors(worldRectangle);

            var cos = (Math.Cos(relativeRotation));
            var sin = (Math.Sin(relativeRotation));

            float xMax = 0;
            float xMin = 0;
            float yMax = 0;
            float yMin = 0;
            for (int i = 0; i < 4; i++)
            {
                var vec = rectVectors[i];
                vec -= pivotPoint;

                var deltaX = vec.X;
                var deltaY = vec.Y;
                vec.X = (int)(deltaX * cos - deltaY * sin);
                vec.Y = (int)(deltaX * sin + deltaY * cos);

                vec += pivotPoint;

                rectVectors[i] = vec;

                // The first corner seeds all four bounds. After that, a value can't be both above
                // the max and below the min, so the else-if checks are enough.
                if (i == 0)
                {
                    xMax = xMin = vec.X;
                    yMax = yMin = vec.Y;
                }
                else
                {
                    if (vec.X > xMax)
                    {
                        xMax = vec.X;
                    }
                    else if (vec.X < xMin)
                    {
                        xMin = vec.X;
                    }
                    if (vec.Y > yMax)
                    {
                        yMax = vec.Y;
                    }
                    else if (vec.Y < yMin)
                    {
                        yMin = vec.Y;
                    }
                }
            }
            // The corners are stored after rotation, including the same int truncation of offsets
            // used for the box.
            if (CalculateOBB)
            {
                OBB = rectVectors;
            }

            var x = (int)xMin;
            var y = (int)yMin;

            // Ceiling makes the box cover fractional extents. The corner itself is truncated
            // toward zero.
            return new Rectangle(x, y, (int)Math.Ceiling(xMax - x), (int)Math.Ceiling(yMax - y));
        }

        /// <summary>
        /// The first call steps at once, because the timer starts at 0. Later calls step once when
        /// the timer exceeds one duration, keeping the remainder. At most one step happens per
        /// call, so an elapsed time longer than the duration leaves a growing backlog.
        /// </summary>
        public virtual void UpdateFrameCounter()
        {
            if (_frameTimer == 0)
            {
                IncrementFrame();
            }
            else if (_frameTimer > _frameDuration)
            {
                IncrementFrame();
                _frameTimer -= _frameDuration;
            }

            _frameTimer += _game.Elapsed;
        }
        /// <summary>
        /// Frame advancement belongs to the current state component. Nothing advances before the
        /// first state is applied.
        /// </summary>
        public virtual void IncrementFrame()
        {
            if (_stateComponent != null)
            {
                _stateComponent.IncrementFrame();
            }
        }

        /// <summary>
        /// Returns the first state with an exactly matching name, or null if none matches. With
        /// duplicate names, only the first is reachable.
        /// </summary>
        public virtual ElementState GetState(string state)
        {
            return _states.FirstOrDefault(s => s.Name == state);
        }
        /// <summary>
        /// An unknown name is ignored and no state change is queued.
        /// </summary>
        public virtual void SetState(string stateName, bool forceRestart = false, short? startFrame = null)
        {
            var state = GetState(stateName);
            if (state != null)
            {
                SetState(state, forceRestart, startFrame);
            }
        }
        /// <summary>
        /// Re-requesting the current state without forceRestart or a start frame does nothing, so
        /// its animation continues. Several calls before the next Update overwrite each other, and
        /// the last one wins.
        /// </summary>
        protected void SetState(ElementState state, bool forceRestart = false, short? startFrame = null)
        {
            if (forceRestart || state != CurrentState || startFrame != null)
            {
                _newState = state;
                _newStateStartFrame = startFrame;
            }
        }
        protected  short? _newStateStartFrame = null;
        /// <summary>
        /// Swaps in the state component for the queued state, resolves the next click state, and
        /// applies any requested start frame.
        /// </summary>
        protected virtual void ApplyNewState()
        {
            CurrentState = _newState;
            _newState = null;

            if (CurrentState != null)
            {
                // The list of child components starts empty for each state, including when a
                // cached component is reused.
                _childElementComponents = new List<ElementComponent>();
                // by default remove all current ILifeCycle(draw/update) components and generate new ones
                if (_cachedStates != null && ReuseStates && _cachedStates.TryGetValue(CurrentState.Name, out _stateComponent))
                {
                    _stateComponent.Reset();
                }
                else
                {
                    // The new component receives this element and is set up immediately. When
                    // reuse is on, it is cached under the state name for later visits.
                    _stateComponent = new ElementStateComponent(_game, CurrentState, this);
                    _stateComponent.Setup();
                    if (ReuseStates)
                    {
                        if (_cachedStates == null)
                            _cachedStates = new Dictionary<string, ElementStateComponent>();

                        _cachedStates[CurrentState.Name] = _stateComponent;
                    }
                }
                // A state reached as the previous state's click state is flagged as such on its
                // component.
                if (CurrentState == _clickState)
                {
                    _stateComponent.IsClickState = true;
                }

                // The click state is always re-resolved from the new component, so a state without
                // a ClickState turns clicking into a state switch off.
                if (!string.IsNullOrEmpty(_stateComponent.ClickState))
                {
                    _clickState = GetState(_stateComponent.ClickState);
                }
                else
                {
                    _clickState = null;
                }

                // Fits the start frame into range: with MaxFrame 10, a start of -2 becomes 8 when
                // looping and 0 otherwise, and 13 becomes 3 when looping and 10 otherwise. Only
                // one MaxFrame is added or removed, so 25 still becomes 15.
                if (_newStateStartFrame != null)
                {
                    short startFrame = (short)_newStateStartFrame;
                    if (startFrame < 0)
                    {
                        if (_stateComponent.Loops)
                        {
                            startFrame = (short)(_stateComponent.MaxFrame + startFrame);
                        }
                        else
                        {
                            startFrame = 0;
                        }
                    }
                    else if (startFrame > _stateComponent.MaxFrame)
                    {
                        if (_stateComponent.Loops)
                        {
                            startFrame -= _stateComponent.MaxFrame;
                        }
                        else
                        {
                            startFrame = _stateComponent.MaxFrame;
                        }
                    }
                    _stateComponent.CurrentFrame = startFrame;
                    _newStateStartFrame = null;
                }
            }
        }

        /// <summary>
        /// Empty hooks for subclasses, called right after each sprite, text object or child element
        /// is created and added.
        /// </summary>
        public virtual void RefreshSprite(SpriteComponent sprite)
        {

        }
        public virtual void RefreshText(TextObjectComponent text)
        {

        }
        public virtual void RefreshChildElement(ElementComponent element)
        {

        }

        /// <summary>
        /// Adds to the current state component's children, so _stateComponent must already exist
        /// when this is called.
        /// </summary>
        public virtual SpriteComponent CreateSprite(Sprite sprite)
        {
            var spriteComponent = _builder.CreateSpriteComponent(sprite, this, false);
            _stateComponent.Children.Add(spriteComponent);
            RefreshSprite(spriteComponent);
            return spriteComponent;
        }
        /// <summary>
        /// Child elements are also tracked in _childElementComponents, in addition to the state
        /// component's children.
        /// </summary>
        public virtual ElementComponent CreateChildElement(ChildElement childElement)
        {
            var elementComponent = _builder.CreateElementComponent(childElement, this);
            _stateComponent.Children.Add(elementComponent);
            _childElementComponents.Add(elementComponent);
            RefreshChildElement(elementComponent);
            return elementComponent;
        }
        public virtual TextObjectComponent CreateTextObject(TextObject textObject)
        {
            var textComponent = _builder.CreateTextComponent(textObject, this);
            _stateComponent.Children.Add(textComponent);
            RefreshText(textComponent);
            return textComponent;
        }

        /// <summary>
        /// Looks up the override for this frame number and copies each value it defines through the
        /// property setters. Values it doesn't define keep their previous setting, and a frame
        /// number with no entry changes nothing.
        /// </summary>
        public override void SetFrame(short frame)
        {
            base.SetFrame(frame);
            currentFrame = frame;
            Frame nextFrame;
            if (_frames.TryGetValue(currentFrame, out nextFrame))
            {
                if (nextFrame.Alpha.HasValue)
                {
                    Alpha = nextFrame.Alpha.Value;
                }
                if (nextFrame.Left.HasValue)
                {
                    Left = nextFrame.Left.Value;
                }
                if (nextFrame.Top.HasValue)
                {
                    Top = nextFrame.Top.Value;
                }
                if (nextFrame.Right.HasValue)
                {
                    Right = nextFrame.Right.Value;
                }
                if (nextFrame.Bottom.HasValue)
                {
                    Bottom = nextFrame.Bottom.Value;
                }
                if (nextFrame.TranslateX.HasValue)
                {
                    TranslateX = nextFrame.TranslateX.Value;
                }
                if (nextFrame.TranslateY.HasValue)
                {
                    TranslateY = nextFrame.TranslateY.Value;
                }
                if (nextFrame.Width.HasValue)
                {
                    Width = nextFrame.Width.Value;
                }
                if (nextFrame.Height.HasValue)
                {
                    Height = nextFrame.Height.Value;
                }
                if (nextFrame.OriginX.HasValue)
                {
                    OriginX = nextFrame.OriginX.Value;
                }
                if (nextFrame.OriginY.HasValue)
                {
                    OriginY = nextFrame.OriginY.Value;
                }
                if (nextFrame.ScaleX.HasValue)
                {
                    ScaleX = nextFrame.ScaleX.Value;
                }
                if (nextFrame.ScaleY.HasValue)
                {
                    ScaleY = nextFrame.ScaleY.Value;
                }
                if (nextFrame.Rotate.HasValue)
                {
                    Rotate = nextFrame.Rotate.Value;
                }
                if (nextFrame.FlipHorizontal.HasValue)
                {
                    // Flip overrides cover only the horizontal direction. Going through the setter
                    // also marks the flip as explicitly set.
                    FlippedHorizontal = nextFrame.FlipHorizontal.Value;
                }
            }
        }

        /// <summary>
        /// Sizes the element to the screen divided by the ratio and scales it back up by the same
        /// ratio, so the scaled size matches the screen. For example, ratio 0.5 and screen width
        /// 800 give width 1600 at scale 0.5. The geometry is recomputed immediately.
        /// </summary>
        public void ApplyExtraSmallRatio()
        {
            if (_screenManager.ExtraSmallRatio != null)
            {
                _width = Screen.Width / _screenManager.ExtraSmallRatio;
                _height = Screen.Height / _screenManager.ExtraSmallRatio;
                _scaleX = (float)_screenManager.ExtraSmallRatio;
                _scaleY = (float)_screenManager.ExtraSmallRatio;
                CalculateRenderGeometry();
            }
        }

        /// <summary>
        /// Queues the click state, which is applied on the next Update, and invokes the callback.
        /// When both exist, both happen.
        /// </summary>
        public virtual void OnClick()
        {
            if (_clickState != null)
            {
                SetState(_clickState);
            }
            if (OnClickAction != null)
            {
                OnClickAction(this);
            }
        }
        /// <summary>
        /// Only invokes the callback if one is assigned. The element's state is left unchanged.
        /// </summary>
        public virtual void OnClickFinished()
        {
            if (OnClickFinishedAction != null)
            {
                OnClickFinishedAction(this);
            }
        }
    }
}
