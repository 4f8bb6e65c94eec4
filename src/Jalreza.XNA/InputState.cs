namespace Jalreza.XNA
{
  /// <summary>
  /// State of the touch (or mouse button) this frame; above Normal means held down.
  /// </summary>
  public enum InputState
  {
    JustReleased = -1,
    Normal = 0,
    /// <summary>
    /// JustReleased is negative, so only JustPressed and Pressed compare above Normal.
    /// </summary>
    JustPressed = 1,
    Pressed = 2
  }
}
