using System;
using System.IO;
using System.Threading.Tasks;

namespace Jalreza.XNA
{
  /// <summary>
  /// Saves and loads the game's data, and opens web pages.
  /// </summary>
  public abstract class FileService
  {
    protected readonly JalrezaGame _game;
    /// <summary>
    /// Lock object for subclasses to share; nothing in this base class takes it.
    /// </summary>
    protected object _lock = new object();

    public FileService(JalrezaGame game)
    {
      _game = game;
    }

    public abstract Task Write(string path, Action<Stream> callback);

    public abstract Task Read(string path, Action<Stream> callback);

    public abstract Task Delete(string path);

    public abstract void OpenUrl(string url);
  }
}
