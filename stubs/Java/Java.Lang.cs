// Stand-in for Xamarin.Android's Java.Lang surface that this project calls (Object, Long, Exception, String);
// plain .NET objects, there is no Java runtime behind them.
using System;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		// Xamarin releases the Java peer here; a plain .NET object holds nothing to release.
		public void Dispose()
		{
		}
	}

	public class Long : Object
	{
		private readonly long _value;

		public Long(long value)
		{
			_value = value;
		}

		public long LongValue()
		{
			return _value;
		}
	}

	public class Exception : System.Exception
	{
		public Exception(string message) : base(message)
		{
		}

		public string LocalizedMessage
		{
			get { return Message; }
		}
	}

	public class String : Object
	{
		private readonly string _value;

		public String(string value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value;
		}
	}
}
