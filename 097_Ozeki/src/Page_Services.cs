/*
 * Home page listing the entries held by OzSrvManager, without box padding.
 */
namespace Ozeki
{
	public class Page_Services : Page_Manager<OzSrv>
	{
        public Page_Services() : base(OzSrvManager.Instance)
		{   
            CSS.Box.Padding = "0px";
            CSSUpdate();
        }
	}
}
