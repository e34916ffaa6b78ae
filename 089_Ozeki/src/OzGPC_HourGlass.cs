namespace Ozeki
{
    /// <summary>
    /// A turning hourglass shown while something is in progress.
    /// </summary>
    public class OzGPC_HourGlass : OzGPC_Image
    {
        public OzGPC_HourGlass() : base("HourGlass.svg", "Please wait")
        {
            AddClass("HourGlass");
        }
    }
}
