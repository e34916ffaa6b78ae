/*
 * Builds a light-blue title area whose header stacks an OzGPC_TitleBar on top of a white-icon menu
 * show/hide element. It also drops the login header by returning null from CreateLoginHeader. The
 * App reference is passed on to the title bar when the header is built.
 */
namespace Ozeki
{
    public class OzGPC_BlueTitle : OzGPC_Title
    {
        protected const string bluetitlebar = "bluetitle";



        public OzApp App;


        public OzGPC_BlueTitle()
        {
            CSS.Background.ColorStr = "#ECEEFB";
            CSS.Box.ZIndex = "1";
            CSS.Border.Width = "0";
            CSSUpdate();
            Container.CSS.IsImportant = null;
            Container.CSS.Box.FlexDirection= BoxFlexDirection.Column;
            Container.CSS.Box.PaddingLeft = "0";
            Container.CSS.Box.PaddingRight = "0";
            Container.CSSUpdate();
        }

        protected override OzGPC_AppLoginHeader CreateLoginHeader()
        {
            return null;
        }

        /// <summary>
        /// Only stores the app. This constructor does not chain to the parameterless one, so none
        /// of its colour, z-index, border or container styling is applied here.
        /// </summary>
        public OzGPC_BlueTitle(OzApp app)
        {
            App = app;
        }

        /// <summary>
        /// The title bar receives App exactly as stored, which stays null when the parameterless
        /// constructor was used.
        /// </summary>
        protected override OzGPC_List CreateHeader()
        {
            OzGPC_TitleBar rowChild1 = new OzGPC_TitleBar(App);
            var menu = createMenuShowHideDiv(iconBar: "icon-bar-white");

            OzGPC_List stack = new OzGPC_List()
            {
                ItemDistance="0",
                Class = "navbar-header " + bluetitlebar
            };
            stack.Add(rowChild1);
            stack.Add(menu);
            return stack;
        }
    }
}
