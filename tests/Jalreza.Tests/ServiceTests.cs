/*
 * Exercises the game's Android services (analytics, Facebook, Tapjoy and ads) against the shared
 * AppFixture and the fake platform classes that record every call. Each test snapshots the static
 * state it touches, such as recorded lists, the Facebook session, stored preferences, event
 * handlers and music volume, and puts it back in a finally block or through an AppFixture.Undo
 * disposable. This matters because the services and fakes live on after each test. Done and Fault
 * block on service tasks for at most twenty seconds. Lifecycle steps are driven through
 * AndroidEvents and dispatched activity results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using AdNetwork;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using BattlePillars.Droid;
using Com.Facebook;
using Com.Facebook.Model;
using FuelAndFury;
using GoogleAnalyticsTracking;
using Jalreza.XNA;
using TalkingGame;
using Tapjoy;
using Xunit;
using Xna = Microsoft.Xna.Framework;

namespace Jalreza.Tests
{
	/// <summary>
	/// Every class in the "App" collection shares one AppFixture, and xUnit does not run those
	/// tests in parallel with each other.
	/// </summary>
	[Collection("App")]
	public class ServiceTests
	{
		/// <summary>
		/// Limit for each blocking wait in Done and Fault, so a task that never finishes fails its
		/// assertion instead of hanging the run.
		/// </summary>
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
		private readonly AppFixture _app;

		public ServiceTests(AppFixture app)
		{
			_app = app;
		}

		/// <summary>
		/// Ad feed served by the test server. Platform 0 has a disabled banner ahead of the enabled
		/// one, and a house ad and a network ad for each of types 2 and 4; platform 1 has a single
		/// banner.
		/// </summary>
		private const string AdsXml = @"<ads>
	<app id=""fuel"" platform=""1""><ad type=""1"" enabled=""true"" adnetwork=""false"" url=""ios""/></app>
	<app id=""fuel"" platform=""0"">
		<ad type=""1"" enabled=""false"" adnetwork=""false"" url=""off""/>
		<ad type=""1"" enabled=""true"" adnetwork=""false"" url=""banner"" tablet_url=""banner-tablet""><image id=""wide"" path=""w.png""/><image id=""tall"" path=""t.png""/></ad>
		<ad type=""2"" enabled=""true"" adnetwork=""false"" url=""house""/>
		<ad type=""2"" enabled=""true"" adnetwork=""true"" url=""network""/>
		<ad type=""4"" enabled=""true"" adnetwork=""false"" url=""rewarded""/>
		<ad type=""4"" enabled=""true"" adnetwork=""true"" url=""network-video""/>
	</app>
</ads>";

		[Fact]
		public void AnalyticsReachesTheTrackerAndTalkingData()
		{
			// The cast to the Android class exposes the purchase members used below.
			var analytics = (AndroidGoogleAnalyticsService)_app.Get<GoogleAnalyticsService>();
			var tracker = GoogleAnalytics.GetInstance(Xna.Game.Activity).GetTracker(FuelAndFuryGame.AnalyticsId);
			Assert.Equal("Fuel and Fury", tracker.AppName);
			Assert.Contains(TDGAAccount.Accounts, a => a.AccountId == TalkingDataGA.GetDeviceId(Xna.Game.Activity) && a.Type == TDGAAccount.AccountType.Anonymous);

			// Emptied clears the recording lists so that Single and Equal see only this test's
			// calls; earlier entries come back when it is disposed.
			using (Emptied(tracker.Views, tracker.Events, tracker.Transactions, TalkingDataGA.Events, TDGAVirtualCurrency.ChargeRequests, TDGAVirtualCurrency.ChargeSuccesses,
				TDGAVirtualCurrency.Rewards, TDGAItem.Purchases, TDGAItem.Uses, TDGAMission.Begun, TDGAMission.Completed, TDGAMission.Failed))
			{
				analytics.TrackScreen("garage");
				analytics.TrackEvent("ui", "tap", "play", 3);
				analytics.RewardCurrency(50, "daily");
				analytics.PurchaseItem("nitro", 2, 40);
				analytics.UseItem("nitro", 1);
				analytics.LevelStarted("desert");
				analytics.LevelCompleted("desert");
				analytics.LevelFailed("canyon", "crash");
				Assert.Equal(new[] { "garage" }, tracker.Views);
				Assert.Equal(("ui", "tap", "play", 3L), tracker.Events.Single());
				// TalkingData gets the screen as "screen_garage" and the event as
				// category_action_label; the value 3 only reaches the tracker.
				Assert.Equal(new[] { "screen_garage", "ui_tap_play" }, TalkingDataGA.Events);
				Assert.Equal((50.0, "daily"), TDGAVirtualCurrency.Rewards.Single());
				Assert.Equal(("nitro", 2, 40.0), TDGAItem.Purchases.Single());
				Assert.Equal(("nitro", 1), TDGAItem.Uses.Single());
				Assert.Equal(new[] { "desert" }, TDGAMission.Begun);
				Assert.Equal(new[] { "desert" }, TDGAMission.Completed);
				Assert.Equal(("canyon", "crash"), TDGAMission.Failed.Single());

				// Only "coins" is known, so the "gems" start and completion leave no record, which
				// the Single checks below prove. The finally block resets the dictionary to null.
				analytics.AvailablePurchases = new Dictionary<string, Purchase> { { "coins", new Purchase { Id = "coins", PriceUSD = 2.09f, CurrencyCount = 500 } } };
				try
				{
					analytics.StartPurchase("coins", "t1");
					analytics.StartPurchase("gems", "t2");
					analytics.CompletePurchase("coins", "t1");
					analytics.CompletePurchase("gems", "t2");
				}
				finally
				{
					analytics.AvailablePurchases = null;
				}

				// The price is the float 2.09f widened to double, so the expected value is cast
				// the same way; a double 2.09 literal would not compare equal.
				Assert.Equal(("t1", "coins", (double)2.09f, "USD", 500.0, "IAP"), TDGAVirtualCurrency.ChargeRequests.Single());
				Assert.Equal(new[] { "t1" }, TDGAVirtualCurrency.ChargeSuccesses);
				var transaction = tracker.Transactions.Single();
				// Costs are in micros: 2.09 × 1,000,000 = 2,090,000, for one item of the "coins"
				// SKU.
				Assert.Equal(("t1", 2090000L, "USD"), (transaction.TransactionId, transaction.TotalCostInMicros, transaction.CurrencyCode));
				var item = transaction.Items.Single();
				Assert.Equal(("coins", 2090000L, 1L), (item.Sku, item.PriceInMicros, item.Quantity));
			}
		}

		[Fact]
		public void FacebookLogsInRestoresLogsOutFailsWithoutAccountAndOpensTheFanPage()
		{
			var facebook = (AndroidFacebookService)_app.Get<FacebookService>();
			// The same preferences file the service writes the user id and email to.
			var prefs = Application.Context.GetSharedPreferences("FacebookSettings", FileCreationMode.Private);
			using (KeepFacebook(facebook))
			{
				// DeviceAccount is the account the fake session signs in with.
				Session.DeviceAccount = new GraphUser("42", "ann@example.com");
				Done(LogIn(facebook));
				Assert.Equal(("42", "ann@example.com"), (facebook.UserId, facebook.Email));
				Assert.Equal(("42", "ann@example.com"), (prefs.GetString("UserId", null), prefs.GetString("Email", null)));
				//logging in again while the session is open completes at once
				Done(facebook.Login());

				//a new process after Android saved the activity's state: its service reads the user back and restores the session from the bundle
				var saved = new Android.OS.Bundle();
				// Fills the bundle the way Android does before it ends the process.
				_app.Activity.PerformSaveInstanceState(saved);
				using (AppFixture.KeepEvents(true))
				{
					// With the session dropped, the opened session asserted below can only come
					// from the saved bundle.
					Session.Reset();
					var next = new AndroidFacebookService(_app.Game);
					AndroidEvents.InvokeOnCreate(saved);
					Assert.True(Session.ActiveSession.IsOpened);
					Assert.Equal(("42", "ann@example.com"), (next.UserId, next.Email));
				}

				Done(facebook.Logout());
				Assert.Equal((null, null), (facebook.UserId, facebook.Email));
				// Logout stores empty strings rather than removing the keys, so GetString returns
				// "" and not the null default.
				Assert.Equal(("", ""), (prefs.GetString("UserId", null), prefs.GetString("Email", null)));
				Assert.Equal(SessionState.Closed, Session.ActiveSession.State);

				Session.DeviceAccount = null;
				// With no device account the login task faults; Fault unwraps it to the session's
				// own exception.
				var error = Fault(LogIn(facebook));
				Assert.Equal(Session.NoAccountMessage, error.Message);
				Assert.Equal((null, null), (facebook.UserId, facebook.Email));
				Assert.Equal("", prefs.GetString("UserId", null));

				// StartedIntents records every intent the activity starts; it is emptied here so
				// Single sees only the fan page.
				using (Emptied(Xna.Game.Activity.StartedIntents))
				{
					facebook.FanPageName = "fuelandfury";
					facebook.OpenFanPage();
					var intent = Xna.Game.Activity.StartedIntents.Single();
					Assert.Equal((Intent.ActionView, "http://www.facebook.com/fuelandfury"), (intent.Action, intent.Data.ToString()));
				}
			}
		}

		[Fact]
		public void FacebookReopensACachedSessionForTheUserAndAMeRequestErrorClearsIt()
		{
			var facebook = (AndroidFacebookService)_app.Get<FacebookService>();
			var prefs = Application.Context.GetSharedPreferences("FacebookSettings", FileCreationMode.Private);
			using (KeepFacebook(facebook))
			{
				// A user with no email, so the restored Email is checked against "" below.
				Session.DeviceAccount = new GraphUser("7", null);
				Done(LogIn(facebook));

				//a new process: the token is cached but there is no session, and the stored user is gone
				Session.ActiveSession = null;
				// Blanking the stored user means the id seen below must come from the session
				// reopened from the cached token.
				prefs.Edit().PutString("UserId", "").PutString("Email", "").Commit();
				using (AppFixture.KeepEvents(true))
				{
					var next = new AndroidFacebookService(_app.Game);
					AndroidEvents.InvokeOnCreate(null);
					Assert.True(Session.ActiveSession.IsOpened);
					Assert.Equal(("7", ""), (next.UserId, next.Email));
					Assert.Equal("7", prefs.GetString("UserId", null));

					// A me request on a fresh, unopened session ends in an error; handling it
					// clears the service's fields and the stored values.
					Request.ExecuteMeRequestAsync(new Session(Xna.Game.Activity), next);
					Assert.Equal((null, null), (next.UserId, next.Email));
					Assert.Equal(("", ""), (prefs.GetString("UserId", null), prefs.GetString("Email", null)));
				}
			}
		}

		[Fact]
		public void TapjoyConnectsSpendsRewardsShowsTheDialogLowersMusicAndShutsDown()
		{
			var tapjoy = _app.Get<TapjoyService>();
			var sound = _app.Get<SoundManager>();
			var connection = TapjoyConnect.TapjoyConnectInstance;
			Assert.Equal((FuelAndFuryGame.TapjoyId, FuelAndFuryGame.TapjoyKey), (connection.AppId, connection.SecretKey));
			var earned = new List<int>();
			EventHandler<TapjoyEventArgs> onEarned = (s, e) => earned.Add(e.Amount);
			tapjoy.CurrencyEarned += onEarned;
			// Volume and counters are read first because earlier tests may have moved them; the
			// assertions compare against these values.
			float volume = sound.MusicVolume;
			int offers = TapjoyConnect.OffersShown, shutdowns = TapjoyConnect.ShutDownEventsSent;
			try
			{
				// Points waiting on the server: the resume check spends all of them (balance 0),
				// raises CurrencyEarned with 30 and shows the dialog.
				TapjoyConnect.AwardTapPoints(30);
				AndroidEvents.InvokeOnResume();
				Assert.Equal(new[] { 30 }, earned);
				Assert.Equal(0, TapjoyConnect.Balance);
				var dialog = AlertDialog.LastCreated;
				Assert.Equal((true, "You earned 30 coins!"), (dialog.IsShowing, dialog.Title));
				dialog.ClickNeutralButton();
				Assert.False(dialog.IsShowing);

				// The offerwall mutes music; the next resume restores the default volume.
				tapjoy.OpenOfferwall();
				Assert.Equal((0f, offers + 1), (sound.MusicVolume, TapjoyConnect.OffersShown));
				AndroidEvents.InvokeOnResume();
				Assert.Equal(sound.DefaultMusicVolume, sound.MusicVolume);
				//that resume found no points: nothing raised, no dialog
				Assert.Equal(new[] { 30 }, earned);
				Assert.False(dialog.IsShowing);

				using (AppFixture.KeepEvents(false))
					AndroidEvents.InvokeOnDestroy();
				// Destroy sends exactly one shutdown event.
				Assert.Equal(shutdowns + 1, TapjoyConnect.ShutDownEventsSent);
			}
			finally
			{
				// Unsubscribe and restore volume so the shared services are left as found.
				tapjoy.CurrencyEarned -= onEarned;
				sound.SetMusicVolume(volume);
			}
		}

		[Fact]
		public void TapjoyRaisesNothingWhenTheSpendFailsOrItIsNotConnected()
		{
			var tapjoy = (Jalreza.Tapjoy.AndroidTapjoyService)_app.Get<TapjoyService>();
			var sound = _app.Get<SoundManager>();
			var earned = new List<int>();
			EventHandler<TapjoyEventArgs> onEarned = (s, e) => earned.Add(e.Amount);
			tapjoy.CurrencyEarned += onEarned;
			float volume = sound.MusicVolume;
			try
			{
				//the server reports more than the account can spend: the spend fails, and the next check still works
				TapjoyConnect.AwardTapPoints(10);
				// The server claims 50 while only 10 can be spent, so the spend fails, no event is
				// raised and the balance stays at 10.
				tapjoy.GetUpdatePoints("coins", 50);
				Assert.Empty(earned);
				Assert.Equal(10, TapjoyConnect.Balance);
				tapjoy.CheckForCurrency();
				Assert.Equal(new[] { 10 }, earned);
				// Closes the dialog so later tests do not find it showing.
				AlertDialog.LastCreated.ClickNeutralButton();

				//not connected: no check, no offerwall, no music change, no shutdown event
				TapjoyConnect.Reset();
				TapjoyConnect.AwardTapPoints(10);
				tapjoy.CheckForCurrency();
				tapjoy.OpenOfferwall();
				tapjoy.Dispose();
				Assert.Equal(new[] { 10 }, earned);
				Assert.Equal((10, 0, 0), (TapjoyConnect.Balance, TapjoyConnect.OffersShown, TapjoyConnect.ShutDownEventsSent));
				Assert.Equal(volume, sound.MusicVolume);
			}
			finally
			{
				tapjoy.CurrencyEarned -= onEarned;
				sound.SetMusicVolume(volume);
				// Reset, then Start reconnects, so later tests find Tapjoy connected again.
				TapjoyConnect.Reset();
				tapjoy.Start();
			}
		}

		[Fact]
		public void AdsArePickedFromTheServerAndCachedAndTheAdServiceShowsThem()
		{
			// The server returns the feed for any path and counts requests per path.
			using (var server = new AppFixture.Server(path => Encoding.UTF8.GetBytes(AdsXml)))
			{
				var sizes = new List<int>();
				// Random records each candidate count and always picks the last candidate, n - 1,
				// so choices are fixed.
				var client = new AdClient(Xna.Game.Activity) { Url = server.Url + "ads.xml", Random = n => { sizes.Add(n); return n - 1; } };
				// The disabled banner is skipped, which leaves one candidate; Random is not called
				// for it, as sizes shows.
				var banner = Done(client.GetAd("fuel", AdType.Banner));
				Assert.Equal("banner", banner.Url);
				// Two fullscreen candidates: Random(2) returns 1, the network ad, which is second
				// in file order.
				Assert.Equal("network", Done(client.GetAd("fuel", AdType.Fullscreen)).Url);
				Assert.Equal(new[] { 2 }, sizes);
				// An unknown app yields null rather than a fault.
				Assert.Null(Done(client.GetAd("other", AdType.Banner)));
				client.Platform = Platform.iOS;
				Assert.Equal("ios", Done(client.GetAd("fuel", AdType.Banner)).Url);
				// Switching platform reuses the cached feed: one fetch for all four requests.
				Assert.Equal(1, server.Count("/ads.xml"));

				Assert.Equal(("banner-tablet", "banner"), (banner.GetUrl(true), banner.GetUrl(false)));
				// An unknown image id falls back to the first image listed, "w.png".
				Assert.Equal(("t.png", "w.png"), (banner.GetImageById("tall").Path, banner.GetImageById("none").Path));
			}

			var ads = (AndroidAdService)_app.Get<AdService>();
			// Reads the service's private provider, a fake that counts what it shows.
			var provider = (AdNetworkProvider)AppFixture.Field(ads, "_adProvider");
			var views = Xna.Game.Activity.Window.ContentViews;
			var rewarded = ads.AdRewarded;
			var answers = new List<bool>();
			// Records each reward answer; the original handler is restored in the finally block.
			ads.AdRewarded = answers.Add;
			try
			{
				using (Emptied(views))
				{
					ads.ShowBanner(AdPlacement.Top);
					Assert.Same(provider.View, views.Single());
					// A top placement adds the provider's view to the window, centred horizontally
					// at the top.
					Assert.Equal(GravityFlags.Top | GravityFlags.CenterHorizontal, ((FrameLayout.LayoutParams)views[0].LayoutParameters).Gravity);
					ads.Hide();
					Assert.Empty(views);
					ads.ShowBanner(AdPlacement.Bottom);
					Assert.Equal(GravityFlags.Bottom | GravityFlags.CenterHorizontal, ((FrameLayout.LayoutParams)views.Single().LayoutParameters).Gravity);
					ads.Hide();
					Assert.Empty(views);
				}

				int shown = provider.FullscreenShown;
				ads.ShowFullscreen();
				Assert.Equal(shown + 1, provider.FullscreenShown);
				// Before VideoWatched is set the reward answer is false, then true.
				ads.ShowRewardAd();
				provider.VideoWatched = true;
				ads.ShowRewardAd();
				Assert.Equal(new[] { false, true }, answers);
			}
			finally
			{
				ads.AdRewarded = rewarded;
			}
		}

		[Fact]
		public void AdClientAsksAgainAfterAFailedFetchAndKeepsHouseAdsOfEveryRequestedType()
		{
			int fetches = 0;
			// The first request gets no body and fails; later ones get the feed.
			using (var server = new AppFixture.Server(path => fetches++ == 0 ? null : Encoding.UTF8.GetBytes(AdsXml)))
			{
				var sizes = new List<int>();
				var client = new AdClient(Xna.Game.Activity) { Url = server.Url + "ads.xml", Random = n => { sizes.Add(n); return n - 1; } };
				// The failure is not cached: the next GetAd fetches again, giving the count of 2.
				Assert.IsType<WebException>(Fault(client.GetAd("fuel", AdType.Banner)));
				// With both flags and true, only the two house ads remain: Random(2) picks index
				// 1, the rewarded one.
				var ad = Done(client.GetAd("fuel", AdType.Fullscreen | AdType.Rewarded, true));
				Assert.Equal(2, server.Count("/ads.xml"));
				//house fullscreen and house rewarded; neither network ad, nor the banner
				Assert.Equal(new[] { 2 }, sizes);
				Assert.Equal("rewarded", ad.Url);
			}
		}

		//tests run on the game's thread: wait there for the services' tasks (an await would go on on another thread)
		private static T Done<T>(Task<T> task)
		{
			// Once Done returns the task has finished, so Result does not block.
			Done((Task)task);
			return task.Result;
		}

		private static void Done(Task task)
		{
			// Wait returns false on timeout, which fails the assertion; a faulted task makes Wait
			// throw instead.
			Assert.True(task.Wait(Wait));
		}

		private static Exception Fault(Task task)
		{
			// GetBaseException strips the AggregateException down to the innermost error.
			return Assert.Throws<AggregateException>(() => task.Wait(Wait)).GetBaseException();
		}

		//empties the lists until disposed, then puts their items back
		private static IDisposable Emptied(params IList[] lists)
		{
			// Copies are taken before clearing; the undo clears again before re-adding, so
			// anything the test added is dropped.
			var saved = lists.Select(l => l.Cast<object>().ToArray()).ToArray();
			foreach (var list in lists)
				list.Clear();
			return new AppFixture.Undo(() =>
			{
				for (int i = 0; i < lists.Length; i++)
				{
					lists[i].Clear();
					foreach (var item in saved[i])
						lists[i].Add(item);
				}
			});
		}

		//Login starts Facebook's login activity; Android then gives the activity its result
		private Task LogIn(FacebookService facebook)
		{
			// The login task stays pending until the activity result is dispatched, so Login must
			// be called first.
			var login = facebook.Login();
			_app.Activity.DispatchActivityResult(Session.DefaultAuthorizeActivityCode, Result.Ok, null);
			return login;
		}

		//a device with no account and a new session; afterwards the app's session, user and preferences as they were
		private static IDisposable KeepFacebook(AndroidFacebookService facebook)
		{
			// Everything is captured before Reset replaces the session, and the undo puts back the
			// session, the three fields and the stored user.
			var session = Session.ActiveSession;
			var user = (facebook.UserId, facebook.Email, facebook.FanPageName);
			var prefs = Application.Context.GetSharedPreferences("FacebookSettings", FileCreationMode.Private);
			var stored = (prefs.GetString("UserId", null), prefs.GetString("Email", null));
			Session.Reset();
			Session.ActiveSession = new Session(Xna.Game.Activity);
			return new AppFixture.Undo(() =>
			{
				Session.Reset();
				Session.ActiveSession = session;
				(facebook.UserId, facebook.Email, facebook.FanPageName) = user;
				prefs.Edit().PutString("UserId", stored.Item1).PutString("Email", stored.Item2).Commit();
			});
		}
	}
}
