/*
 * Opens a fixed link through the FileService resolved at construction, and exposes a constant
 * store key. FileService must be registered before this class is built.
 */
namespace Jalreza.XNA
{
  public class RatingService
  {
    protected readonly FileService _fileService;

    public virtual string StoreNameKey
    {
      get
      {
        return "windowsstore";
      }
    }

    public RatingService(JalrezaGame game)
    {
      _fileService = game.Services.GetService<FileService>();
    }

    /// <summary>
    /// Prompt the user to rate the app.
    /// </summary>
    public virtual void Rate()
    {
      _fileService.OpenUrl("http://www.youtube.com/watch?v=oHg5SJYRHA0");
    }
  }
}
