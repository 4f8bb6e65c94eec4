/*
 * xUnit tests that drive the Android layer through the shared AppFixture: its game, its activity
 * and the services it hands out through Get<T>. The activity records each intent it starts, and
 * the tests read the newest one to see what a service asked Android to do. Several tests change
 * process-wide state: cultures, Environment.ExternalStorageState, DisplayMetrics, the cached
 * tablet answer in Helpers and the AndroidEvents handlers. Each one restores that state in a
 * finally block or through KeepEvents. Tests in one xUnit collection run one at a time, so this
 * sharing holds only within "App".
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Jalreza.Core;
using Jalreza.XNA;
using TalkingGame;
using Xunit;

namespace Jalreza.Tests
{
	//the Android layer as MainActivity's game registered it
	[Collection("App")]
	public class AndroidTests
	{
		/// <summary>
		/// This is the one fixture for the whole collection, so whatever a test leaves behind is
		/// seen by the tests that follow it.
		/// </summary>
		private readonly AppFixture _app;

		public AndroidTests(AppFixture app)
		{
			_app = app;
		}

		/// <summary>
		/// The image file is looked up next to the test assembly. Share must copy it byte for byte,
		/// and PngServer serves it.
		/// </summary>
		private static readonly string ShareImage = Path.Combine(AppContext.BaseDirectory, "shareimage.png");

		/// <summary>
		/// GetAwaiter().GetResult() rethrows the task's own exception rather than an
		/// AggregateException, which lets Assert.Throws&lt;IOException&gt; match it.
		/// </summary>
		private static void Write(FileService files, string path, string text)
		{
			files.Write(path, s => s.Write(Encoding.UTF8.GetBytes(text))).GetAwaiter().GetResult();
		}

		private static string Read(FileService files, string path)
		{
			string text = null;
			// Text stays null if FileService never runs the callback.
			files.Read(path, s => text = new StreamReader(s).ReadToEnd()).GetAwaiter().GetResult();
			return text;
		}

		private Intent LastIntent()
		{
			var intents = _app.Activity.StartedIntents;
			// Throws when no intent has been started yet.
			return intents[intents.Count - 1];
		}

		private static bool Until(Func<bool> condition)
		{
			// Polls at most 500 times with 20 ms sleeps, about 10 s in all. The final check lets a
			// condition that turns true during the last sleep still pass.
			for (int i = 0; i < 500 && !condition(); i++)
				Thread.Sleep(20);
			return condition();
		}

		[Fact]
		public void SavedDataWritesReadsKeepsTheOldValueOnAFailedWriteDeletesAndOpensUrls()
		{
			var files = _app.Get<FileService>();
			// Markup characters, an accented letter and a newline show that the bytes come back
			// exactly as written.
			Write(files, "android-tests-slot", "level=7 <&> é\n");
			Assert.Equal("level=7 <&> é\n", Read(files, "android-tests-slot"));

			// The writer puts bytes down and then fails. The next assert shows the slot still
			// holds its earlier value and not "half".
			Assert.Throws<IOException>(() => files.Write("android-tests-slot", s =>
			{
				s.Write(Encoding.UTF8.GetBytes("half"));
				throw new IOException("disk full");
			}).GetAwaiter().GetResult());
			Assert.Equal("level=7 <&> é\n", Read(files, "android-tests-slot"));

			files.Delete("android-tests-slot").Wait();
			// Assert.Throws wants exactly Exception here, not a subclass.
			var error = Assert.Throws<Exception>(() => Read(files, "android-tests-slot"));
			Assert.Equal("Failed to load android-tests-slot does not exist!", error.Message);

			//OpenUrl starts a VIEW intent; rating goes through it
			_app.Get<RatingService>().Rate();
			Assert.Equal((Intent.ActionView, "http://www.youtube.com/watch?v=oHg5SJYRHA0"), (LastIntent().Action, LastIntent().Data.ToString()));
		}

		[Fact]
		public void LanguageServiceDetectsTheLocaleAndMapsKeysToTheAppsStrings()
		{
			// Both cultures are saved because the service sets both of them, as the asserts on
			// CurrentCulture.Name show.
			CultureInfo culture = CultureInfo.CurrentCulture, ui = CultureInfo.CurrentUICulture;
			try
			{
				// Each row holds the UI locale to set, the culture name the service should switch
				// to, the expected Culture and its script flags. For example, de-AT becomes de-DE,
				// and sv-SE, which has no mapped language, falls back to en-US English.
				foreach (var (locale, name, expected, roman, asian) in new[] {
					("de-AT", "de-DE", Culture.German, true, false), ("fr-CA", "fr-FR", Culture.French, true, false),
					("ja-JP", "ja-JP", Culture.Japanese, false, true), ("sv-SE", "en-US", Culture.English, true, false) })
				{
					CultureInfo.CurrentUICulture = new CultureInfo(locale);
					// A new service is built on each pass, so detection runs again after the UI
					// culture changes.
					var detected = new AndroidLanguageService(_app.Game);
					Assert.Equal(expected, detected.Culture);
					Assert.Equal(name, CultureInfo.CurrentCulture.Name);
					Assert.Equal(name, CultureInfo.CurrentUICulture.Name);
					Assert.Equal(roman, detected.RomanCharacters);
					Assert.Equal(asian, detected.OversizedLarge);
					Assert.Equal(asian, detected.NeedRemoveSpaces);
					Assert.Equal(asian, detected.NeverRemoveSpaces);
				}
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
				CultureInfo.CurrentUICulture = ui;
			}

			var strings = _app.Get<LanguageService>();
			// "app-name" and "app.name" give the same string, and an unknown key gives an empty
			// string rather than null.
			Assert.Equal("Fuel and Fury", strings.GetString("app-name", false));
			Assert.Equal("Fuel and Fury", strings.GetString("app.name", false));
			Assert.Equal("", strings.GetString("no_such_key", false));

			//a reserved word is asked for with a leading underscore (the tests' Resources/values/TestStrings.xml has "_int")
			bool upper = strings.ToUpper;
			try
			{
				Assert.Equal("reserved", strings.GetString("int", false));
				strings.ToUpper = true;
				// With ToUpper set, the string comes back in capitals and its <0> <1> placeholders
				// are left in place.
				Assert.Equal("YOU EARNED <0> <1>!", strings.GetString("tapjoyreward", false));
				// This key, asked for with true, keeps its mixed case even while ToUpper is set.
				Assert.Equal("Welcome to Fuel and Fury", strings.GetString("welcome", true));
			}
			finally
			{
				strings.ToUpper = upper;
			}
		}

		[Fact]
		public void LanguageServiceReturnsAnEmptyOrNullKeyAsItIs()
		{
			var strings = _app.Get<LanguageService>();
			Assert.Equal("", strings.GetString("", false));
			Assert.Null(strings.GetString(null, false));
		}

		[Fact]
		public void InternetServiceReportsThisMachinesNetwork()
		{
			bool up = NetworkInterface.GetAllNetworkInterfaces().Any(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up);
			var internet = Assert.IsType<AndroidInternetService>(_app.Get<InternetService>());
			Assert.Equal(up, internet.IsOnline());
		}

		[Fact]
		public void ShareCopiesTheImageSendsItWithTheTextAndCompletesOnTheActivityResult()
		{
			// The task stays pending until the share activity returns its result.
			var task = _app.Get<SharingService>().Share("http://fuelandfury.example", "Beat my score");

			var share = LastIntent();
			Assert.Equal(Intent.ActionSend, share.Action);
			Assert.Equal("image/*", share.Type);
			Assert.Equal("Beat my score", share.GetStringExtra(Intent.ExtraText));
			string uri = share.GetParcelableExtra(Intent.ExtraStream).ToString();
			Assert.StartsWith("file://", uri);
			string file = Path.GetFullPath(uri.Substring("file://".Length));
			Assert.Equal(Path.Combine(Context.DataDirectory, "sdcard", "Android", "data", _app.Activity.PackageName, "cache", "share.png"), file);
			Assert.Equal(File.ReadAllBytes(ShareImage), File.ReadAllBytes(file));

			Assert.False(task.IsCompleted);
			// Request code 0 with Ok completes the task.
			_app.Activity.DispatchActivityResult(0, Result.Ok, null);
			Assert.True(task.IsCompletedSuccessfully);
		}

		[Fact]
		public void ShareWithoutExternalStorageUsesTheCacheFolder()
		{
			string state = Android.OS.Environment.ExternalStorageState;
			// Any state other than "mounted" counts as having no external storage.
			Android.OS.Environment.ExternalStorageState = "removed";
			try
			{
				var task = _app.Get<SharingService>().Share(null, "Beat my score");
				string file = Path.Combine(Context.DataDirectory, "cache", "share.png");
				Assert.Equal("file://" + file, LastIntent().GetParcelableExtra(Intent.ExtraStream).ToString());
				Assert.Equal(File.ReadAllBytes(ShareImage), File.ReadAllBytes(file));
				// Canceled also completes the task successfully, so a dismissed share does not
				// leave it hanging.
				_app.Activity.DispatchActivityResult(0, Result.Canceled, null);
				Assert.True(task.IsCompletedSuccessfully);
			}
			finally
			{
				Android.OS.Environment.ExternalStorageState = state;
			}
		}

		[Fact]
		public void TabletIsADisplayOfSixInchesOrMoreAndTheAnswerIsKept()
		{
			DisplayMetrics metrics = _app.Activity.Resources.DisplayMetrics;
			int width = metrics.WidthPixels, height = metrics.HeightPixels;
			float xdpi = metrics.Xdpi, ydpi = metrics.Ydpi;
			// Helpers caches its answer in a static field. The test sets the field to null through
			// reflection so the metrics are measured again.
			var cache = typeof(Helpers).GetField("_isTablet", BindingFlags.NonPublic | BindingFlags.Static);
			object cached = cache.GetValue(null);
			try
			{
				//2560x1600 at 300 dpi: 10 inches
				metrics.WidthPixels = 2560;
				metrics.HeightPixels = 1600;
				metrics.Xdpi = metrics.Ydpi = 300f;
				cache.SetValue(null, null);
				Assert.True(Helpers.IsTablet(_app.Activity));

				//800x480 at 233 dpi: 4 inches; the first answer is kept until the cache is reset
				metrics.WidthPixels = 800;
				metrics.HeightPixels = 480;
				metrics.Xdpi = metrics.Ydpi = 233f;
				// This is still true: the cached answer from the 10-inch display is used, not the
				// new metrics.
				Assert.True(Helpers.IsTablet(_app.Activity));
				cache.SetValue(null, null);
				Assert.False(Helpers.IsTablet(_app.Activity));
			}
			finally
			{
				metrics.WidthPixels = width;
				metrics.HeightPixels = height;
				metrics.Xdpi = xdpi;
				metrics.Ydpi = ydpi;
				cache.SetValue(null, cached);
			}
		}

		[Fact]
		public void ImageCacheDownloadsOnceCallsBackAndThenServesFromTheCache()
		{
			// The gate holds every server response back, so both LoadImage calls are made before
			// the download finishes.
			var answer = new ManualResetEventSlim();
			using (var server = PngServer(answer))
			{
				//two callers ask before the download is done: both are called back
				var cache = new ImageCache();
				var loaded = new TaskCompletionSource<Drawable>();
				var second = new TaskCompletionSource<Drawable>();
				// Null means the image is not cached yet, and the callback will run later.
				Assert.Null(cache.LoadImage(server.Url + "ad.png", image => loaded.TrySetResult(image)));
				Assert.Null(cache.LoadImage(server.Url + "ad.png", image => second.TrySetResult(image)));
				answer.Set();
				var image = loaded.Task.WaitAsync(TimeSpan.FromSeconds(10)).Result;
				Assert.Equal(64, image.IntrinsicWidth);
				Assert.Same(image, second.Task.WaitAsync(TimeSpan.FromSeconds(10)).Result);

				Assert.Same(image, cache.LoadImage(server.Url + "ad.png", null));
				// Two waiting callers and a cached read add up to a single request to the server.
				Assert.Equal(1, server.Count("/ad.png"));
			}
		}

		[Fact]
		public void ImageCacheCallsBackForAnEscapedUrlAndRetriesAFailedDownload()
		{
			using (var server = PngServer())
			{
				//the callback is found under the url it was asked for, also when the Uri writes it otherwise (%20)
				var cache = new ImageCache();
				var loaded = new TaskCompletionSource<Drawable>();
				Assert.Null(cache.LoadImage(server.Url + "ad%20two.png", image => loaded.TrySetResult(image)));
				Assert.Equal(64, loaded.Task.WaitAsync(TimeSpan.FromSeconds(10)).Result.IntrinsicHeight);

				//a failed download calls nothing back, keeps nothing, and the next call tries again
				bool called = false;
				// Each call for the missing image returns null. Two or more server hits show that
				// the failed download was not cached and was tried again.
				Assert.True(Until(() => cache.LoadImage(server.Url + "missing.png", image => called = true) == null && server.Count("/missing.png") >= 2));
				Assert.False(called);
			}
		}

		[Fact]
		public void PauseAndResumeReachTheGameAndTheServicesAndDestroyClearsTheHandlers()
		{
			var sound = _app.Get<SoundManager>();
			// Resuming first makes the following pause a real change from a running state.
			_app.Activity.PerformResume();
			int pauses = TalkingDataGA.PauseCount, resumes = TalkingDataGA.ResumeCount;
			_app.Activity.PerformPause();
			Assert.True(sound.Backgrounded);
			Assert.Equal(pauses + 1, TalkingDataGA.PauseCount);
			_app.Activity.PerformResume();
			Assert.False(sound.Backgrounded);
			Assert.Equal(resumes + 1, TalkingDataGA.ResumeCount);

			//OnDestroy clears every service's handlers: keep them to put back for the other tests
			using (AppFixture.KeepEvents(false))
			{
				_app.Activity.PerformDestroy();
				// After destroy, every non-public static field of AndroidEvents is null, meaning
				// no handler is left.
				Assert.All(typeof(AndroidEvents).GetFields(BindingFlags.NonPublic | BindingFlags.Static), field => Assert.Null(field.GetValue(null)));
				_app.Activity.PerformPause();
				_app.Activity.PerformResume();
				// The counts stay the same, because the pause and resume handlers are gone after
				// destroy.
				Assert.Equal(pauses + 1, TalkingDataGA.PauseCount);
				Assert.Equal(resumes + 1, TalkingDataGA.ResumeCount);
				//a new intent reaches its handlers
				Intent received = null;
				// Handlers added after destroy still receive events.
				AndroidEvents.OnNewIntent += intent => received = intent;
				var sent = new Intent(Intent.ActionView);
				_app.Activity.PerformNewIntent(sent);
				Assert.Same(sent, received);
			}
		}

		//serves the app's shareimage.png for any path but those with "missing" (404)
		//answers once answer is set (at once without one)
		private static AppFixture.Server PngServer(ManualResetEventSlim answer = null)
		{
			var png = File.ReadAllBytes(ShareImage);
			return new AppFixture.Server(path =>
			{
				// The server's handler blocks here until the test sets the gate.
				if (answer != null)
					answer.Wait();
				return path.Contains("missing") ? null : png;
			});
		}
	}
}
