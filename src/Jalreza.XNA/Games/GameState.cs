using Jalreza.Core.Conversion;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace Jalreza.XNA
{
	//every app in Jalreza has a singular JalrezaGame instance
	//each JalrezaGame instance controls a different GameState
	//JalrezaGame keeps track of the current GameState, to create, setup, update and draw it
	//every Component has a reference to JalrezaGame
	//Components can check the current GameState, or request change of GameState
	//through the JalrezaGame instance
	public class GameState
	{
		protected JalrezaGame _game;
		protected Random _random;

		//different services at JalrezaGame's Game.Service
		protected readonly BinaryLoader _binaryLoader;
		protected readonly SoundManager _soundManager;
		protected readonly InputManager _inputManager;
		protected readonly SpriteBatch _spriteBatch;
		protected readonly Camera _camera;

		//main ComponentGroup that holds all components of the current game state
		protected ComponentGroup _mainGroup;

		//constructor, provide JalrezaGame
		//get all services into class fields
		//start with an empty ComponentGroup
		public GameState(JalrezaGame game)
		{
			_game = game;
			// The group exists before CreateComponents, so derived states can add to it there.
			_mainGroup = new ComponentGroup(_game);

			// Services are read once here, so they must be registered in Services before any
			// GameState is constructed.
			_binaryLoader = _game.Services.GetService<BinaryLoader>();
			_soundManager = _game.Services.GetService<SoundManager>();
			_inputManager = _game.Services.GetService<InputManager>();
			_spriteBatch = _game.Services.GetService<SpriteBatch>();
			_random = _game.Services.GetService<Random>();
			_camera = _game.Services.GetService<Camera>();
		}

		//generic function to create components
		//overridden on derived classes
		public virtual void CreateComponents()
		{

		}

		//generic function to set up components
		//overridden on derived classes
		public virtual void SetupComponents()
		{
			// Overrides must call base, or the main group is never set up.
			_mainGroup.Setup();
		}

		//generic function to clean up the game state
		//overridden on derived classes
		public virtual void Destroy()
		{
			//get rid of sound effects
			_soundManager.DisposeSounds();
		}

		//call Update on the ComponentGroup
		public virtual void Update()
		{
			_mainGroup.Update();
		}

		//call Draw on the ComponentGroup
		public virtual void Draw()
		{
			_mainGroup.Draw();
		}
	}
}
