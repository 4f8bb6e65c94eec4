/*
 * Reports online status from Android's connectivity manager, fetched once at construction; only a
 * non-null active network that is connected counts as online.
 */
using Jalreza.Core;
using Microsoft.Xna.Framework;
using Android.Net;
using Android.Content;

namespace Jalreza.XNA
{
	public class AndroidInternetService : InternetService
	{
		private readonly ConnectivityManager _manager;

		public AndroidInternetService()
		{
			_manager = Microsoft.Xna.Framework.Game.Activity.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
		}

		public override bool IsOnline()
		{
			NetworkInfo networkInfo = _manager.ActiveNetworkInfo;
			return (networkInfo != null && networkInfo.IsConnected);
		}
	}
}
