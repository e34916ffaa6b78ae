/*
 * Lays out a top and a bottom pane stacked vertically. The constructor creates the panels, then
 * the splitter that places them as panes 1 and 2, then wraps the splitter in a flex row container
 * added to this list. createPanels and createSplitter are virtual, and a subclass overrides both
 * to add a middle pane.
 */
namespace Ozeki
{
    /// <summary>
    /// Kiosztó komponens:
    ///     - felső és alsó elem, felülről lefelé.
    /// </summary>
    public class OzGPC_SplitContainer_TopBottom : OzGPC_SplitContainer_Simple
    {
        public OzGPC_Container PanelTop;
        public OzGPC_Container PanelBottom;
        public OzGPC_SplitContainer Splitter;

        public OzGPC Top
        {
            get
            {
                return PanelTop.Content;
            }
            set
            {
                // Content is forced to fill its panel before the panel is refreshed.
                value.CSS.Box.Width = "100%";
                value.CSS.Box.Height = "100%";
                value.CSSUpdate();

                PanelTop.Content = value;
                PanelTop.Refresh();
            }
        }

        public OzGPC Bottom
        {
            get
            {
                return PanelBottom.Content;
            }
            set
            {
                value.CSS.Box.Width = "100%";
                value.CSS.Box.Height = "100%";
                value.CSSUpdate();
                PanelBottom.Content = value;
                PanelBottom.Refresh();
            }
        }

        /// <summary>
        /// Builds top and bottom; a subclass override can put more panels in between.
        /// </summary>
        protected virtual void createPanels()
        {
            createPanelTop();
            createPanelBottom();
        }

        protected void createPanelTop()
        {
            PanelTop = new OzGPC_Container();
            PanelTop.CSS.Box.Width = "100%";
            PanelTop.CSS.Box.Height = "100%";
            PanelTop.CSSUpdate();
        }

        protected void createPanelBottom()
        {
            PanelBottom = new OzGPC_Container();
            PanelBottom.CSS.Box.Width = "100%";
            PanelBottom.CSS.Box.Height = "100%";
            PanelBottom.CSSUpdate();
        }

        protected virtual void createSplitter()
        {
            // Horizontal orientation stacks the panes, so they are sized by height.
            Splitter = new OzGPC_SplitContainer(1, OzOrientation.Horizontal);
            Splitter.CSS.Box.Flex = "1";
            Splitter.CSSUpdate();

            Splitter.SetSeparatorColor(1, createGradientSplitter());

            // The -1 leaves the top pane flexible: the bottom pane gets '250px' and the top pane
            // gets 'calc((100% - 250px)/1);'.
            Splitter.SetRangesInPixels(new int[] { -1, 250 });

            // The minimums are 20px for the top pane and 30px for the bottom one.
            Splitter.SetMinRange(1, 20);
            Splitter.SetMinRange(2, 30);

            Splitter.SetSeparatorSize(1, 10);

            Splitter.SetContent(1, PanelTop);
            Splitter.SetContent(2, PanelBottom);
        }
        
        public OzGPC_SplitContainer_TopBottom()
        {
            createPanels();
            createSplitter();

            // The panels must exist before createSplitter puts them into the splitter.
            OzGPC_Container container1 = new OzGPC_Container();
            container1.CSS.Box.Width = "100%";
            container1.CSS.Box.Height = "100%";

            container1.CSS.Box.Display = BoxDisplay.Flex;
            container1.CSS.Box.Flex = "1";
            container1.CSS.Box.FlexDirection = BoxFlexDirection.Row;
            container1.CSSUpdate();
            container1.Content = Splitter;

            CSS.Box.Height = "100%";
            CSS.Box.Flex = "1";
            CSSUpdate();
            // The entry that base.Add returns is made a flex column so the wrapped splitter can
            // stretch.
            OzGPC container2 = base.Add(container1, "100%", "100%");
            container2.CSS.Box.Display = BoxDisplay.Flex;
            container2.CSS.Box.Flex = "1";
            container2.CSS.Box.FlexDirection = BoxFlexDirection.Column;
            container2.CSSUpdate();
        }
    }
}
