namespace Ozeki
{
    /// <summary>
    /// Keyboard hook events as reported in OzKeyArgs.
    /// </summary>
    public class OzKeyboardHook
    {
        public enum OzKeyEvent
        {
            KeyDown,
            KeyUp
        }
    }
}
