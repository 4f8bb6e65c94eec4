using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using FuelAndFury;
using Jalreza.Core;
using Jalreza.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Jalreza.Tests
{
	//buttons, texts, sprites, content, sound, screen, input, frame rate, game states
	[Collection("App")]
	public class EngineTests
	{
		private static readonly Color Panel = new Color(24, 40, 110);
		/// <summary>
		/// AddEvent is internal to MonoGame, so it is found by reflection with this exact
		/// signature. If it is not found, Touch throws.
		/// </summary>
		private static readonly MethodInfo AddEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
			new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) });
		private readonly AppFixture _app;

		public EngineTests(AppFixture app)
		{
			_app = app;
		}

		//a touch goes into MonoGame's TouchPanel as Android's touch events do
		private static void Touch(int id, TouchLocationState state, float x, float y)
		{
			AddEvent.Invoke(null, new object[] { id, state, new Vector2(x, y) });
		}

		private void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				_app.Game.RunOneFrame();
		}

		private static List<string> Lines(BaseDrawableGameComponent text)
		{
			return (List<string>)AppFixture.Field(text, "_lines");
		}

		private static List<Vector2> LinePositions(BaseDrawableGameComponent text)
		{
			return (List<Vector2>)AppFixture.Field(text, "_linePositions");
		}

		[Fact]
		public void PressOverAButtonGreysItAndReleaseOverItPlaysItsClickStateThenItsActions()
		{
			//the app's first state as the start shows it: Main and its PlayButton (Button.bin)
			var game = _app.Game;
			// ChangeGameState takes effect only on the next frame, so one frame is run before
			// reading GameState.
			game.ChangeGameState(new MainState(game));
			game.RunOneFrame();
			// Main is the first child of the state's private _mainGroup, and the button is its
			// first child element.
			var main = (ElementComponent)((ComponentGroup)AppFixture.Field(game.GameState, "_mainGroup")).Children[0];
			var button = main.ChildElementComponents[0];
			var idle = button.StateComponent;
			var log = new List<string>();
			button.OnClickAction = b => log.Add("click " + b.IsNewState("Click"));
			button.OnClickFinishedAction = b => log.Add("finished " + b.IsState("Click"));
			//Main.bin: 256 by 128, centred in the 1280 wide screen, 360 down
			Assert.Equal(new Rectangle(512, 360, 256, 128), button.WorldRectangle);
			try
			{
				//pressed over it: greyed; dragged off: its colour again; released there: nothing
				Touch(0, TouchLocationState.Pressed, 640, 420);
				game.RunOneFrame();
				Assert.Equal(button.PressOverColor, button.Color);
				Touch(0, TouchLocationState.Moved, 100, 100);
				game.RunOneFrame();
				Assert.Equal(button.DefaultColor, button.Color);
				Touch(0, TouchLocationState.Released, 100, 100);
				// A few frames let the release be processed. No click follows, since the touch
				// ended off the button.
				Frames(3);
				Assert.Empty(log);
				Assert.True(button.IsState("Idle"));

				//pressed and released over it: the click state plays, then OnClickFinishedAction, then Idle again
				Touch(0, TouchLocationState.Pressed, 640, 420);
				game.RunOneFrame();
				Touch(0, TouchLocationState.Released, 640, 420);
				// Up to 200 frames for the click state to play through, then one more for it to
				// return to Idle.
				for (int i = 0; i < 200 && log.Count < 2; i++)
					game.RunOneFrame();
				game.RunOneFrame();
				// OnClickAction runs as Click becomes the new state. OnClickFinishedAction runs
				// while still in Click, before Idle.
				Assert.Equal(new[] { "click True", "finished True" }, log);
				Assert.Equal(button.DefaultColor, button.Color);
				Assert.True(button.IsState("Idle"));
				//Click goes back to Idle, so the button reuses Idle's components (ReuseButtonStates)
				Assert.Same(idle, button.StateComponent);
			}
			finally
			{
				// Touch 0 is always released, so later tests find no press left in the TouchPanel.
				Touch(0, TouchLocationState.Released, 0, 0);
				Frames(2);
			}
		}

		[Fact]
		public void TextsComeFromTheStringsOrAreLiteralWrapSplitOnHyphensAlignAndChange()
		{
			using (_app.Elements("Texts", @"{ ""Width"": 400, ""Height"": 300, ""States"": [ { ""Name"": ""A"", ""Children"": [
				{ ""$type"": ""TextObject"", ""TextKey"": ""welcome"" },
				{ ""$type"": ""TextObject"", ""TextKey"": ""welcome"", ""IsLiteral"": true },
				{ ""$type"": ""TextObject"", ""TextKey"": ""aaa aaa aaa"", ""IsLiteral"": true, ""Width"": 65, ""Left"": 100, ""TextAlignment"": ""Right"" },
				{ ""$type"": ""TextObject"", ""TextKey"": ""bb aaa-aaa"", ""IsLiteral"": true, ""Width"": 61, ""TextAlignment"": ""Center"" } ] } ] }"))
			{
				var texts = _app.Play("Texts").StateComponent.Children;
				// Without IsLiteral, TextKey is looked up in the strings. With it, the key is
				// shown as written.
				Assert.Equal("Welcome to Fuel and Fury", AppFixture.Field(texts[0], "_text"));
				Assert.Equal("welcome", AppFixture.Field(texts[1], "_text"));

				//Font_16 (FontSize Small): a and b 10 wide, space 5, hyphen 6, so "aaa aaa" is 65 and "bb aaa-" 61
				Assert.Equal(new[] { "aaa aaa", "aaa" }, Lines(texts[2]));
				Assert.Equal(new[] { "bb aaa-", "aaa" }, Lines(texts[3]));
				//right: the 30 wide "aaa" ends at Left 100 + 65; lines are 0.8 of the 19 high glyphs apart
				var right = LinePositions(texts[2]);
				// Right alignment: the 65 wide first line starts at Left 100, and the 30 wide
				// "aaa" starts at 165 - 30 = 135.
				Assert.Equal(100, right[0].X);
				Assert.Equal(135, right[1].X);
				Assert.Equal(15.2f, right[1].Y, 3);
				//centre: (61 - 30) / 2
				Assert.Equal(15.5f, LinePositions(texts[3])[1].X);
				//a bounce scales the drawn text once, however many lines it has
				var wrapped = (TextObjectComponent)texts[3];
				wrapped.Bounce(0f, 1f, 2f, 2f);
				wrapped.Update();
				Assert.Equal(new Vector2(2f), AppFixture.Field(wrapped, "_renderScale"));

				var literal = (TextObjectComponent)texts[2];
				// SetText wraps and aligns again at once: one line, still right aligned at 135.
				literal.SetText("aaa");
				Assert.Equal(new[] { "aaa" }, Lines(literal));
				Assert.Equal(135, LinePositions(literal)[0].X);
				((TextObjectComponent)texts[0]).SetTextByKey("app_name");
				Assert.Equal("Fuel and Fury", AppFixture.Field(texts[0], "_text"));
			}
		}

		[Fact]
		public void ATextKeepsAClosingMarkWithTheWordBeforeItAndAlignsItsBoxRightAndBottom()
		{
			using (_app.Elements("Marks", @"{ ""Width"": 400, ""Height"": 300, ""States"": [ { ""Name"": ""A"", ""Children"": [
				{ ""$type"": ""TextObject"", ""TextKey"": ""aaa aaa !"", ""IsLiteral"": true, ""Width"": 65 },
				{ ""$type"": ""TextObject"", ""TextKey"": ""aaaaaa ?"", ""IsLiteral"": true, ""Width"": 60 },
				{ ""$type"": ""TextObject"", ""TextKey"": ""aaa"", ""IsLiteral"": true, ""Right"": 10, ""Bottom"": 20, ""HorizontalAlignment"": ""Right"", ""VerticalAlignment"": ""Bottom"" } ] } ] }"))
			{
				var texts = _app.Play("Marks").StateComponent.Children;
				//"aaa aaa !" is 76 wide: "!" takes the word before it to the next line
				Assert.Equal(new[] { "aaa", "aaa !" }, Lines(texts[0]).Select(line => line.TrimEnd()));
				//with no word before it to take, the mark stays on the line, past the width
				Assert.Equal(new[] { "aaaaaa ?" }, Lines(texts[1]));
				//a box 30 wide and 0.92 of 19 high: 400 - 30 - 10 across, 300 - 17.48 - 20 down
				var box = ((TextObjectComponent)texts[2]).BoxPosition;
				Assert.Equal(360, box.X);
				Assert.Equal(262.52f, box.Y, 3);
			}
		}

		[Fact]
		public void ASpriteFromATextureNameTakesItsTileAndTheSheetsScaleAndWithoutOneDrawsTheDebugTexture()
		{
			var loader = _app.Get<ContentLoader>();
			// Setup inside the using reads the test sheet. The finally sets up again from Data for
			// the other tests.
			try
			{
				//the shipped sheet at scale 2: the 128 pixel panel tile is 64 design pixels
				using (_app.Elements("Sheet", @"{ ""Scale"": 2, ""Tiles"": { ""panel"": { ""File"": ""panel"", ""Sheet"": ""Sheet"", ""Width"": 128, ""Height"": 128 } } }"))
					loader.Setup();
				var panel = new SpriteComponent(_app.Game, "panel") { Left = 100, Top = 50 };
				panel.Setup();
				var blank = new SpriteComponent(_app.Game) { Left = 300, Top = 50, Width = 10, Height = 10 };
				blank.Setup();
				var pixels = _app.Render(() =>
				{
					panel.Draw();
					blank.Draw();
				});
				// The 64 by 64 tile at (100, 50) covers 100 to 163 and 50 to 113, but not 164 or
				// 114.
				Assert.Equal(Panel, pixels[50 * 1280 + 100]);
				Assert.Equal(Panel, pixels[113 * 1280 + 163]);
				Assert.Equal(Color.Transparent, pixels[50 * 1280 + 164]);
				Assert.Equal(Color.Transparent, pixels[114 * 1280 + 100]);
				//Pixel.xnb, one white pixel, drawn 10 by 10
				Assert.Equal(Color.White, pixels[59 * 1280 + 309]);
				Assert.Equal(Color.Transparent, pixels[59 * 1280 + 310]);
			}
			finally
			{
				loader.Setup();
			}
		}

		[Fact]
		public void SpritesIgnoreMarginsStretchBetweenThemOrCentreInTheirElement()
		{
			using (_app.Elements("Sprites", @"{ ""Width"": 400, ""Height"": 300, ""States"": [ { ""Name"": ""A"", ""Children"": [
				{ ""$type"": ""Sprite"", ""Texture"": ""panel"", ""IgnoreMargins"": true, ""Width"": 100, ""Height"": 50, ""Right"": 20, ""Bottom"": 30, ""HorizontalAlignment"": ""Right"", ""VerticalAlignment"": ""Bottom"" },
				{ ""$type"": ""Sprite"", ""Texture"": ""panel"", ""Left"": 10, ""Right"": 30, ""Top"": 5, ""Bottom"": 15 },
				{ ""$type"": ""Sprite"", ""Texture"": ""panel"", ""Left"": 20, ""Width"": 100, ""Height"": 50, ""HorizontalAlignment"": ""Center"", ""VerticalAlignment"": ""Middle"" } ] } ] }"))
			{
				var sprites = _app.Play("Sprites").StateComponent.Children;
				//IgnoreMargins: flush with the element's right and bottom edges, Right and Bottom unused
				Assert.Equal(new Rectangle(300, 250, 100, 50), AppFixture.Field(sprites[0], "_renderDestination"));
				//no Width or Height: stretched between the margins, 400 - 10 - 30 by 300 - 5 - 15
				Assert.Equal(new Rectangle(10, 5, 360, 280), AppFixture.Field(sprites[1], "_renderDestination"));
				//centred: (400 - 100 + 20) / 2 across, (300 - 50) / 2 down
				Assert.Equal(new Rectangle(160, 125, 100, 50), AppFixture.Field(sprites[2], "_renderDestination"));
			}
		}

		[Fact]
		public void ChildElementsAlignMirrorWhenFlippedWithAltFlipAndTurnWithTheirParent()
		{
			using (_app.Elements(
				"Box", @"{ ""States"": [ { ""Name"": ""A"" } ] }",
				"FlipBox", @"{ ""AltFlip"": true, ""States"": [ { ""Name"": ""A"", ""Children"": [ { ""$type"": ""ChildElement"", ""ElementFile"": ""Box"", ""Width"": 10, ""Height"": 10 } ] } ] }",
				"Turned", @"{ ""States"": [ { ""Name"": ""A"", ""Children"": [ { ""$type"": ""ChildElement"", ""ElementFile"": ""Box"", ""Left"": 40, ""Width"": 20, ""Height"": 10 } ] } ] }",
				"Layout", @"{ ""Left"": 100, ""Top"": 50, ""Width"": 400, ""Height"": 300, ""States"": [ { ""Name"": ""A"", ""Children"": [
					{ ""$type"": ""ChildElement"", ""ElementFile"": ""Box"", ""Left"": 20, ""Width"": 100, ""Height"": 50, ""HorizontalAlignment"": ""Center"", ""VerticalAlignment"": ""Middle"" },
					{ ""$type"": ""ChildElement"", ""ElementFile"": ""Box"", ""Right"": 10, ""Bottom"": 20, ""Width"": 100, ""Height"": 50, ""HorizontalAlignment"": ""Right"", ""VerticalAlignment"": ""Bottom"" },
					{ ""$type"": ""ChildElement"", ""ElementFile"": ""FlipBox"", ""Left"": 30, ""Top"": 40, ""Width"": 100, ""Height"": 50, ""FlipHorizontal"": true },
					{ ""$type"": ""ChildElement"", ""ElementFile"": ""Turned"", ""Width"": 100, ""Height"": 50, ""Rotate"": 1.5707964 } ] } ] }"))
			{
				var children = _app.Play("Layout").ChildElementComponents;
				//in the 400 by 300 parent at (100, 50): centred (400 - 100 + 20) / 2 and (300 - 50) / 2
				Assert.Equal(new Rectangle(260, 175, 100, 50), children[0].WorldRectangle);
				//right and bottom: 400 - 100 - 10 and 300 - 50 - 20
				Assert.Equal(new Rectangle(390, 280, 100, 50), children[1].WorldRectangle);
				//flipped with AltFlip, Left counts from the right: 400 - 100 - 30; its own child is flipped by it
				Assert.Equal(new Rectangle(370, 90, 100, 50), children[2].WorldRectangle);
				Assert.True(children[2].ChildElementComponents[0].RelativeFlippedHorizontal);
				//turned a quarter about its origin (100, 50): its child 40 to the right lands 40 below
				var turned = children[3].ChildElementComponents[0].Location;
				// Compared to 3 decimals, since the turn is done in floats.
				Assert.Equal(100, turned.X, 3);
				Assert.Equal(90, turned.Y, 3);
			}
		}

		[Fact]
		public void AStateLoopsFromLoopEndBackToLoopStart()
		{
			using (_app.Elements("Loop", @"{ ""FramesPerSecond"": 10, ""States"": [ { ""Name"": ""A"", ""MaxFrame"": 5, ""Loops"": true, ""LoopStart"": 2, ""LoopEnd"": 3 } ] }"))
			{
				var element = _app.Play("Loop");
				var frames = new List<int> { element.StateComponent.CurrentFrame };
				for (int i = 0; i < 5; i++)
				{
					element.Update();
					frames.Add(element.StateComponent.CurrentFrame);
				}
				//the next frame to show, one a 0.11 s update: 1, then 2 and 3 for ever; 4 and 5 never come
				Assert.Equal(new[] { 1, 2, 3, 2, 3, 2 }, frames);
			}
		}

		[Fact]
		public void AnElementFileThatDoesNotExistThrows()
		{
			var element = new ElementComponent(_app.Game) { ElementFile = "Missing" };
			// Setup throws a plain Exception with this message. Setting ElementFile alone does not
			// throw.
			Assert.Equal("ElementFile is not a file name that exists in this project", Assert.Throws<Exception>(() => element.Setup()).Message);
		}

		[Fact]
		public void ContentLoaderFavoursTilesPicksTheScalesImageLoadsFontsSoundsMusicEffectsAndPurges()
		{
			//the app's loader class, with caches of its own
			var loader = new FuelAndFuryContentLoader(_app.Game);
			loader.Setup();
			// This file is written from MonoGame's built-in SpriteEffect below and deleted in
			// finally.
			var effect = Path.Combine(Context.AssetsDirectory, "Content", "Effects", "Sprite.mgfx");
			// Core.Screen.Scale is global and picks textures and fonts, so it is saved here and
			// restored in finally.
			var scale = Core.Screen.Scale;
			try
			{
				//"panel" is a tile of Sheet.bin: the sheet's texture and the tile's place on it; no such name: null
				var panel = loader.LoadTexture("panel");
				Assert.Same(loader.LoadTexture("Sheet", true).Texture, panel.Texture);
				Assert.Equal(new Vector4(0, 0, 128, 128), new Vector4(panel.SpriteTile.X, panel.SpriteTile.Y, panel.SpriteTile.Width, panel.SpriteTile.Height));
				Assert.Null(loader.LoadTexture("Nothing"));
				//no tile "Photo": the image of the scale, Photo_small 2 by 1, Photo_large 8 by 4, Photo 4 by 2 (Purge forgets the last)
				foreach (var (screenScale, width) in new[] { (0.5f, 2), (2f, 8), (1f, 4) })
				{
					Core.Screen.Scale = screenScale;
					loader.Purge();
					Assert.Equal(width, loader.LoadTexture("Photo").Texture.Width);
				}
				//a font is its glyphs (.xnb) and its .font data: Large is Font_32 (38 apart), or Font_16 (19) at scale 0.5
				var font = loader.LoadFont("Font", FontSize.Large);
				Assert.Equal("Fonts/Font_32", font.Texture.Name);
				Assert.Equal(38, font.LineSpacing);
				Core.Screen.Scale = 0.5f;
				Assert.Equal(19, loader.LoadFont("Font", FontSize.Large).LineSpacing);
				Core.Screen.Scale = 1;

				Directory.CreateDirectory(Path.GetDirectoryName(effect));
				// If this resource name is not in the MonoGame assembly, the stream is null and
				// CopyTo throws.
				using (var resource = typeof(Game).Assembly.GetManifestResourceStream("Microsoft.Xna.Framework.Platform.Graphics.Effect.Resources.SpriteEffect.ogl.mgfxo"))
				using (var file = File.Create(effect))
					resource.CopyTo(file);
				var sprite = loader.LoadEffect("Sprite");
				var click = loader.LoadSound("click");
				var theme = loader.LoadMusic("theme");
				var debug = loader.GetDebugTexture();
				Assert.Equal("SpriteBatch", sprite.CurrentTechnique.Name);
				Assert.Equal(TimeSpan.FromSeconds(0.1), click.Duration);
				Assert.Equal(TimeSpan.FromSeconds(1), theme.Duration);
				Assert.Same(sprite, loader.LoadEffect("Sprite"));
				Assert.Same(click, loader.LoadSound("click"));
				Assert.Same(theme, loader.LoadMusic("theme"));
				// Each kind is cached, so a second load gives the same object.
				Assert.Same(font, loader.LoadFont("Font", FontSize.Large));

				//Purge empties the caches and disposes what they held: everything loads anew
				loader.Purge();
				Assert.True(click.IsDisposed);
				Assert.NotSame(sprite, loader.LoadEffect("Sprite"));
				Assert.NotSame(click, loader.LoadSound("click"));
				Assert.NotSame(theme, loader.LoadMusic("theme"));
				//unloaded music loads anew, not disposed
				loader.UnloadMusic("theme");
				Assert.False(loader.LoadMusic("theme").IsDisposed);
				// What LoadFont and GetDebugTexture give after Purge is usable, not a disposed
				// object.
				Assert.False(loader.LoadFont("Font", FontSize.Large).Texture.IsDisposed);
				Assert.False(loader.GetDebugTexture().IsDisposed);
			}
			finally
			{
				Core.Screen.Scale = scale;
				if (File.Exists(effect))
					File.Delete(effect);
				loader.Purge();
			}
		}

		[Fact]
		public void SoundManagerPoolsSoundsFadesThemOffScreenPlaysMusicAndKeepsVolumesAndMutes()
		{
			var sounds = _app.Get<SoundManager>();
			var instances = (Dictionary<string, SoundEffectInstance>)AppFixture.Field(sounds, "_instances");
			var extras = (List<SoundEffectInstance>)AppFixture.Field(sounds, "_disposableInstances");
			// Putting "hum" into the loader's private sound cache makes it loadable without a
			// file.
			var cache = (Dictionary<string, SoundEffect>)AppFixture.Field(_app.Get<ContentLoader>(), "_soundCache");
			var mediaVolume = MediaPlayer.Volume;
			//2 s of silence, still playing when it is played again
			var hum = cache["hum"] = new SoundEffect(new byte[2 * 88200], 44100, AudioChannels.Mono);
			//a second on (two updates, whatever the counter was): the count of extra instances starts again
			Action nextSecond = () =>
			{
				_app.Game.Elapsed = 2;
				sounds.Update(new GameTime());
				sounds.Update(new GameTime());
			};
			// Sounds are disposed first, so the instance read back is the one just made for x.
			Func<float, float> volumeAt = x =>
			{
				sounds.DisposeSounds();
				sounds.PlaySound("hum", new Vector2(x, 360));
				return instances["hum"].Volume;
			};
			try
			{
				sounds.DisposeSounds();
				nextSecond();
				// Four plays give one main instance and two extras; the fourth is dropped by the
				// limit.
				for (int i = 0; i < 4; i++)
					sounds.PlaySound("hum");
				//while it plays, a sound gets at most 2 extra instances a second (_disposableLimit)
				var first = instances["hum"];
				Assert.Equal(SoundState.Playing, first.State);
				Assert.Equal(2, extras.Count);
				nextSecond();
				sounds.PlaySound("hum");
				// Once the second has passed, one more extra is allowed, and none of the earlier
				// ones has been removed.
				Assert.Equal(3, extras.Count);
				sounds.DisposeSounds();
				Assert.True(first.IsDisposed);
				Assert.Empty(instances);
				Assert.Empty(extras);

				//full on the camera's 1280 wide screen, falling to nothing a screen's width off it: 960 / 1280, 640 / 1280
				Assert.Equal(1f, volumeAt(100));
				// -320 is 320 off screen: 1 - 320 / 1280 = 0.75. 1920 is 640 past 1280: 0.5. -5000
				// is more than a screen off: 0, never below.
				Assert.Equal(0.75f, volumeAt(-320));
				Assert.Equal(0.5f, volumeAt(1280 + 640));
				Assert.Equal(0f, volumeAt(-5000));
				sounds.DisposeSounds();

				sounds.SetMusic("theme");
				Assert.Equal(MediaState.Playing, MediaPlayer.State);
				Assert.True(MediaPlayer.IsRepeating);
				// Music plays at DefaultMusicVolume, 0.5, the value restored in finally.
				Assert.Equal(0.5f, MediaPlayer.Volume);
				//the same name again plays nothing anew; restart does
				MediaPlayer.Stop();
				sounds.SetMusic("theme");
				Assert.Equal(MediaState.Stopped, MediaPlayer.State);
				sounds.SetMusic("theme", true);
				Assert.Equal(MediaState.Playing, MediaPlayer.State);
				//the activity paused: the music pauses and sounds stay silent; resumed: the music plays
				_app.Activity.PerformPause();
				Assert.Equal(MediaState.Paused, MediaPlayer.State);
				sounds.PlaySound("hum");
				Assert.Empty(instances);
				_app.Activity.PerformResume();
				Assert.Equal(MediaState.Playing, MediaPlayer.State);
				//stopped music stays stopped through a pause and resume; StopMusic forgets the name, so the same music plays again; no name stops it
				sounds.StopMusic();
				_app.Activity.PerformPause();
				_app.Activity.PerformResume();
				Assert.Equal(MediaState.Stopped, MediaPlayer.State);
				sounds.SetMusic("theme");
				Assert.Equal(MediaState.Playing, MediaPlayer.State);
				sounds.SetMusic(null);
				Assert.Equal(MediaState.Stopped, MediaPlayer.State);
				Assert.False(MediaPlayer.IsRepeating);

				//muted, sounds stay silent
				sounds.MuteSFX();
				sounds.PlaySound("hum");
				Assert.Empty(instances);
				sounds.ToggleMuteSFX();
				sounds.PlaySound("hum");
				Assert.Single(instances);
				sounds.ToggleMuteSFX();
				//turning the volume up unmutes; volumes stay between 0 and 1
				sounds.IncreaseDefaultSFXVolume();
				Assert.False(sounds.SFXMuted);
				Assert.Equal(1f, sounds.DefaultSFXVolume);
				// Eleven steps take the volume from 1 down to 0 and no lower.
				for (int i = 0; i < 11; i++)
					sounds.DecreaseDefaultSFXVolume();
				Assert.Equal(0f, sounds.DefaultSFXVolume);
				sounds.MuteMusic();
				Assert.Equal(0f, MediaPlayer.Volume);
				sounds.ToggleMuteMusic();
				Assert.Equal(0.5f, MediaPlayer.Volume);
				sounds.ToggleMuteMusic();
				// Six steps up from 0.5 reach 1 and stop there.
				for (int i = 0; i < 6; i++)
					sounds.IncreaseDefaultMusicVolume();
				Assert.False(sounds.MusicMuted);
				Assert.Equal(1f, MediaPlayer.Volume);
				for (int i = 0; i < 11; i++)
					sounds.DecreaseDefaultMusicVolume();
				Assert.Equal(0f, MediaPlayer.Volume);
			}
			finally
			{
				// Every piece of shared sound state is put back here. The test's hum is disposed
				// only after it leaves the cache.
				sounds.Backgrounded = false;
				sounds.UnmuteSFX();
				sounds.UnmuteMusic();
				sounds.DefaultSFXVolume = 1;
				sounds.DefaultMusicVolume = 0.5f;
				sounds.SetMusicVolumeToDefault();
				sounds.SetMusic(null);
				MediaPlayer.Volume = mediaVolume;
				sounds.DisposeSounds();
				cache.Remove("hum");
				hum.Dispose();
			}
		}

		[Fact]
		public void ScreenManagerScalesAndStretchesToTheDisplay()
		{
			var game = _app.Game;
			var graphics = _app.Get<GraphicsDeviceManager>();
			// All of these are static or shared, so they are saved in one tuple and assigned back
			// in finally.
			var saved = (Core.Screen.Width, Core.Screen.Height, Core.Screen.OriginalWidth, Core.Screen.OriginalHeight, Core.Screen.Scale,
				graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight, Android.Views.Display.RealWidth, Android.Views.Display.RealHeight,
				Android.OS.Build.VERSION.SdkInt, game.GraphicsLevel);
			Func<int, int, AndroidScreenManager> display = (width, height) =>
			{
				// The display and the back buffer get the same size before a manager is built, and
				// the manager reads them then.
				Android.Views.Display.RealWidth = graphics.PreferredBackBufferWidth = width;
				Android.Views.Display.RealHeight = graphics.PreferredBackBufferHeight = height;
				return new AndroidScreenManager(game);
			};
			try
			{
				//medium: Scale 1, the whole display
				Assert.Equal(1f, display(1280, 720).AdjustedCameraScale);
				Assert.Equal((1f, 1280f, 720f), (Core.Screen.Scale, Core.Screen.Width, Core.Screen.Height));
				//large: Scale 2
				Assert.Equal(1f, display(2048, 1536).AdjustedCameraScale);
				Assert.Equal((2f, 2048f, 1536f), (Core.Screen.Scale, Core.Screen.Width, Core.Screen.Height));
				//small: Scale 0.5, stretched to 640 wide (0.8), drawn 480 / 384 larger
				var small = display(800, 480);
				Assert.Equal((0.5f, 640f, 384f), (Core.Screen.Scale, Core.Screen.Width, Core.Screen.Height));
				Assert.Equal(1.25f, small.AdjustedCameraScale);
				Assert.Equal(Matrix.CreateScale(1.25f, 1.25f, 1), small.AdjustedMatrix);
				Assert.Null(small.ExtraSmallRatio);
				//medium past 1366 wide: stretched to 1366
				var wide = display(1920, 1080);
				Assert.Equal(1366f, Core.Screen.Width, 2);
				// 1920 / 1366 ≈ 1.4056.
				Assert.Equal(1920f / 1366f, wide.AdjustedCameraScale, 4);
				//smaller than 480 by 272: ExtraSmallRatio min(320 / 480, 240 / 272)
				Assert.Equal(320f / 480f, display(320, 240).ExtraSmallRatio);
				//GraphicsLevel 0 takes the small assets: 1280 is stretched by 0.5
				game.GraphicsLevel = 0;
				// 1280 * 0.5 = 640 wide, drawn 1280 / 640 = 2 times larger.
				Assert.Equal(2f, display(1280, 720).AdjustedCameraScale);
				Assert.Equal((0.5f, 640f, 360f), (Core.Screen.Scale, Core.Screen.Width, Core.Screen.Height));
				game.GraphicsLevel = 1;
				//Honeycomb (SDK 11 to 13) leaves 48 pixels to its system bar
				Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.HoneycombMr1;
				display(1280, 800);
				// 800 - 48 = 752, for both the screen and the back buffer.
				Assert.Equal((752f, 752), (Core.Screen.Height, graphics.PreferredBackBufferHeight));
			}
			finally
			{
				(Core.Screen.Width, Core.Screen.Height, Core.Screen.OriginalWidth, Core.Screen.OriginalHeight, Core.Screen.Scale,
					graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight, Android.Views.Display.RealWidth, Android.Views.Display.RealHeight,
					Android.OS.Build.VERSION.SdkInt, game.GraphicsLevel) = saved;
			}
		}

		[Fact]
		public void InputGoesJustPressedPressedJustReleasedNormalSeesTheBackKeyAndPinchZooms()
		{
			var input = _app.Get<InputManager>();
			var keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			var states = new List<string>();
			Action step = () =>
			{
				input.Update(new GameTime());
				states.Add(input.JustPressed ? "JustPressed" : input.JustReleased ? "JustReleased" : input.Pressed ? "Pressed" : "Normal");
			};
			try
			{
				//pressed, held, released, gone
				Touch(1, TouchLocationState.Pressed, 600, 400);
				step();
				step();
				Touch(1, TouchLocationState.Released, 600, 400);
				step();
				step();
				step();
				// A state can last several steps, so Distinct is taken. It keeps the order in
				// which states first appear.
				Assert.Equal(new[] { "JustPressed", "Pressed", "JustReleased", "Normal" }, states.Distinct());
				// WorldPosition keeps the last touch after the release.
				Assert.Equal(new Vector2(600, 400), input.WorldPosition);

				keys.Add(Keys.Back);
				step();
				Assert.True(input.IsKeyJustPressed(Keys.Back));
				step();
				// JustPressed lasts only one update while the key is held.
				Assert.False(input.IsKeyJustPressed(Keys.Back));

				//two touches 100 apart, then 150: zoomed by 50; released: no zoom
				Touch(1, TouchLocationState.Pressed, 100, 100);
				Touch(2, TouchLocationState.Pressed, 200, 100);
				step();
				// The first update with two touches only records their distance.
				Assert.Equal(0, input.GetPinchZoom());
				Touch(2, TouchLocationState.Moved, 250, 100);
				step();
				// 150 - 100 = 50.
				Assert.Equal(50, input.GetPinchZoom());
				Touch(1, TouchLocationState.Released, 100, 100);
				Touch(2, TouchLocationState.Released, 250, 100);
				step();
				step();
				Assert.Equal(0, input.GetPinchZoom());
			}
			finally
			{
				// Every key and touch is released, so later tests start with no input.
				keys.Remove(Keys.Back);
				Touch(1, TouchLocationState.Released, 0, 0);
				Touch(2, TouchLocationState.Released, 0, 0);
				step();
				step();
			}
		}

		[Fact]
		public void FrameRateCounterShowsTheFramesDrawnInTheLastSecond()
		{
			var counter = new FrameRateCounter(_app.Game);
			var spriteBatch = _app.Get<SpriteBatch>();
			var font = _app.Get<ContentLoader>().LoadFont(_app.Game.Font, FontSize.Small);
			// Every update and draw is given 0.6 s of elapsed time.
			var time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.6));
			//what it draws: black behind white, at 34 and 32 design pixels
			Func<string, Color[]> shown = text => _app.Render(() =>
			{
				spriteBatch.DrawString(font, text, new Vector2(34), Color.Black);
				spriteBatch.DrawString(font, text, new Vector2(32), Color.White);
			}, 200, 80);

			// Three draws in the first 0.6 s are counted, though nothing is shown yet.
			_app.Render(() =>
			{
				for (int i = 0; i < 3; i++)
					counter.Draw(time);
			}, 1, 1);
			//0.6 s: the second is not over
			counter.Update(time);
			// Compared pixel for pixel with the same text drawn directly, so the white text and
			// its black shadow 2 pixels off must both match.
			Assert.Equal(shown("FPS: 0"), _app.Render(() => counter.Draw(time), 200, 80));
			//1.2 s: the 4 frames drawn in that second
			counter.Update(time);
			Assert.Equal(shown("FPS: 4"), _app.Render(() => counter.Draw(time), 200, 80));
		}

		/// <summary>
		/// Records its lifecycle calls in order. Button loads the app's Button.bin.
		/// </summary>
		private class ProbeState : GameState
		{
			public readonly List<string> Calls = new List<string>();
			public ElementComponent Button;

			public ProbeState(JalrezaGame game) : base(game)
			{
			}

			public override void CreateComponents()
			{
				Calls.Add("create");
				_mainGroup.Add(Button = new ElementComponent(_game) { ElementFile = "Button", Width = 256, Height = 128 });
			}

			public override void SetupComponents()
			{
				Calls.Add("setup");
				base.SetupComponents();
			}

			public override void Update()
			{
				Calls.Add("update");
				base.Update();
			}

			public override void Draw()
			{
				Calls.Add("draw");
				base.Draw();
			}
		}

		[Fact]
		public void TheGameDestroysTheOldStateAndCreatesSetsUpUpdatesAndDrawsTheNewOne()
		{
			var game = _app.Game;
			var instances = (Dictionary<string, SoundEffectInstance>)AppFixture.Field(_app.Get<SoundManager>(), "_instances");
			// A sound playing under the old state, so its disposal on the change can be seen.
			_app.Get<SoundManager>().PlaySound("click");
			Assert.NotEmpty(instances);
			var probe = new ProbeState(game);
			try
			{
				game.ChangeGameState(probe);
				// ChangeGameState only queues the state, and the swap happens on the next frame.
				Assert.NotSame(probe, game.GameState);
				game.RunOneFrame();
				Assert.Same(probe, game.GameState);
				//the old state's Destroy disposed its sounds
				Assert.Empty(instances);
				// Update and draw repeat every frame, so Distinct is taken. Create and setup must
				// come before them, in that order.
				Assert.Equal(new[] { "create", "setup", "update", "draw" }, probe.Calls.Distinct());
				//its element was set up and updated: its first state is on
				Assert.True(probe.Button.IsState("Idle"));
			}
			finally
			{
				// Back to MainState for the other tests, with one frame for the swap.
				game.ChangeGameState(new MainState(game));
				game.RunOneFrame();
			}
		}
	}
}
