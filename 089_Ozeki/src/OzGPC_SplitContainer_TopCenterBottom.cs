/*
 * Extends the top-bottom layout with a middle pane by overriding both creation steps: the panels
 * are built top, center and bottom, and a two-separator horizontal splitter places them as panes 1
 * to 3.
 */
namespace Ozeki
{
    /// <summary>
    /// Kiosztó komponens:
    ///     - felső, középső és alsó elem, felülről lefelé.
    /// </summary>
    public class OzGPC_SplitContainer_TopCenterBottom : OzGPC_SplitContainer_TopBottom
    {
        public OzGPC_Container PanelCenter;

        public OzGPC Center
        {
            get
            {
                return PanelCenter.Content;
            }
            set
            {
                // Content is forced to fill the center panel before the panel is refreshed.
                value.CSS.Box.Width = "100%";
                value.CSS.Box.Height = "100%";
                value.CSSUpdate();

                PanelCenter.Content = value;
                PanelCenter.Refresh();
            }
        }

        protected override void createPanels()
        {
            // All three panels must exist before createSplitter runs, since it places them as
            // panes 1 to 3.
            createPanelTop();
            createPanelCenter();
            createPanelBottom();
        }

        protected void createPanelCenter()
        {
            PanelCenter = new OzGPC_Container();
            PanelCenter.CSS.Box.Width = "100%";
            PanelCenter.CSS.Box.Height = "100%";
            PanelCenter.CSSUpdate();
        }

        protected override void createSplitter()
        {
            // No pixel ranges are set, so only the 30px minimum heights constrain the three panes.
            Splitter = new OzGPC_SplitContainer(2, OzOrientation.Horizontal);
            Splitter.CSS.Box.Flex = "1";
            Splitter.CSSUpdate();

            
            Splitter.SetSeparatorColor(1, createGradientSplitter());
            Splitter.SetSeparatorColor(2, createGradientSplitter());

            Splitter.SetMinRange(1, 30);
            Splitter.SetMinRange(2, 30);
            Splitter.SetMinRange(3, 30);

            Splitter.SetSeparatorSize(1, 10);
            Splitter.SetSeparatorSize(2, 10);



            Splitter.SetContent(1, PanelTop);
            Splitter.SetContent(2, PanelCenter);
            Splitter.SetContent(3, PanelBottom);
        }
    }
}
