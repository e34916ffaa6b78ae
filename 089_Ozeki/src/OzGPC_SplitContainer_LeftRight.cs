/*
 * Lays out a left and a right pane side by side. The constructor first builds the two containers,
 * then the splitter that places them as panes 1 and 2, then wraps the splitter in a flex container
 * added to this list. Both create methods are virtual, and subclasses override them to add panes;
 * the order matters because createSplitter puts the containers into the splitter.
 */
namespace Ozeki
{
    /// <summary>
    /// Kiosztó komponens:
    ///     - bal és jobb oldali elem, balról jobbra.
    /// </summary>
    public class OzGPC_SplitContainer_LeftRight : OzGPC_SplitContainer_Simple
    {
        public OzGPC_Container ContainerLeft;
        public OzGPC_Container ContainerRight;
        public OzGPC_SplitContainer Splitter;

        public OzGPC Left
        {
            get 
            {
                return ContainerLeft.Content;
            }
            set
            {
                // Content is forced to fill its container, then the container is refreshed to show
                // it.
                value.CSS.Box.Width = "100%";
                value.CSS.Box.Height = "100%";
                value.CSSUpdate();

                ContainerLeft.Content = value;
                ContainerLeft.Refresh();
            }
        }

        public OzGPC Right
        {
            get
            {
                return ContainerRight.Content;
            }
            set
            {
                // A null value returns without changing anything.
                if (value == null)
                    return;
                value.CSS.Box.Width = "100%";
                value.CSS.Box.Height = "100%";
                value.CSSUpdate();

                ContainerRight.Content = value;
                ContainerRight.Refresh();
            }
        }

        protected virtual void createContainers()
        {
            // Each container starts with a placeholder label until Left or Right is assigned.
            ContainerLeft = new OzGPC_Container(new OzGPC_Label("left"));
            ContainerLeft.CSS.Box.Width = "100%";
            ContainerLeft.CSSUpdate();

            ContainerRight = new OzGPC_Container(new OzGPC_Label("right"));
            ContainerRight.CSS.Box.Width = "100%";
            ContainerRight.CSSUpdate();
        }

        protected virtual void createSplitter()
        {
            // Vertical orientation places the panes side by side, sized by width.
            Splitter = new OzGPC_SplitContainer(1, OzOrientation.Vertical);
            Splitter.CSS.Box.Flex = "1";
            Splitter.CSSUpdate();

          
            Splitter.SetSeparatorColor(1, createGradientSplitter());

            // With one value, the left pane is fixed at 250px and the right pane gets 'calc((100%
            // - 250px)/1);'.
            Splitter.SetRangesInPixels(new int[] { 250 });

            // The minimums are 20px for the left pane and 30px for the right one.
            Splitter.SetMinRange(1, 20);
            Splitter.SetMinRange(2, 30);

            Splitter.SetSeparatorSize(1, 10);

            
            Splitter.SetContent(1, ContainerLeft);
            Splitter.SetContent(2, ContainerRight);
        }

        public OzGPC_SplitContainer_LeftRight()
        {
            createContainers();
            createSplitter();

            // A column flex wrapper lets the splitter, which has flex 1, fill the full height.
            OzGPC_Container container1 = new OzGPC_Container();
            container1.CSS.Box.Width = "100%";
            container1.CSS.Box.Height = "100%";
            container1.CSS.Box.Display = BoxDisplay.Flex;
            container1.CSS.Box.Flex = "1";
            container1.CSS.Box.FlexDirection = BoxFlexDirection.Column;
            container1.CSSUpdate();
            container1.Content = Splitter;

            CSS.Box.Height = "100%";
            CSS.Box.Flex = "1";
            CSSUpdate();
            // base.Add returns the list entry that wraps container1, and that entry is then made a
            // flex column too.
            OzGPC container2 = base.Add(container1, "100%", "100%");
            container2.CSS.Box.Display = BoxDisplay.Flex;
            container2.CSS.Box.Flex = "1";
            container2.CSS.Box.FlexDirection = BoxFlexDirection.Column;
            container2.CSSUpdate();
        }
    }
}
