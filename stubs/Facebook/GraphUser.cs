// Stand-in for the Facebook Android SDK 3.x Com.Facebook.Model.IGraphUser, plus GraphUser: the account
// the host or a test puts on the device (Session.DeviceAccount).
namespace Com.Facebook.Model
{
	public interface IGraphUser
	{
		string Id { get; }

		Java.Lang.Object GetProperty(string propertyName);
	}

	public class GraphUser : IGraphUser
	{
		private readonly string _id;
		private readonly string _email;

		public GraphUser(string id, string email)
		{
			_id = id;
			_email = email;
		}

		public string Id
		{
			get { return _id; }
		}

		public Java.Lang.Object GetProperty(string propertyName)
		{
			if (propertyName == "email" && _email != null)
			{
				return new Java.Lang.String(_email);
			}

			return null;
		}
	}
}
