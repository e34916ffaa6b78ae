/*
 * Home page for the app, showing a single fixed text label.
 */
namespace Ozeki
{
    public class Page_VeldaFen_Home : OzGPC_List
    {
        public Page_VeldaFen_Home()
        {
            this.Add(new OzGPC_Label("Veldafen"));
        }
    }
}
