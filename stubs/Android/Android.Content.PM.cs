// Stand-in for Xamarin.Android's Android.Content.PM.PackageManager as this project calls it:
// a desktop app is not installed from a store, so there is no installer.
namespace Android.Content.PM
{
	public class PackageManager : Java.Lang.Object
	{
		public string GetInstallerPackageName(string packageName)
		{
			return null;
		}
	}
}
