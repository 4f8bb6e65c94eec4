// Stand-in for Xamarin.Android's Android.Widget.FrameLayout.LayoutParams as this project calls it.
using Android.Views;

namespace Android.Widget
{
	public class FrameLayout : ViewGroup
	{
		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public GravityFlags Gravity { get; set; }
		}
	}
}
