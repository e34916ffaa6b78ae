namespace Ozeki
{
    /// <summary>
    /// The start button of the desktop on large screens: a menu opening upwards.
    /// </summary>
    public class OzGPC_WindowsStartButton : OzGPC_SubMenuItem
    {
        public OzGPC_WindowsStartButton() : base(OzMenuPosition.Up, "Start")
        {
            AddClass("WindowsStartButton");
        }
    }
}
