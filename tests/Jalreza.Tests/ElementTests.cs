/*
 * Tests that element files load into their component trees, lay out and draw their children, step
 * through animation frames and states, fire frame events, and pass their alpha and colour down to
 * children. Each test writes element JSON through the fixture's Elements, gets the element from
 * Play (set up and updated once at 0.11 s), then advances it with Step and checks fields,
 * rectangles or rendered pixels. The Elements scope points the loader back at "Data" when the test
 * ends.
 */
using System.Collections.Generic;
using System.Linq;
using Jalreza.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Jalreza.Tests
{
	/// <summary>
	/// shares the App collection's single AppFixture, and so its one game, with the other test
	/// classes; tests never run in parallel.
	/// </summary>
	[Collection("App")]
	public class ElementTests
	{
		private readonly AppFixture _app;

		public ElementTests(AppFixture app)
		{
			_app = app;
		}

		/// <summary>
		/// the colour every pixel of the panel texture draws as.
		/// </summary>
		private static readonly Color Panel = new Color(24, 40, 110);

		/// <summary>
		/// every update in the loop reads the same Game.Elapsed, so each advances the element by
		/// that much time.
		/// </summary>
		private void Step(ElementComponent element, int updates, float elapsed)
		{
			_app.Game.Elapsed = elapsed;
			for (int i = 0; i < updates; i++)
				element.Update();
		}

		[Fact]
		public void ElementLoadsLaysOutStepsLoopsGoesToStateAndPlaysItsSound()
		{
			using (_app.Elements(
				"Child", @"{ ""States"": [ { ""Name"": ""Idle"", ""Children"": [ { ""$type"": ""Sprite"", ""Texture"": ""button"", ""Width"": 64, ""Height"": 32 } ] } ] }",
				"Hero", @"{ ""Name"": ""Hero"", ""FramesPerSecond"": 10, ""InitialState"": ""Intro"", ""Width"": 400, ""Height"": 300,
					""States"": [
						{ ""Name"": ""Intro"", ""MaxFrame"": 3, ""Loops"": true, ""LoopCount"": 1, ""GoToState"": ""Idle"",
							""Events"": { ""2"": { ""Name"": ""sound"", ""Parameter"": ""click"" } },
							""Children"": [
								{ ""$type"": ""Sprite"", ""Texture"": ""panel"", ""Width"": 100, ""Height"": 50, ""ScaleX"": 1.5, ""Top"": 10, ""Right"": 20, ""HorizontalAlignment"": ""Right"" },
								{ ""$type"": ""TextObject"", ""TextKey"": ""welcome"" },
								{ ""$type"": ""ChildElement"", ""ElementFile"": ""Child"", ""Left"": 8, ""Top"": 200, ""Width"": 64, ""Height"": 32 } ] },
						{ ""Name"": ""Idle"" } ] }"))
			{
				var hero = _app.Play("Hero");

				var children = hero.StateComponent.Children;
				Assert.IsType<SpriteComponent>(children[0]);
				Assert.IsType<TextObjectComponent>(children[1]);
				var child = Assert.IsType<ElementComponent>(children[2]);
				Assert.Equal(new Rectangle(8, 200, 64, 32), child.WorldRectangle);
				Assert.IsType<SpriteComponent>(child.StateComponent.Children[0]);

				//right aligned 20 from the parent's 400, 10 down, 100 wide scaled by 1.5: x 280 to 430, y 10 to 60
				var pixels = _app.Render(() => children[0].Draw());
				// index is row * 1280 + column: each pair sits just inside or just outside the 280
				// to 430 by 10 to 60 box.
				Assert.Equal(Panel, pixels[15 * 1280 + 281]);
				Assert.Equal(Panel, pixels[59 * 1280 + 429]);
				Assert.Equal(Color.Transparent, pixels[15 * 1280 + 278]);
				Assert.Equal(Color.Transparent, pixels[59 * 1280 + 431]);
				Assert.Equal(Color.Transparent, pixels[61 * 1280 + 300]);

				// empties the pooled sounds, so a "click" found at the end was played by this
				// element's event.
				_app.Get<SoundManager>().DisposeSounds();
				//10 frames a second: each update of 0.11 s shows the next frame; frame 0 was shown on the first update
				Step(hero, 2, 0.11f);
				// CurrentFrame is the next frame to show: 1 after Play, then two steps show 1 and
				// 2, leaving 3.
				Assert.Equal(3, hero.StateComponent.CurrentFrame);
				Step(hero, 1, 0.11f);
				// showing MaxFrame 3 wraps the next frame back to 0.
				Assert.Equal(0, hero.StateComponent.CurrentFrame);

				//LoopCount 1 plays the loop once more, then the state finishes and goes to Idle
				Step(hero, 4, 0.11f);
				// four steps show frames 0 to 3 once more; after the last the state is Finished,
				// but the switch to Idle waits for the next update.
				Assert.True(hero.StateComponent.Finished);
				Step(hero, 1, 0.11f);
				Assert.True(hero.IsState("Idle"));

				//frame 2's "sound" event played the click sound through the SoundManager
				var sounds = (Dictionary<string, SoundEffectInstance>)AppFixture.Field(_app.Get<SoundManager>(), "_instances");
				// _instances is keyed by sound name.
				Assert.True(sounds.ContainsKey("click"));
			}
		}

		[Fact]
		public void ChildrenTakeTheirElementsAlphaAndColourPremultiplied()
		{
			// the element's Alpha 128 of 255 applies to both sprites; the second's own Alpha 128
			// multiplies it.
			using (_app.Elements("Tinted", @"{ ""Alpha"": 128, ""Width"": 100, ""Height"": 100, ""States"": [ { ""Name"": ""A"", ""Children"": [
				{ ""$type"": ""Sprite"", ""Texture"": ""panel"", ""Width"": 10, ""Height"": 10 },
				{ ""$type"": ""Sprite"", ""Texture"": ""panel"", ""Left"": 20, ""Width"": 10, ""Height"": 10, ""Alpha"": 128 } ] } ] }"))
			{
				var tinted = _app.Play("Tinted");
				// set after Play, so the extra Update passes the grey down to the children before
				// the draw.
				tinted.Color = new Color(128, 128, 128);
				tinted.Update();
				var pixels = _app.Render(() => tinted.Draw());
				//white tinted by the element's grey: 128; alpha 255 and 128 times the element's 128 / 255: 128 and 64;
				//premultiplied: 128 * 128 / 255 = 64 and 128 * 64 / 255 = 32; times the panel's (24, 40, 110)
				AssertNear(new Color(6, 10, 28, 128), pixels[5 * 1280 + 5]);
				AssertNear(new Color(3, 5, 14, 64), pixels[5 * 1280 + 25]);
			}
		}

		private static void AssertNear(Color expected, Color actual)
		{
			// rounding may leave each channel off by one: every squared difference must be at most
			// 1.
			Assert.True(new[] { expected.R - actual.R, expected.G - actual.G, expected.B - actual.B, expected.A - actual.A }.All(d => d * d <= 1), expected + " ~ " + actual);
		}
	}
}
