// Stand-in for Xamarin.Android's Java.IO.File as this project calls it: a path on this machine.
namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		private readonly string _path;

		public File(string path)
		{
			_path = path;
		}

		public string AbsolutePath
		{
			get { return System.IO.Path.GetFullPath(_path); }
		}
	}
}
