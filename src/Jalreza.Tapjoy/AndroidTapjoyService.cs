/*
 * Collects Tapjoy currency on Android and hands it to the game. On activity creation it connects
 * to Tapjoy. The point balance is queried on each resume and before the offerwall opens. A
 * positive balance is spent in full, and the spend reply reports the amount through
 * OnCurrencyEarned and shows a reward dialog. _isSpending and _coinsEarned carry state between the
 * balance reply and the spend reply. Music is muted while the offerwall is open and restored on
 * the next resume.
 */
using System;
using Android.App;
using Android.Content;
using Tapjoy;
using Jalreza.XNA;
using Java.Util;
using Microsoft.Xna.Framework;
using Android.OS;
using Jalreza.Core;

namespace Jalreza.Tapjoy
{
    public class AndroidTapjoyService : TapjoyService, ITapjoyNotifier, ITapjoySpendPointsNotifier, ITapjoyConnectNotifier, IDialogInterfaceOnClickListener
    {
        private readonly JalrezaGame _game;
        private int _coinsEarned;
        private bool _isSpending;
        private bool _offerwallOpen;
        private AlertDialog _alert;
        private int _lastPoints;
        private LanguageService _languageService;

        public AndroidTapjoyService(JalrezaGame game)
        {
            _game = game;
            // On return from the offerwall, music is restored first. The balance is then polled so
            // points earned while away are collected.
            AndroidEvents.OnResume += () =>
            {
                if (_offerwallOpen)
                {
                    SoundManager soundManager = _game.Services.GetService<SoundManager>();
                    soundManager.SetMusicVolumeToDefault();
                    _offerwallOpen = false;
                }

                CheckForCurrency();
            };
            AndroidEvents.OnCreate += _ => Start();
            AndroidEvents.OnDestroy += Dispose;

            _languageService = game.Services.GetService<LanguageService>();
        }

        public override bool Supported
        {
            get { return true; }
        }

        public override bool OpenWebsiteSupported
        {
            get { return false; }
        }

        public override void Start()
        {
            Hashtable flags = new Hashtable();
            
            TapjoyConnect.RequestTapjoyConnect(Microsoft.Xna.Framework.Game.Activity, TapjoyId, TapjoyKey, flags, this);
        }

        public override void CheckForCurrency()
        {
            // Before the connection exists, this call does nothing.
            if (TapjoyConnect.TapjoyConnectInstance != null)
                TapjoyConnect.TapjoyConnectInstance.GetTapPoints(this);
        }

        public override void OpenWebsite()
        {
            throw new NotSupportedException();
        }

        public override void OpenOfferwall()
        {
            if (TapjoyConnect.TapjoyConnectInstance != null)
            {
                // This flag tells the resume handler to restore the music volume.
                _offerwallOpen = true;

                SoundManager soundManager = _game.Services.GetService<SoundManager>();
                soundManager.SetMusicVolume(0f);
                // Any pending balance is queried before the offers show, so it is collected now.
                TapjoyConnect.TapjoyConnectInstance.GetTapPoints(this);
                TapjoyConnect.TapjoyConnectInstance.ShowOffers();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            if (TapjoyConnect.TapjoyConnectInstance != null)
                TapjoyConnect.TapjoyConnectInstance.SendShutDownEvent();
        }

        #region Native
        #region Currency Events
        public void GetUpdatePoints(string currencyName, int pointTotal)
        {
            // _isSpending drops balance replies that arrive while a spend is in flight. For
            // example, resume and offerwall polls can answer back to back, and without the flag
            // the same points would be spent twice.
            if (_isSpending || TapjoyConnect.TapjoyConnectInstance == null)
                return;

            // The whole balance is spent, so a total of 50 becomes a spend of 50 and leaves the
            // server balance at zero.
            _coinsEarned = pointTotal;
            if (_coinsEarned > 0)
            {
                _isSpending = true;
                TapjoyConnect.TapjoyConnectInstance.SpendTapPoints(_coinsEarned, this);
            }
        }

        public void GetUpdatePointsFailed(string error)
        {
        }

        /// <summary>
        /// The reward comes from _coinsEarned, not pointTotal, because pointTotal is the balance
        /// left after the spend.
        /// </summary>
        public void GetSpendPointsResponse(string currencyName, int pointTotal)
        {
            if (_coinsEarned > 0)
            {
                // The amount is copied first because _coinsEarned is cleared before the UI-thread
                // callback runs.
                int earned = _coinsEarned;
                Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(() => OnCurrencyEarned(earned));
                ShowDialog(_coinsEarned, currencyName);
                _coinsEarned = 0;
            }

            _isSpending = false;
        }

        /// <summary>
        /// State is cleared so that a later balance poll can try the spend again.
        /// </summary>
        public void GetSpendPointsResponseFailed(string error)
        {
            _isSpending = false;
            _coinsEarned = 0;
        }

        private void ShowDialog(int points, string currencyName)
        {
            Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(() =>
            {
                // If the dialog is still open, the shown amount adds up. For example, 50 on screen
                // plus a new 20 gives a title of 70.
                string message = _languageService.GetString("tapjoyreward", false)
                                                 .Replace("<0>", (_alert != null && _alert.IsShowing ? _lastPoints + points : points).ToString())
                                                 .Replace("<1>", currencyName);

                if (_alert == null)
                {
                    // The dialog is built once and reused. Because it cannot be cancelled, only
                    // its button closes it.
                    _alert = new AlertDialog.Builder(Microsoft.Xna.Framework.Game.Activity, 16973835)
                        .SetCancelable(false)
                        .SetNeutralButton(17039370, this) // ok
                        .Create();
                }

                if (_alert.IsShowing)
                {
                    _lastPoints += points;
                    _alert.SetTitle(message);
                }
                else
                {
                    _lastPoints = points;
                    _alert.SetTitle(message);
                    _alert.Show();
                }
            });
        }

        public void OnClick(IDialogInterface dialog, int which)
        {
            dialog.Dismiss();

            // The running total is cleared so the next dialog starts from the new reward alone.
            _lastPoints = 0;
        }
        #endregion

        #region Connect Events
        public void ConnectFail()
        {
        }

        public void ConnectSuccess()
        {
        }
        #endregion
        #endregion
    }
}
