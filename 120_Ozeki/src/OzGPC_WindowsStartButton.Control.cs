namespace Ozeki
{
    /// <summary>
    /// The start button of the desktop on large screens: a menu opening upwards, rendered by
    /// OzGPC_WindowsStartButton_Model.
    /// </summary>
    [OzA_Model(typeof(OzGPC_WindowsStartButton_Model), "SubMenuItem")]
    public class OzGPC_WindowsStartButton : OzGPC_SubMenuItem
    {
        public OzGPC_WindowsStartButton() : base(OzMenuPosition.Up, "Start")
        {
            AddClass("WindowsStartButton");
        }
    }
}
