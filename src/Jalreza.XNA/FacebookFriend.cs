/*
 * Holds a friend's identifier and display name as settable properties.
 */
namespace Jalreza.XNA
{
  public class FacebookFriend
  {
    public string Id
    { get; set; }

    public string Name
    { get; set; }
  }
}
