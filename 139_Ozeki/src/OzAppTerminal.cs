/*
 * Defines the Terminal app: its product code, name and icon, a File menu with Home and About
 * pages, logging to file, and an empty toolbar and root menu. The About page receives the shared
 * OzAppLabeling_Terminal instance as its init parameter. The app is a lazily created singleton.
 * The base class's load-or-create step replaces the cached object with the one it initialized.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzAppTerminal", Namespace = "Ozeki")]
    public class OzAppTerminal:OzApp
    {

        private static readonly object sync = new object();
        private static OzAppTerminal _instance = null;



        public override string ProductCode { get { return "OZ2TML"; } }
        public override string AppName { get { return "Terminal"; } }
        public override string Icon { get { return "terminalapp.svg"; } }

             
        protected override void CreateGuiPages()
        {
            OzGSN l_filemenu = AppSitemap.AddChild("File", OzVisibility.Visible, "");
            l_filemenu.AddChildType("Home", typeof(Page_Terminal_Home), OzVisibility.Visible, "Home.svg", OzSessionType.Single);
            
            // The labeling is passed in a one-element array, which the About page receives as its
            // init parameter.
            l_filemenu.AddChildTypeWithInitParam("About", typeof(Page_About), new OzAppLabeling_Terminal[] { OzAppLabeling_Terminal.Instance }, OzVisibility.Visible, "Info.svg", OzSessionType.Single);
        }


        protected override bool IsLogToFile()
        {
            return true;
        }


        public static OzAppTerminal Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppTerminal();
                        }
                    }
                }

                return _instance;
            }
        }


        private OzAppTerminal() : base() { }


        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Overwrites the cached singleton with this object, so later Instance calls return the
            // object the base initialization loaded or created.
            _instance = this;
        }


        protected override void CreateToolbar()
        {
            
        }


        protected override void CreateRootMenu()
        {
            
        }
    }
}
