using Android.Net;
using Android.Content;
using Android.App;

namespace Jalreza.XNA
{
  /// <summary>
  /// Determines if the user is connected to the internet.
  /// </summary>
  public class InternetService
  {
    /// <summary>
    /// The base version always reports online.
    /// </summary>
    public virtual bool IsOnline()
    {
      return true;
    }
  }
}
