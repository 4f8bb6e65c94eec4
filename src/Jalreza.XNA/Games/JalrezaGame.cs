using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Jalreza.XNA
{
	//the singular Game of a Jalreza app
	//it owns the graphics, the Random and the SpriteBatch services, and runs the current GameState
	public class JalrezaGame : Game
	{
		//font and sizes of the shipped Content/Fonts/Font_16, _24 and _32
		public string Font = "Font";
		public int FontSizeSmall = 16;
		public int FontSizeMedium = 24;
		public int FontSizeLarge = 32;
		public int GraphicsLevel = 1;
		public bool ReuseButtonStates = true;

		//seconds of the last frame
		public float Elapsed;

		public event EventHandler Backgrounded;
		public event EventHandler Resumed;

		protected GraphicsDeviceManager _graphics;
		protected SpriteBatch _spriteBatch;
		protected GameState _gameState;
		protected GameState _nextGameState;

		public GameState GameState
		{
			get { return _gameState; }
		}

		public JalrezaGame()
		{
			_graphics = new GraphicsDeviceManager(this);
			Services.AddService(_graphics);
			Services.AddService(new Random());
		}

		//request a change of GameState: on the next Update the old one is destroyed,
		//the new one creates and sets up its components, then it is updated and drawn
		public void ChangeGameState(GameState gameState)
		{
			_nextGameState = gameState;
		}

		protected override void Initialize()
		{
			// ContentLoader has to be registered as a service before Initialize; Setup runs before
			// base.Initialize initializes components and loads content.
			Services.GetService<ContentLoader>().Setup();
			base.Initialize();
		}

		protected override void LoadContent()
		{
			// Built here because GraphicsDevice is ready only from LoadContent on; anything
			// fetching the SpriteBatch service earlier gets null.
			_spriteBatch = new SpriteBatch(GraphicsDevice);
			Services.AddService(_spriteBatch);
			base.LoadContent();
		}

		protected override void Update(GameTime gameTime)
		{
			Elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

			// The swap comes before base.Update, so a new state is set up before components and
			// the state itself update this frame.
			if (_nextGameState != null)
			{
				if (_gameState != null)
					_gameState.Destroy();
				_gameState = _nextGameState;
				_nextGameState = null;
				_gameState.CreateComponents();
				_gameState.SetupComponents();
			}

			base.Update(gameTime);

			if (_gameState != null)
				_gameState.Update();
		}

		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.Black);

			// ScreenManager must be registered; its matrix transforms everything drawn, including
			// what base.Draw draws inside the same batch.
			_spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, Services.GetService<ScreenManager>().AdjustedMatrix);
			if (_gameState != null)
				_gameState.Draw();
			base.Draw(gameTime);
			_spriteBatch.End();
		}

		protected override void OnActivated(object sender, EventArgs args)
		{
			base.OnActivated(sender, args);
			if (Resumed != null)
				Resumed(this, EventArgs.Empty);
		}

		protected override void OnDeactivated(object sender, EventArgs args)
		{
			base.OnDeactivated(sender, args);
			if (Backgrounded != null)
				Backgrounded(this, EventArgs.Empty);
		}
	}
}
