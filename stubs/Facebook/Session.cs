// Stand-in for the Facebook Android SDK 3.x Session as this project calls it. A session opens only for the account
// the host or a test puts on the device (Session.DeviceAccount); with none, opening fails. Opening caches a token in
// this process, so a later new Session starts as CreatedTokenLoaded and opens without the login activity; else
// opening starts the login activity, whose result (Session.OnActivityResult) opens it. Callbacks are synchronous.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Com.Facebook.Model;

namespace Com.Facebook
{
	public enum SessionState
	{
		Created,
		CreatedTokenLoaded,
		Opening,
		Opened,
		ClosedLoginFailed,
		Closed,
	}

	public enum SessionDefaultAudience
	{
		Friends,
	}

	public enum SessionLoginBehavior
	{
		SsoWithFallback,
	}

	public class Session
	{
		// The error the status callbacks get when there is no account to log in with.
		public const string NoAccountMessage = "Log in attempt failed: there is no Facebook account on this device.";

		private const string StateKey = "com.facebook.sdk.Session.state";
		private const string UserIdKey = "com.facebook.sdk.Session.userId";
		private const string UserEmailKey = "com.facebook.sdk.Session.userEmail";

		// The request code of the login activity, and the action of its intent.
		public const int DefaultAuthorizeActivityCode = 0xface;
		private const string LoginAction = "com.facebook.LoginActivity";

		private static Session _activeSession;
		private static bool _tokenCached;

		// The Facebook account the user logs in with on this device: set by the host or a test; null for none.
		public static IGraphUser DeviceAccount;

		private readonly List<IStatusCallback> _callbacks = new List<IStatusCallback>();
		private SessionState _state;
		private IGraphUser _user;
		private bool _loginPending;

		public Session(Context context)
		{
			_state = _tokenCached ? SessionState.CreatedTokenLoaded : SessionState.Created;
		}

		public interface IStatusCallback
		{
			void Call(Session session, SessionState state, Java.Lang.Exception exception);
		}

		public static Session ActiveSession
		{
			get { return _activeSession; }
			set { _activeSession = value; }
		}

		public bool IsOpened
		{
			get { return State == SessionState.Opened; }
		}

		public bool IsClosed
		{
			get { return State == SessionState.Closed || State == SessionState.ClosedLoginFailed; }
		}

		public SessionState State
		{
			get { return _state; }
		}

		// The account the session is open for.
		internal IGraphUser User
		{
			get { return _user; }
		}

		// Back to a device with no account, no cached token and no active session.
		public static void Reset()
		{
			DeviceAccount = null;
			_tokenCached = false;
			_activeSession = null;
		}

		public static Session OpenActiveSession(Activity activity, bool allowLoginUI, IStatusCallback callback)
		{
			Session session = new Session(activity);
			if (session.State != SessionState.CreatedTokenLoaded && !allowLoginUI)
			{
				return null;
			}

			ActiveSession = session;
			session.OpenForRead(new OpenRequest(activity).SetCallback(callback));
			return session;
		}

		public static Session RestoreSession(Context context, object tokenCachingStrategy, IStatusCallback callback, Bundle bundle)
		{
			string state = bundle.GetString(StateKey);
			if (state == null)
			{
				return null;
			}

			Session session = new Session(context);
			session._state = (SessionState)System.Enum.Parse(typeof(SessionState), state);
			string userId = bundle.GetString(UserIdKey);
			if (userId != null)
			{
				session._user = new GraphUser(userId, bundle.GetString(UserEmailKey));
			}

			session.AddCallback(callback);
			return session;
		}

		public static void SaveSession(Session session, Bundle bundle)
		{
			if (session == null || bundle == null)
			{
				return;
			}

			bundle.PutString(StateKey, session.State.ToString());
			IGraphUser user = session.User;
			if (user != null)
			{
				Java.Lang.Object email = user.GetProperty("email");
				bundle.PutString(UserIdKey, user.Id);
				bundle.PutString(UserEmailKey, email != null ? email.ToString() : null);
			}
		}

		public void AddCallback(IStatusCallback callback)
		{
			if (callback != null && !_callbacks.Contains(callback))
			{
				_callbacks.Add(callback);
			}
		}

		public void RemoveCallback(IStatusCallback callback)
		{
			_callbacks.Remove(callback);
		}

		public void OpenForRead(OpenRequest request)
		{
			if (_state != SessionState.Created && _state != SessionState.CreatedTokenLoaded)
			{
				throw new Java.Lang.Exception("Cannot open a session that is " + _state + ".");
			}

			if (request != null)
			{
				AddCallback(request.Callback);
			}

			bool fromToken = State == SessionState.CreatedTokenLoaded;

			SetState(SessionState.Opening, null);

			// A cached token opens at once; else the login activity is started and its result opens the session.
			if (!fromToken)
			{
				_loginPending = true;
				request.Activity.StartActivityForResult(new Intent(LoginAction), DefaultAuthorizeActivityCode);
				return;
			}

			FinishOpen(true);
		}

		private void FinishOpen(bool answered)
		{
			IGraphUser account = DeviceAccount;
			if (!answered || account == null)
			{
				SetState(SessionState.ClosedLoginFailed, new Java.Lang.Exception(answered ? NoAccountMessage : "Log in attempt aborted."));
				return;
			}

			_tokenCached = true;
			_user = account;

			SetState(SessionState.Opened, null);
		}

		public void CloseAndClearTokenInformation()
		{
			_tokenCached = false;
			Close();
		}

		// The login activity's answer (the host or a test gives it): Ok logs in with the device's account.
		public bool OnActivityResult(Activity currentActivity, int requestCode, int resultCode, Intent data)
		{
			if (!_loginPending || requestCode != DefaultAuthorizeActivityCode || _state != SessionState.Opening)
			{
				return false;
			}

			_loginPending = false;
			FinishOpen(resultCode == (int)Result.Ok);
			return true;
		}

		private void Close()
		{
			SessionState state = State;
			if (state == SessionState.Created || state == SessionState.Opening)
			{
				SetState(SessionState.ClosedLoginFailed, new Java.Lang.Exception("Log in attempt aborted."));
			}
			else if (state == SessionState.CreatedTokenLoaded || state == SessionState.Opened)
			{
				SetState(SessionState.Closed, null);
			}
		}

		private void SetState(SessionState state, Java.Lang.Exception exception)
		{
			_state = state;
			if (state == SessionState.Closed || state == SessionState.ClosedLoginFailed)
			{
				_user = null;
			}

			foreach (IStatusCallback callback in new List<IStatusCallback>(_callbacks))
			{
				callback.Call(this, state, exception);
			}
		}

		public class OpenRequest
		{
			public OpenRequest(Activity activity)
			{
				Activity = activity;
			}

			public Activity Activity { get; private set; }

			public IStatusCallback Callback { get; private set; }

			public OpenRequest SetPermissions(IList<string> permissions)
			{
				return this;
			}

			public OpenRequest SetDefaultAudience(SessionDefaultAudience defaultAudience)
			{
				return this;
			}

			public OpenRequest SetLoginBehavior(SessionLoginBehavior loginBehavior)
			{
				return this;
			}

			public OpenRequest SetCallback(IStatusCallback callback)
			{
				Callback = callback;
				return this;
			}
		}
	}
}
