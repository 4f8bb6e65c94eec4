using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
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
		/// <summary>
		/// A fresh folder for each fixture, removed on Dispose.
		/// </summary>
		public readonly string Temp = Path.Combine(Path.GetTempPath(), "jalreza-tests-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// DataDirectory is set first, so everything created after it writes under Temp.
		/// </summary>
		public AppFixture()
		{
			Context.DataDirectory = Path.Combine(Temp, "data");
			Activity = new MainActivity();
			Game = new FuelAndFuryGame();
			// The first RunOneFrame initializes the game and runs one update and draw.
			AndroidEvents.InvokeOnCreate(null);
			Game.RunOneFrame();
		}

		/// <summary>
		/// Gives null when no such service is registered.
		/// </summary>
		public T Get<T>() where T : class
		{
			return Game.Services.GetService<T>();
		}

		//writes .bin files into a temporary data folder and points the BinaryLoader at it until disposed
		public IDisposable Elements(params string[] nameAndJson)
		{
			var folder = Path.Combine(Temp, "elements");
			Directory.CreateDirectory(folder);
			// Arguments come in pairs, name then JSON. With an odd count, the last name has no
			// JSON and indexing throws.
			for (int i = 0; i < nameAndJson.Length; i += 2)
				File.WriteAllText(Path.Combine(folder, nameAndJson[i] + ".bin"), nameAndJson[i + 1]);
			var loader = Get<BinaryLoader>();
			loader.Directory = folder;
			// Dispose points the loader at "Data" again.
			return new Undo(() => loader.Directory = "Data");
		}

		//an element loaded and set up, after its first update (which shows frame 0), updates of 0.11 s
		public ElementComponent Play(string file)
		{
			// 0.11 s is just over one frame at 10 frames a second, so each update moves one frame.
			Game.Elapsed = 0.11f;
			var element = new ElementComponent(Game) { ElementFile = file };
			element.Setup();
			element.Update();
			return element;
		}

		//draws with the game's SpriteBatch into a render target and returns its pixels
		public Microsoft.Xna.Framework.Color[] Render(Action draw, int width = 1280, int height = 720)
		{
			// Cleared to transparent, so untouched pixels equal Color.Transparent. PointClamp
			// keeps texel edges exact for pixel checks at borders.
			using (var target = new RenderTarget2D(Game.GraphicsDevice, width, height))
			{
				Game.GraphicsDevice.SetRenderTarget(target);
				Game.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Transparent);
				var spriteBatch = Get<SpriteBatch>();
				spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp);
				draw();
				spriteBatch.End();
				Game.GraphicsDevice.SetRenderTarget(null);
				// Row-major: pixel (x, y) is at y * width + x.
				var pixels = new Microsoft.Xna.Framework.Color[width * height];
				target.GetData(pixels);
				return pixels;
			}
		}

		/// <summary>
		/// Finds only private fields declared on the runtime type itself, not on its base classes.
		/// A wrong name gives null and the call then throws.
		/// </summary>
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

		//keeps AndroidEvents' handlers (and, with clear, starts with none) and puts them back when disposed
		public static IDisposable KeepEvents(bool clear)
		{
			var fields = typeof(AndroidEvents).GetFields(BindingFlags.NonPublic | BindingFlags.Static);
			// The values are the delegates themselves. Delegates are immutable, so handlers added
			// later do not change what is put back.
			var values = fields.Select(f => f.GetValue(null)).ToArray();
			if (clear)
				foreach (var field in fields)
					field.SetValue(null, null);
			return new Undo(() =>
			{
				for (int i = 0; i < fields.Length; i++)
					fields[i].SetValue(null, values[i]);
			});
		}

		//runs its action when disposed
		public class Undo : IDisposable
		{
			private readonly Action _action;
			public Undo(Action action) { _action = action; }
			public void Dispose() { _action(); }
		}

		//an HTTP server on 127.0.0.1: answers each request with the body respond gives for its path (null: 404), and keeps the paths asked for
		public sealed class Server : IDisposable
		{
			/// <summary>
			/// Port 0 lets the system pick a free port, which is read into Url after Start.
			/// </summary>
			private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
			private readonly List<string> _requests = new List<string>();
			public readonly string Url;

			public Server(Func<string, byte[]> respond)
			{
				_listener.Start();
				Url = "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/";
				Task.Run(async () =>
				{
					try
					{
						while (true)
						{
							using (var client = await _listener.AcceptTcpClientAsync())
							using (var stream = client.GetStream())
							{
								var reader = new StreamReader(stream, Encoding.ASCII);
								// Only the request line is parsed, and its second word is the
								// path. Headers are read up to the blank line and ignored, and no
								// body is read.
								string path = reader.ReadLine().Split(' ')[1];
								while (!string.IsNullOrEmpty(reader.ReadLine()))
								{
								}
								byte[] body;
								// Count waits on this lock, and respond runs inside it. A respond
								// that blocks (PngServer before its event is set) therefore also
								// holds up Count. Connections are served one at a time.
								lock (_requests)
								{
									_requests.Add(path);
									body = respond(path);
								}
								// Connection: close, one request per connection, so the client
								// sees the end when the stream is closed.
								stream.Write(Encoding.ASCII.GetBytes((body != null ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Length: "
									+ (body != null ? body.Length : 0) + "\r\nConnection: close\r\n\r\n"));
								if (body != null)
									stream.Write(body);
							}
						}
					}
					catch (Exception)
					{
						//the listener stopped
					}
				});
			}

			public int Count(string path)
			{
				lock (_requests)
					return _requests.Count(request => request == path);
			}

			public void Dispose()
			{
				// Stop makes the pending accept throw, which ends the server loop.
				_listener.Stop();
			}
		}
	}

	/// <summary>
	/// All tests in the App collection share one AppFixture. With parallelization off, they run one
	/// at a time.
	/// </summary>
	[CollectionDefinition("App")]
	public class AppCollection : ICollectionFixture<AppFixture>
	{
	}
}
