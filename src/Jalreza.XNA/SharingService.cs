using System.Threading.Tasks;

namespace Jalreza.XNA
{
  public class SharingService
  {
    protected readonly JalrezaGame _game;
    private readonly FacebookService _facebookService;

    public SharingService(JalrezaGame game)
    {
      _game = game;
      // FacebookService must be registered before this constructor runs.
      _facebookService = _game.Services.GetService<FacebookService>();
    }

    /// <summary>
    /// Shares a link with text.
    /// </summary>
    /// <param name="url">URL address to be shared</param>
    /// <param name="text">Text to accompany the URL in a share</param>
    public virtual Task Share(string url, string text)
    {
      return _facebookService.Share(null, url, "Battlepillars", text);
    }
  }
}
