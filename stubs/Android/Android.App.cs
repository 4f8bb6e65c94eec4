// Stand-in for Xamarin.Android's Android.App surface that this project calls (Activity, Application, Result,
// AlertDialog); the host program plays Android's part through the Perform* entry points.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public class Activity : Context
	{
		private readonly Window _window = new Window();
		private readonly IWindowManager _windowManager = new WindowManagerImpl();

		public Window Window
		{
			get { return _window; }
		}

		public IWindowManager WindowManager
		{
			get { return _windowManager; }
		}

		// The host has one thread that is the game's and the UI's: run the action at once.
		public void RunOnUiThread(Action action)
		{
			action();
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			StartActivity(intent);
		}

		public void SetContentView(View view)
		{
			OnContentChanged();
		}

		public virtual void OnContentChanged()
		{
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		// What Android calls; the host program (or a test) calls these in Android's order.
		public void PerformCreate(Bundle savedInstanceState)
		{
			OnCreate(savedInstanceState);
		}

		public void PerformStart()
		{
			OnStart();
		}

		public void PerformResume()
		{
			OnResume();
		}

		public void PerformPause()
		{
			OnPause();
		}

		public void PerformStop()
		{
			OnStop();
		}

		public void PerformDestroy()
		{
			OnDestroy();
		}

		public void PerformSaveInstanceState(Bundle outState)
		{
			OnSaveInstanceState(outState);
		}

		public void PerformNewIntent(Intent intent)
		{
			OnNewIntent(intent);
		}

		public void DispatchActivityResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }

		public bool MainLauncher { get; set; }
	}

	public class Application
	{
		private static readonly Context _context = new Context();

		// The one application Context of the process.
		public static Context Context
		{
			get { return _context; }
		}
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
	}

	public class Dialog : IDialogInterface
	{
		private bool _isShowing;

		public Dialog(Context context, int theme)
		{
		}

		public string Title { get; private set; }

		public bool IsShowing
		{
			get { return _isShowing; }
		}

		public void SetTitle(string title)
		{
			Title = title;
		}

		public void Show()
		{
			_isShowing = true;
		}

		public void Dismiss()
		{
			_isShowing = false;
		}
	}

	public class AlertDialog : Dialog
	{
		// Android's DialogInterface.BUTTON_NEUTRAL.
		private const int ButtonNeutral = -3;

		private readonly IDialogInterfaceOnClickListener _neutralListener;

		private AlertDialog(Context context, int theme, IDialogInterfaceOnClickListener neutralListener) : base(context, theme)
		{
			_neutralListener = neutralListener;
		}

		// The last dialog a Builder created, for a test to read and click.
		public static AlertDialog LastCreated { get; private set; }

		// What a tap on the neutral button does on Android: the listener is called, then the dialog closes.
		public void ClickNeutralButton()
		{
			if (_neutralListener != null)
			{
				_neutralListener.OnClick(this, ButtonNeutral);
			}

			Dismiss();
		}

		public class Builder
		{
			private readonly Context _context;
			private readonly int _theme;
			private IDialogInterfaceOnClickListener _neutralListener;

			public Builder(Context context, int theme)
			{
				_context = context;
				_theme = theme;
			}

			public Builder SetCancelable(bool cancelable)
			{
				return this;
			}

			public Builder SetNeutralButton(int textId, IDialogInterfaceOnClickListener listener)
			{
				_neutralListener = listener;
				return this;
			}

			public AlertDialog Create()
			{
				AlertDialog dialog = new AlertDialog(_context, _theme, _neutralListener);
				LastCreated = dialog;
				return dialog;
			}
		}
	}
}
