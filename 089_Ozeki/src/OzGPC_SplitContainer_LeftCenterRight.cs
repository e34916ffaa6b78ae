/*
 * Lays out three side-by-side panes by swapping the base class's one-separator splitter for a
 * two-separator vertical one and adding a center container. The base constructor calls the
 * overridden createContainers and createSplitter, so ContainerCenter exists before it is placed as
 * pane 2.
 */
namespace Ozeki
{
    /// <summary>
    /// Kiosztó komponens:
    ///     - bal, középső és jobb oldali elem, balról jobbra.
    /// </summary>
    public class OzGPC_SplitContainer_LeftCenterRight : OzGPC_SplitContainer_LeftRight
    {
        public OzGPC_Container ContainerCenter;

        public OzGPC Center
        {
            get
            {
                return ContainerCenter.Content;
            }
            set
            {
                // The new content is stretched to fill its container before it replaces the old
                // content.
                value.CSS.Box.Width = "100%";
                value.CSS.Box.Height = "100%";
                value.CSSUpdate();

                ContainerCenter.Content = value;
                ContainerCenter.Refresh();
            }
        }

        protected override void createContainers()
        {
            base.createContainers();
            // Like the left and right containers, the center one starts with a placeholder label.
            ContainerCenter = new OzGPC_Container(new OzGPC_Label("center"));
            ContainerCenter.CSS.Box.Width = "100%";
            ContainerCenter.CSSUpdate();
        }

        protected override void createSplitter()
        {
            // Two separators give three panes; panes 1 to 3 receive left, center and right, each
            // with a 30px minimum width and no pixel ranges.
            Splitter = new OzGPC_SplitContainer(2, OzOrientation.Vertical);

            Splitter.CSS.Box.Flex = "1";
            Splitter.CSSUpdate();


            Splitter.SetSeparatorSize(1, 10);
            Splitter.SetSeparatorColor(1, createGradientSplitter());
            Splitter.SetSeparatorSize(2, 10);
            Splitter.SetSeparatorColor(2, createGradientSplitter());

            Splitter.SetMinRange(1, 30);
            Splitter.SetMinRange(2, 30);
            Splitter.SetMinRange(3, 30);

            Splitter.SetContent(1, ContainerLeft);
            Splitter.SetContent(2, ContainerCenter);
            Splitter.SetContent(3, ContainerRight);
        }

    }
}
