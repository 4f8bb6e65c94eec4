// Stand-in for Xamarin.Android's Android.Net surface that this project calls (Uri, ConnectivityManager,
// NetworkInfo); the network reported is this machine's.
using System.Net.NetworkInformation;
using Android.OS;

namespace Android.Net
{
	public class Uri : Java.Lang.Object, IParcelable
	{
		private readonly string _uriString;

		private Uri(string uriString)
		{
			_uriString = uriString;
		}

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public override string ToString()
		{
			return _uriString;
		}
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		internal ConnectivityManager()
		{
		}

		// Null when this machine has no network interface besides loopback; else whether one of them is up.
		public NetworkInfo ActiveNetworkInfo
		{
			get
			{
				bool any = false;
				bool up = false;
				foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					{
						continue;
					}

					any = true;
					up |= networkInterface.OperationalStatus == OperationalStatus.Up;
				}

				return any ? new NetworkInfo(up) : null;
			}
		}
	}

	public class NetworkInfo : Java.Lang.Object
	{
		private readonly bool _isConnected;

		internal NetworkInfo(bool isConnected)
		{
			_isConnected = isConnected;
		}

		public bool IsConnected
		{
			get { return _isConnected; }
		}
	}
}
