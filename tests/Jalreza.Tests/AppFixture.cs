using System;
using System.IO;
using System.Reflection;
using Android.Content;
using FuelAndFury;
using Jalreza.Core.Conversion;
using Jalreza.XNA;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalreza.Tests
{
	//the app as MainActivity builds it (without the blocking Run), driven with RunOneFrame; MonoGame holds one Game at a time
	public class AppFixture : IDisposable
	{
		public readonly MainActivity Activity;
		public readonly FuelAndFuryGame Game;
		public readonly string Temp = Path.Combine(Path.GetTempPath(), "jalreza-tests-" + Guid.NewGuid().ToString("N"));

		public AppFixture()
		{
			Context.DataDirectory = Path.Combine(Temp, "data");
			Activity = new MainActivity();
			Game = new FuelAndFuryGame();
			AndroidEvents.InvokeOnCreate(null);
			Game.RunOneFrame();
		}

		public T Get<T>() where T : class
		{
			return Game.Services.GetService<T>();
		}

		//writes .bin files into a temporary data folder and points the BinaryLoader at it until disposed
		public IDisposable Elements(params string[] nameAndJson)
		{
			var folder = Path.Combine(Temp, "elements");
			Directory.CreateDirectory(folder);
			for (int i = 0; i < nameAndJson.Length; i += 2)
				File.WriteAllText(Path.Combine(folder, nameAndJson[i] + ".bin"), nameAndJson[i + 1]);
			var loader = Get<BinaryLoader>();
			loader.Directory = folder;
			return new Undo(() => loader.Directory = "Data");
		}

		//an element loaded and set up, after its first update (which shows frame 0), updates of 0.11 s
		public ElementComponent Play(string file)
		{
			Game.Elapsed = 0.11f;
			var element = new ElementComponent(Game) { ElementFile = file };
			element.Setup();
			element.Update();
			return element;
		}

		//draws with the game's SpriteBatch into a render target and returns its pixels
		public Microsoft.Xna.Framework.Color[] Render(Action draw, int width = 1280, int height = 720)
		{
			using (var target = new RenderTarget2D(Game.GraphicsDevice, width, height))
			{
				Game.GraphicsDevice.SetRenderTarget(target);
				Game.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Transparent);
				var spriteBatch = Get<SpriteBatch>();
				spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp);
				draw();
				spriteBatch.End();
				Game.GraphicsDevice.SetRenderTarget(null);
				var pixels = new Microsoft.Xna.Framework.Color[width * height];
				target.GetData(pixels);
				return pixels;
			}
		}

		public static object Field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		public void Dispose()
		{
			Game.Dispose();
			if (Directory.Exists(Temp))
				Directory.Delete(Temp, true);
		}

		//runs its action when disposed
		public class Undo : IDisposable
		{
			private readonly Action _action;
			public Undo(Action action) { _action = action; }
			public void Dispose() { _action(); }
		}
	}

	[CollectionDefinition("App")]
	public class AppCollection : ICollectionFixture<AppFixture>
	{
	}
}
