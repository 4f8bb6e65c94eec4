/*
 * Builds the app's game: the constructor sizes the back buffer to the display and registers each
 * service in the game's container, under the base type named in angle brackets where one is given
 * and otherwise under its own type. The input and sound managers are also added as components, so
 * they are updated every frame. LoadContent runs after the base has made the SpriteBatch, then
 * adds a frame-rate counter and queues MainState as the first state.
 */
using AdNetwork;
using BattlePillars.Droid;
using Jalreza.Core;
using Jalreza.Core.Conversion;
using Jalreza.Tapjoy;
using Jalreza.XNA;

namespace FuelAndFury
{
	//the app's game: its services, each under the type its callers ask for, and its first state
	public class FuelAndFuryGame : JalrezaGame
	{
		public const string AnalyticsId = "UA-00000000-1";
		public const string TapjoyId = "fuelandfury-tapjoy-app-id";
		public const string TapjoyKey = "fuelandfury-tapjoy-secret-key";

		public FuelAndFuryGame()
		{
			//MonoGame for Android starts the back buffer at the size of its window, the whole display
			var display = Microsoft.Xna.Framework.Game.Activity.Resources.DisplayMetrics;
			_graphics.PreferredBackBufferWidth = display.WidthPixels;
			_graphics.PreferredBackBufferHeight = display.HeightPixels;

			Services.AddService<LanguageService>(new AndroidLanguageService(this));
			Services.AddService<BinaryLoader>(new AndroidBinaryLoader(this));
			Services.AddService<FileService>(new AndroidFileService(this));
			Services.AddService<ScreenManager>(new AndroidScreenManager(this));
			Services.AddService(new Camera());
			// This must be registered here, because JalrezaGame.Initialize fetches the
			// ContentLoader from the services and calls Setup on it.
			Services.AddService<ContentLoader>(new FuelAndFuryContentLoader(this));

			// Base.Update updates components before JalrezaGame.Update updates the game state, so
			// the state sees this frame's input.
			var inputManager = new AndroidInputManager(this);
			Services.AddService<InputManager>(inputManager);
			Components.Add(inputManager);
			var soundManager = new SoundManager(this);
			Services.AddService(soundManager);
			Components.Add(soundManager);

			Services.AddService(new Builder(this));
			Services.AddService<InternetService>(new AndroidInternetService());
			Services.AddService<FacebookService>(new AndroidFacebookService(this));
			Services.AddService<SharingService>(new AndroidSharingService(this));
			var analytics = new AndroidGoogleAnalyticsService();
			// The analytics service is started with the id, the app's title and the package name
			// before other code can fetch it.
			analytics.Start(AnalyticsId, "Fuel and Fury", Microsoft.Xna.Framework.Game.Activity.PackageName);
			Services.AddService<GoogleAnalyticsService>(analytics);
			Services.AddService(new RatingService(this));
			Services.AddService<TapjoyService>(new AndroidTapjoyService(this) { TapjoyId = TapjoyId, TapjoyKey = TapjoyKey });
			Services.AddService<AdService>(new AndroidAdService(new AdNetworkProvider()));
		}

		protected override void LoadContent()
		{
			// The base creates and registers the SpriteBatch, so the counter and the state added
			// after this can use it.
			base.LoadContent();
			Components.Add(new FrameRateCounter(this));
			// This only queues the state. Its components are created and set up on the first
			// Update.
			ChangeGameState(new MainState(this));
		}
	}
}
