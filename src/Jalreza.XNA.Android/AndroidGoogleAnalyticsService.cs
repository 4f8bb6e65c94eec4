/*
 * Sends analytics to two back ends: a Google Analytics tracker for views, events and purchase
 * transactions, and the TalkingDataGA calls for events, virtual currency, items and missions.
 * Start must run first. It creates the tracker, initialises TalkingDataGA with the installer
 * package name, registers an anonymous account keyed by device id, and hooks resume and pause
 * through AndroidEvents. Purchase tracking looks up price and currency count in
 * AvailablePurchases.
 */
using System;
using Android.Content;
using GoogleAnalyticsTracking;
using Android.App;
using TalkingGame;
using System.Collections.Generic;

namespace Jalreza.XNA
{
    public class AndroidGoogleAnalyticsService : GoogleAnalyticsService
    {
        private Tracker _tracker;
        private TDGAAccount _account;

        /// <summary>
        /// Must be filled before any purchase call; a null dictionary or an unknown id makes
        /// StartPurchase and CompletePurchase record nothing.
        /// </summary>
        public Dictionary<string, Purchase> AvailablePurchases { get; set; }

        public override void Start(string analyticsId, string appName, string appId)
        {
            GoogleAnalytics googleAnalytics = GoogleAnalytics.GetInstance(Microsoft.Xna.Framework.Game.Activity);
            _tracker = googleAnalytics.GetTracker(analyticsId);
            _tracker.SetAppName(appName);

            string installerId = Microsoft.Xna.Framework.Game.Activity.PackageManager.GetInstallerPackageName(Microsoft.Xna.Framework.Game.Activity.PackageName);
            // Apps installed outside a store report no installer, so the value falls back to
            // unknown.
            if (string.IsNullOrEmpty(installerId)) installerId = "unknown";

            TalkingDataGA.Init(Microsoft.Xna.Framework.Game.Activity, "YOUR_TALKINGDATA_APP_ID", installerId);

            _account = TDGAAccount.SetAccount(TalkingDataGA.GetDeviceId(Microsoft.Xna.Framework.Game.Activity));
            if (_account != null)
            {
                _account.SetAccountType(TDGAAccount.AccountType.Anonymous);
            }

            // These lambdas are never unsubscribed, so each call to Start adds another pair; they
            // last until AndroidEvents.InvokeOnDestroy clears them.
            AndroidEvents.OnResume += () => { TalkingDataGA.OnResume(Microsoft.Xna.Framework.Game.Activity); };
            AndroidEvents.OnPause += () => { TalkingDataGA.OnPause(Microsoft.Xna.Framework.Game.Activity); };
        }

        public override void TrackScreen(string screenName)
        {
            if (_tracker != null)
            {
                _tracker.SendView(screenName);
            }
            // The event goes to TalkingDataGA even without a tracker; for example, screenName menu
            // is sent as screen_menu.
            TalkingDataGA.OnEvent("screen_" + screenName, null);
        }

        public override void TrackEvent(string category, string action, string label, int value)
        {
            if (_tracker != null)
            {
                _tracker.SendEvent(category, action, label, new Java.Lang.Long(value));
            }

            // The three parts are joined with underscores, so category ui, action tap and label
            // play give ui_tap_play; value goes only to Google Analytics.
            TalkingDataGA.OnEvent(category + "_" + action + "_" + label, null);
        }

        public override void StartPurchase(string purchaseId, string transactionId)
        {
            Purchase product = null;

            if (AvailablePurchases != null && AvailablePurchases.TryGetValue(purchaseId, out product))
            {
                TDGAVirtualCurrency.OnChargeRequest(transactionId, purchaseId, product.PriceUSD, "USD", product.CurrencyCount, "IAP");
            }
        }

        public override void CompletePurchase(string purchaseId, string transactionId)
        {
            // Any exception in this block, including a null tracker when Start has not run, is
            // swallowed, so completing a purchase never throws to the caller.
            try
            {
                Purchase product = null;
                if (AvailablePurchases != null && AvailablePurchases.TryGetValue(purchaseId, out product))
                {
                    TDGAVirtualCurrency.OnChargeSuccess(transactionId);

                    // The price is converted to micros, so 0.99 USD becomes Math.Round(990000.0) =
                    // 990000.
                    long itemPriceMicros = (long)Math.Round(product.PriceUSD * 1000000.0);
                    Transaction trans = new Transaction.Builder(transactionId, itemPriceMicros).SetCurrencyCode("USD").SetAffiliation("In-App Store").SetTotalTaxInMicros(0).SetShippingCostInMicros(0).Build();
                    // The product id serves as both SKU and name, with a quantity of 1.
                    Transaction.Item item = new Transaction.Item.Builder(product.Id, product.Id, itemPriceMicros, 1).SetProductCategory("IAPs").Build();
                    trans.AddItem(item);
                    _tracker.TrackTransaction(trans);
                }
            }
            catch (Exception)
            {
            }
        }

        public override void RewardCurrency(double amount, string reason)
        {
            TDGAVirtualCurrency.OnReward(amount, reason);
        }

        public override void PurchaseItem(string itemId, int count, double cost)
        {
            TDGAItem.OnPurchase(itemId, count, cost);
        }

        public override void UseItem(string itemId, int count)
        {
            TDGAItem.OnUse(itemId, count);
        }

        public override void LevelStarted(string levelName)
        {
            TDGAMission.OnBegin(levelName);
        }

        public override void LevelCompleted(string levelName)
        {
            TDGAMission.OnCompleted(levelName);
        }

        public override void LevelFailed(string levelName, string reason)
        {
            TDGAMission.OnFailed(levelName, reason);
        }
    }
}
