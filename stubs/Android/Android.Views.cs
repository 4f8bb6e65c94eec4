// Stand-in for Xamarin.Android's Android.Views surface that this project calls (GravityFlags, View, ViewGroup,
// Window, IWindowManager, Display); the window records its views, the display's size is a setting the host may change.
using System;
using System.Collections.Generic;

namespace Android.Views
{
	[Flags]
	public enum GravityFlags
	{
		CenterHorizontal = 1,
		Top = 48,
		Bottom = 80,
	}

	public class View
	{
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
	}

	public class ViewGroup : View
	{
		public class LayoutParams
		{
			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}
	}

	public class Window
	{
		private readonly List<View> _contentViews = new List<View>();

		// The views added with AddContentView, in order; removing one takes it off the window.
		public List<View> ContentViews
		{
			get { return _contentViews; }
		}

		public void AddContentView(View view, ViewGroup.LayoutParams @params)
		{
			view.LayoutParameters = @params;
			_contentViews.Add(view);
		}
	}

	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	internal class WindowManagerImpl : IWindowManager
	{
		private readonly Display _defaultDisplay = new Display();

		public Display DefaultDisplay
		{
			get { return _defaultDisplay; }
		}
	}

	public class Display
	{
		// The screen's full size in pixels: settings the host may change.
		public static int RealWidth = 1280;
		public static int RealHeight = 720;

		internal Display()
		{
		}

		/// <summary>
		/// Gives the static settings, unlike Android, which reports the display's actual full size.
		/// </summary>
		public void GetRealSize(Android.Graphics.Point outSize)
		{
			outSize.X = RealWidth;
			outSize.Y = RealHeight;
		}
	}
}
