/*
 * Offers virtual login, friend listing, logout, fan page and share operations. Login, Logout and
 * Share each run on a task that sleeps one second. Login stores the machine name as UserId, and
 * Logout clears UserId and Email. GetFacebookFriends returns a new list of two fixed entries on
 * each call. OpenFanPage appends FanPageName to a base link and opens it through the FileService
 * registered in the game's services.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalreza.XNA
{
  public class FacebookService : Java.Lang.Object
  {
    private readonly JalrezaGame _game;
    public String UserId
    { get; set; }
    public String Email
    { get; set; }
    public String FanPageId
    { get; set; }
    public String FanPageName
    { get; set; }

    public FacebookService(JalrezaGame game)
    {
      _game = game;
    }

    public virtual Task Login()
    {
      return Task.Factory.StartNew(() =>
      {
        UserId = System.Environment.MachineName;
        System.Threading.Thread.Sleep(1000);
      });
    }

    public virtual Task<List<FacebookFriend>> GetFacebookFriends(bool all = false)
    {
      return Task.Factory.StartNew(() =>
      {
        var list = new List<FacebookFriend>();
        list.Add(new FacebookFriend { Id = "chucknorris", Name = "Chuck Norris" });
        list.Add(new FacebookFriend { Id = "bobloblaw", Name = "Bob Loblaw" });
        return list;
      });
    }

    public virtual Task Logout()
    {
      return Task.Factory.StartNew(() =>
      {
        System.Threading.Thread.Sleep(1000);
        UserId = Email = null;
      });
    }

    public virtual void OpenFanPage()
    {
      var fileService = _game.Services.GetService<FileService>();
      fileService.OpenUrl("http://www.facebook.com/" + FanPageName);
    }

    public virtual Task Share(string url, string image, string name, string description)
    {
      return Task.Factory.StartNew(() =>
      {
        System.Threading.Thread.Sleep(1000);
      });
    }
  }
}
