namespace Ozeki
{
    /// <summary>
    /// The icon of an application, linking to its home page; shown on the application's
    /// toolbar.
    /// </summary>
    public class OzGPC_AppToolbarImage : OzGPC_Hyperlink
    {
        public OzGPC_AppToolbarImage(OzApp app) : base(app?.HomeURL ?? "/", new OzGPC_Image(app?.Icon ?? ""))
        {
            AddClass("AppToolbarImage");
        }
    }
}
