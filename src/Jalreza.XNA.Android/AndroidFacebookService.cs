/*
 * Connects the game's Facebook login to the Android activity lifecycle and keeps the user's
 * Facebook id and email cached in private shared preferences. The constructor subscribes to
 * activity events. OnCreate loads the cached values and restores or creates the active session.
 * Login opens the session and returns a task that Call or OnCompleted finishes. When the session
 * is open and no id is cached, a "me" Graph request fills in UserId and Email. Logout clears the
 * cache and closes the session.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Com.Facebook;
using Android.OS;
using Microsoft.Xna.Framework;
using Android.App;
using Com.Facebook.Model;
using Jalreza.XNA;

namespace BattlePillars.Droid
{
	public class AndroidFacebookService : FacebookService, Session.IStatusCallback, Request.IGraphUserCallback
	{
		/// <summary>
		/// Pending login task. It is set to null after being completed, so a later status callback
		/// cannot complete it a second time, which would make TaskCompletionSource throw.
		/// </summary>
		private TaskCompletionSource<bool> _loginSource;
		private JalrezaGame _game;
		private ISharedPreferences _sharedPreferences;

		public AndroidFacebookService(JalrezaGame game) : base(game)
		{
			_game = game;

			_sharedPreferences = Application.Context.GetSharedPreferences("FacebookSettings", FileCreationMode.Private);

			AndroidEvents.OnCreate += OnCreate;
			AndroidEvents.OnSaveInstanceState += OnSavedInstanceState;
			AndroidEvents.OnStart += OnStart;
			AndroidEvents.OnStop += OnStop;
			AndroidEvents.OnActivityResult += OnActivityResult;
		}

		public override Task Login()
		{
			// The task is taken from a local copy because a callback that runs synchronously may
			// already have cleared the field by the return.
			TaskCompletionSource<bool> loginSource = _loginSource = new TaskCompletionSource<bool>();

			Session session = Session.ActiveSession;

			// A session that is neither opened nor closed, such as one just created in OnCreate,
			// is opened here with the email permission. An opened or closed one goes through the
			// static helper with login UI allowed.
			if (!session.IsOpened && !session.IsClosed)
			{
				var request = new Session.OpenRequest(Microsoft.Xna.Framework.Game.Activity);    // having this makes the activity result come back in the calling activity
				request.SetPermissions(new[] { "email" });
				request.SetDefaultAudience(SessionDefaultAudience.Friends);
				request.SetLoginBehavior(SessionLoginBehavior.SsoWithFallback);
				request.SetCallback(this);
				session.OpenForRead(request);
			}
			else
			{
				Session.OpenActiveSession(Microsoft.Xna.Framework.Game.Activity, true, this);
			}

			return loginSource.Task;
		}

		public override Task Logout()
		{
			return Task.Factory.StartNew(() =>
			{
				// Memory is cleared to null while storage gets empty strings, which OnCreate reads
				// back as "no user".
				UserId = Email = null;

				using (ISharedPreferencesEditor editor = _sharedPreferences.Edit())
				{
					editor.PutString("UserId", string.Empty);
					editor.PutString("Email", string.Empty);
					editor.Commit();
				}

				Session session = Session.ActiveSession;
				
				if (!session.IsClosed)
				{
					// Close the session and clear the access token
					session.CloseAndClearTokenInformation();
				}
			});
		}

		void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			// Without forwarding this, the session never learns the result of the login screen and
			// the login task stays pending.
			Session.ActiveSession.OnActivityResult(Microsoft.Xna.Framework.Game.Activity, requestCode, (int)resultCode, data);
		}

		void OnCreate(Bundle savedInstanceState)
		{
			UserId = _sharedPreferences.GetString("UserId", string.Empty);
			Email = _sharedPreferences.GetString("Email", string.Empty);

			Session session = Session.ActiveSession;

			if (session == null)
			{
				if (savedInstanceState != null)
				{
					session = Session.RestoreSession(Microsoft.Xna.Framework.Game.Activity, null, this, savedInstanceState);
				}

				if (session == null)
				{
					session = new Session(Microsoft.Xna.Framework.Game.Activity);
				}

				Session.ActiveSession = session;

				// A token cached from an earlier run is opened without showing login UI.
				if (session.State == SessionState.CreatedTokenLoaded)
				{
					session.OpenForRead(new Session.OpenRequest(Microsoft.Xna.Framework.Game.Activity).SetCallback(this));
				}
			}

			session.AddCallback(this);
			// Runs the status logic once for the current state, so an already open session with no
			// cached id still fetches the user.
			Call(session, session.State, null);
		}
		
		void OnSavedInstanceState(Bundle outState)
		{
			Session.SaveSession(Session.ActiveSession, outState);
		}
		
		void OnStart()
		{
			Session.ActiveSession.AddCallback(this);
		}
		
		void OnStop()
		{
			Session.ActiveSession.RemoveCallback(this);
		}

		#region IStatusCallback implementation

		public void Call(Session session, SessionState state, Java.Lang.Exception exception)
		{
			if (session.IsOpened)
			{
				// With no cached id, completion waits for OnCompleted. With one, the pending login
				// finishes at once.
				if (String.IsNullOrEmpty(UserId))
				{
					Request.ExecuteMeRequestAsync(session, this);
				}
				else if (_loginSource != null)
				{
					_loginSource.SetResult(true);
					_loginSource = null;
				}
			}
			else if (exception != null && _loginSource != null)
			{
				_loginSource.SetException(new Exception(exception.LocalizedMessage));
				_loginSource = null;
			}
		}
		#endregion

		public void OnCompleted(IGraphUser user, Response response)
		{
			if (response.Error == null)
			{
				UserId = user.Id;
				var email = user.GetProperty("email");
				Email = email != null ? email.ToString() : string.Empty;

				using (ISharedPreferencesEditor editor = _sharedPreferences.Edit())
				{
					editor.PutString("UserId", UserId);
					editor.PutString("Email", Email);
					editor.Commit();
				}
				
				if (_loginSource != null)
				{
					_loginSource.SetResult(true);
					_loginSource = null;
				}
			}
			else
			{
				// A failed Graph request clears both the cached identity and the stored values
				// before failing the pending login.
				UserId = Email = null;

				using (ISharedPreferencesEditor editor = _sharedPreferences.Edit())
				{
					editor.PutString("UserId", string.Empty);
					editor.PutString("Email", string.Empty);
					editor.Commit();
				}
				
				if (_loginSource != null)
				{
					_loginSource.SetException(new Exception(response.Error.ErrorMessage));
					_loginSource = null;
				}
			}
		}
	}
}
