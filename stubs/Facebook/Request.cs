// Stand-in for the Facebook Android SDK 3.x Request and Response as this project calls them: the "me" request
// answers at once with the account the session is open for, or with an error when the session is not open.
using Com.Facebook.Model;

namespace Com.Facebook
{
	public class Request
	{
		public interface IGraphUserCallback
		{
			void OnCompleted(IGraphUser user, Response response);
		}

		/// <summary>
		/// Calls back at once, with no network request, unlike the Facebook SDK.
		/// </summary>
		public static void ExecuteMeRequestAsync(Session session, IGraphUserCallback callback)
		{
			IGraphUser user = session != null && session.IsOpened ? session.User : null;
			if (user != null)
			{
				callback.OnCompleted(user, new Response(null));
			}
			else
			{
				callback.OnCompleted(null, new Response(new FacebookRequestError("Session provided to a Request in un-opened state.")));
			}
		}
	}

	public class Response
	{
		private readonly FacebookRequestError _error;

		internal Response(FacebookRequestError error)
		{
			_error = error;
		}

		public FacebookRequestError Error
		{
			get { return _error; }
		}
	}

	public class FacebookRequestError
	{
		private readonly string _errorMessage;

		internal FacebookRequestError(string errorMessage)
		{
			_errorMessage = errorMessage;
		}

		public string ErrorMessage
		{
			get { return _errorMessage; }
		}
	}
}
