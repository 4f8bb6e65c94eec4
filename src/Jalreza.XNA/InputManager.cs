/*
 * A per-frame game component that reads the mouse as a single touch and converts its position to
 * screen and world coordinates. It tracks a press state with one-frame edges, detects just-pressed
 * keys for a fixed key list, and measures pinch distance change when two touches are present.
 * Update runs these steps in order: touch read, state transition, keyboard edges, edge collapsing,
 * then pinch. Camera and ScreenManager are resolved once in the constructor and used on every
 * frame.
 */
using System;
using Jalreza.Core;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Jalreza.XNA
{
	public class InputManager : GameComponent
	{
        protected readonly Camera _camera;
        protected readonly ScreenManager _screenManager;

        public Vector2 WorldPosition;
        public Vector2 ScreenPosition;
        public int ScrollWheelDelta;

        /// <summary>
        /// Holds just-pressed flags only for the keys in _keys, recomputed on every UpdateKeyboard.
        /// </summary>
        private Dictionary<Microsoft.Xna.Framework.Input.Keys, Boolean> _keysJustPressed;

        #region InputState

        private InputState _inputState, _lastInputState;

        #endregion

        #region TouchCollection

        public IList<TouchLocation> TouchCollection;

        #endregion

        #region KeyboardState

        private KeyboardState _keyboard;
        private KeyboardState _lastKeyboard;

        protected Keys[] _keys;

        #endregion

        #region Pinch Zoom

        protected bool _pinchZooming;
        protected float? _pinchZoomPrevious;
        protected float _pinchZoom;

        #endregion

        #region Input Helper Properties

        public bool Pressed
        {
          get { return _inputState > 0; }
        }

        public bool JustPressed
        {
          get { return _inputState == InputState.JustPressed; }
        }

        public bool JustReleased
        {
          get { return _inputState == InputState.JustReleased; }
        }

        #endregion

		public InputManager(Game game) : base(game)
		{
            TouchCollection = new List<TouchLocation>();

      // Both services must be registered before this component is built, because GetService
      // returns null otherwise and GetTouches dereferences them.
      _camera = game.Services.GetService<Camera>();
      _screenManager = game.Services.GetService<ScreenManager>();

      #region Keyboard

      _keysJustPressed = new Dictionary<Keys, Boolean>();
      // Back is the only key watched, so IsKeyJustPressed reports false for every other key.
      _keys = new Keys[]
			{
				Keys.Back
			};

      foreach (var key in _keys)
      {
        _keysJustPressed.Add(key, false);
      }

      #endregion
		}

		#region Update

		public override void Update(GameTime gameTime)
		{
			// GetTouches must run first because it refreshes ScreenPosition, WorldPosition and
			// TouchCollection, which the state transition and pinch step read.
			var down = GetTouches();

			_lastInputState = _inputState;

			if (down)
			{
				// States comparing above zero count as held, so a continued press moves to Pressed
				// and a new press to JustPressed.
				if (_inputState > 0)
				{
					_inputState = InputState.Pressed;
				}
				else
				{
					_inputState = InputState.JustPressed;
				}
			}
			else
			{
				if (_inputState > 0)
				{
					_inputState = InputState.JustReleased;
				}
				else
				{
					_inputState = InputState.Normal;
				}
			}

			UpdateKeyboard();

            // stop JustReleased and JustPressed because looping, loops through them enough that it gets too complex
            if (_lastInputState == InputState.JustReleased && _inputState == InputState.JustReleased)
            {
                // An edge state that was also the previous frame's state is advanced, so an edge
                // is reported for at most one frame.
                _inputState = InputState.Normal;
            }
            else if (_lastInputState == InputState.JustPressed && _inputState == InputState.JustPressed)
            {
                _inputState = InputState.Pressed;
            }

            UpdatePinchZoom();

            base.Update(gameTime);
		}

        protected virtual void UpdatePinchZoom()
        {
          // Calculate difference
          if (TouchCollection.Count == 2)
          {
            _pinchZooming = true;
            // The first frame with two touches only records the baseline distance, so _pinchZoom
            // stays 0 that frame.
            if (_pinchZoomPrevious == null)
            {
              _pinchZoomPrevious = Vector2.Distance(TouchCollection[0].Position, TouchCollection[1].Position);
            }
            else
            {
              float oldDist = _pinchZoomPrevious.Value;
              float newDist = Vector2.Distance(TouchCollection[0].Position, TouchCollection[1].Position);
              // This is the per-frame change in finger spread; for example, going from 100 to 130
              // gives 30, and pinching from 130 to 100 gives -30.
              _pinchZoom = newDist - oldDist;
              _pinchZoomPrevious = newDist;
            }
          }
          else  if (_pinchZoomPrevious != null || _pinchZoom != 0 || _pinchZooming)
          {
              // Any touch count other than two resets the gesture, and the next two-touch frame
              // starts a new baseline. GetTouches alone leaves exactly one entry, so reaching the
              // two-touch branch needs an override or another writer of TouchCollection.
              _pinchZoomPrevious = null;
              _pinchZoom = 0;
            _pinchZooming = false;
          }
        }

		protected virtual void UpdateKeyboard()
		{
      _keyboard = Keyboard.GetState();

      foreach (var key in _keys)
      {
        // A key is just pressed only when it was up in the previous snapshot and is down now.
        _keysJustPressed[key] = !_lastKeyboard.IsKeyDown(key) && _keyboard.IsKeyDown(key);
      }

			_lastKeyboard = _keyboard;
		}

		#endregion

		#region Helper Methods

		public bool IsKeyJustPressed(Keys key)
		{
      Boolean result = false;
      // Keys outside _keys are absent, so TryGetValue leaves result false.
      _keysJustPressed.TryGetValue(key, out result);
      return result;
		}

		public bool IsKeyUp(Keys key)
		{
			return _keyboard.IsKeyUp(key);
		}

		public bool IsKeyDown(Keys key)
		{
			return _keyboard.IsKeyDown(key);
		}

    protected virtual bool GetTouches()
    {
      var mouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
      // Mouse coordinates are divided by the camera scale; for example, (300, 200) at
      // AdjustedCameraScale 2 gives (150, 100).
      this.ScreenPosition = new Vector2(mouse.X, mouse.Y) / _screenManager.AdjustedCameraScale;
      this.WorldPosition = _camera.ScreenToPoint(this.ScreenPosition);
      TouchCollection.Clear();
      // The collection is rebuilt every frame with one location, id 0, whose state mirrors the
      // left button.
      TouchCollection.Add(new TouchLocation(0, (mouse.LeftButton == ButtonState.Pressed ? TouchLocationState.Pressed : TouchLocationState.Released), this.ScreenPosition));
        return (mouse.LeftButton == ButtonState.Pressed);
    }

    public float GetPinchZoom()
    {
      return _pinchZoom;
    }

    public void Clear()
    {
      // _lastKeyboard is not reset, so a key still held after Clear does not report just-pressed
      // again.
      _inputState = InputState.Normal;
      foreach (var key in _keys)
      {
        _keysJustPressed[key] = false;
      }
    }

        #endregion

    }
}
