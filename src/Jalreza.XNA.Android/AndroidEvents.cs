/*
 * Relays Android activity lifecycle callbacks to any part of the game through static events. Code
 * subscribes with the events, and the matching Invoke method runs every attached handler of that
 * kind in the order they were added. Because the storage is static, handlers are shared across the
 * process and survive any single object until InvokeOnDestroy clears them all.
 */
using System;
using Android.App;
using Android.Content;

namespace Jalreza.XNA
{
    public static class AndroidEvents
    {
        /// <summary>
        /// Backing delegates for the custom accessors; each holds a multicast chain that += extends
        /// and -= trims, and it is null while nothing is attached.
        /// </summary>
        private static Action _onResume;
        private static Action _onPause;
        private static Action _onStart;
        private static Action _onStop;
        private static Action _onDestroy;
        private static Action<Android.OS.Bundle> _onCreate;
        private static Action<Android.OS.Bundle> _onSaveInstanceState;
        private static Action<int, Android.App.Result, Intent> _onActivityResult;
        private static Action<Intent> _onNewIntent;

        /// <summary>
        /// The accessors only combine and remove delegates; removing a handler that was never added
        /// leaves the chain unchanged.
        /// </summary>
        public static event Action<Intent> OnNewIntent
        {
            add
            {
                _onNewIntent += value;
            }
            remove
            {
                _onNewIntent -= value;
            }
        }

        public static event Action<int, Android.App.Result, Intent> OnActivityResult
        {
            add
            {
                _onActivityResult += value;
            }
            remove
            {
                _onActivityResult -= value;
            }
        }

        public static event Action<Android.OS.Bundle> OnCreate
        {
            add
            {
                _onCreate += value;
            }
            remove
            {
                _onCreate -= value;
            }
        }

        public static event Action<Android.OS.Bundle> OnSaveInstanceState
        {
            add
            {
                _onSaveInstanceState += value;
            }
            remove
            {
                _onSaveInstanceState -= value;
            }
        }

        public static event Action OnResume
        {
            add
            {
                _onResume += value;
            }
            remove
            {
                _onResume -= value;
            }
        }

        public static event Action OnPause
        {
            add
            {
                _onPause += value;
            }
            remove
            {
                _onPause -= value;
            }
        }

        public static event Action OnStart
        {
            add
            {
                _onStart += value;
            }
            remove
            {
                _onStart -= value;
            }
        }

        public static event Action OnStop
        {
            add
            {
                _onStop += value;
            }
            remove
            {
                _onStop -= value;
            }
        }

        public static event Action OnDestroy
        {
            add
            {
                _onDestroy += value;
            }
            remove
            {
                _onDestroy -= value;
            }
        }

        public static void InvokeNewIntent(global::Android.Content.Intent intent)
        {
            // Copying the delegate to a local before the null check means a handler removed on
            // another thread between the check and the call cannot cause a null invocation.
            var e = _onNewIntent;
            if (e != null)
            {
                e(intent);
            }
        }

        /// <summary>
        /// Arguments pass straight through with no filtering on requestCode, so every handler sees
        /// every activity result.
        /// </summary>
        public static void InvokeActivityResult(int requestCode, global::Android.App.Result resultCode, global::Android.Content.Intent intent)
        {
            var e = _onActivityResult;
            if (e != null)
            {
                e(requestCode, resultCode, intent);
            }
        }

        /// <summary>
        /// On a fresh start Android passes a null bundle, and it reaches the handlers unchanged.
        /// </summary>
        public static void InvokeOnCreate(global::Android.OS.Bundle bundle)
        {
            var e = _onCreate;
            if (e != null)
            {
                e(bundle);
            }
        }

        public static void InvokeOnSaveInstanceState(global::Android.OS.Bundle bundle)
        {
            var e = _onSaveInstanceState;
            if (e != null)
            {
                e(bundle);
            }
        }

        public static void InvokeOnResume()
        {
            var e = _onResume;
            if (e != null)
            {
                e();
            }
        }

        public static void InvokeOnPause()
        {
            var e = _onPause;
            if (e != null)
            {
                e();
            }
        }

        public static void InvokeOnStart()
        {
            var e = _onStart;
            if (e != null)
            {
                e();
            }
        }

        public static void InvokeOnStop()
        {
            var e = _onStop;
            if (e != null)
            {
                e();
            }
        }

        public static void InvokeOnDestroy()
        {
            var e = _onDestroy;
            if (e != null)
            {
                e();
            }

            // Every chain is cleared only after the destroy handlers have run, so they are not
            // lost first; anything subscribed earlier is dropped and must subscribe again to
            // receive a later activity's events.
            _onNewIntent = null;
            _onActivityResult = null;
            _onSaveInstanceState = null;
            _onCreate = null;
            _onDestroy = null;
            _onStop = null;
            _onStart = null;
            _onPause = null;
            _onResume = null;
        }
    }
}
