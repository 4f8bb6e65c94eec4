using System;
using Android.Util;
using Android.Content;
using Android.App;
using Android;
using Microsoft.Xna.Framework;
using Android.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Android.OS;

namespace Jalreza.XNA
{
  /// <summary>
  /// Implements push notifications
  /// </summary>
  public class PushService
  {
    public String ConnectionString
    { get; set; }

    public String NotificationHubName
    { get; set; }

    /// <summary>
    /// Every method of this class has an empty virtual body, so calling one on the base type has no
    /// effect. Any behaviour comes only from a subclass that overrides it.
    /// </summary>
    public virtual void HandleNotification(object notification)
    {
    
      
    }

    public virtual void Start(object token)
    {
      
    }

    public virtual void Stop()
    {
      
    }
    /// <summary>
    /// Create's a notification which will show up in the non game android notification area
    /// </summary>
    /// <param name="id">The id will override any previously sent notifications with the same id.</param>
    /// <param name="message">The message to be displayed.</param>
    /// <param name="date">The date at which this notification will appear.</param>
    /// <param name="sound">The name of the sound to be played when the notification appears.</param>
    public virtual void CreateLocalNotification(int id, string message, DateTime date, string sound = null)
    {
     
    }
    /// <summary>
    /// Cancells a notification using it's id.
    /// </summary>
    /// <param name="id">The id used when creating a notification</param>
    public virtual void CancellLocalNotification(int id)
    {
     
    }


  }
}
