/*
 * Builds a three-column layout as a horizontal list with a left panel, a center column split into
 * top and bottom panels, and a right panel. Init runs from the constructor, sets the list's layout
 * options and then adds the three columns in that order. Each column is built inside a try block,
 * and an exception while creating it replaces that column with a label carrying the exception
 * message. Every panel's content comes from a virtual getter that returns a placeholder label
 * unless a subclass overrides it.
 */
using System;

namespace Ozeki
{
    public class Page4Panels : OzGPC_List
    {
        public Page4Panels()
        {
            // Because Init and the panel getters are virtual, a subclass override runs here before
            // the subclass's own constructor body, so it cannot rely on fields that body sets.
            Init();
        }

        protected virtual void Init()
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "0";
            IsResponsive = true;
            CSS.Box.Overflow = BoxOverflow.Hidden;
            CSSUpdate();

            var leftPanel = createLeft();
            Add(leftPanel);

            var centerPanel = createCenter();
            Add(centerPanel);

            var rightPanel = createRight();
            Add(rightPanel);
        }

        /// <summary>
        /// Wraps one center panel in a full-width inline-block container with background #cad5fe
        /// and Flex 1. Only the two center panels use it.
        /// </summary>
        private OzGPC_Container GetContainer(OzGPC content)
        {
            var retval = new OzGPC_Container
            {
                Content = content,
                CSS =
                {
                    Background = { Background = "#cad5fe" },
                    Box = { Width = "100%", Display = BoxDisplay.Inline_Block, Flex = "1" }
                }
            };
            retval.CSSUpdate();
            return retval;
        }

        private OzGPC createLeft()
        {
            try
            {
                var retval = new OzGPC_Container
                {
                    Content = getLeftPanel(),
                    CSS =
                    {
                        Box = { Display = BoxDisplay.Inline_Block, Flex = "1" }
                    }
                };
                retval.CSSUpdate();
                return retval;
            }
            catch (Exception ex)
            {
                return new OzGPC_Label("Cannot create left panel. " + ex.Message);
            }
        }

        private OzGPC createCenter()
        {
            try
            {

                // Both getters run inside the same try, so an exception from either one replaces
                // the whole center column with a single label, not just its half.
                var centerTopContent = getCenterTopPanel();
                var centerBottomContent = getCenterBottomPanel();
                return createCenterContainer(centerTopContent, centerBottomContent);
            }
            catch (Exception ex)
            {
                return new OzGPC_Label("Cannot create routing panels. " + ex.Message);
            }
        }

        private OzGPC createCenterContainer(OzGPC top, OzGPC bottom)
        {
            var retval = new OzGPC_Container
            {
                // The content of the container has two panels.
                Content = createCenterContent(top, bottom),
                CSS =
                {
                    Box = { Display = BoxDisplay.Inline_Block, Flex = "1", Width = "100%"  }
                }
            };
            retval.CSSUpdate();
            return retval;
        }

        private OzGPC createCenterContent(OzGPC centerTopContent, OzGPC centerBottomContent)
        {
            var topPanel = GetContainer(centerTopContent);
            var bottomPanel = GetContainer(centerBottomContent);

            // The two wrapped panels are stacked vertically with no gap, top first.
            var retval = new OzGPC_List();
            retval.Orientation = OzListItemType.Vertical;
            retval.ItemDistance = "0";
            retval.AddItems(topPanel, bottomPanel);

            return retval;
        }

        private OzGPC createRight()
        {
            try
            {
                // Unlike the center panels, the left and right columns get no width or background
                // of their own, only inline-block display and Flex 1.
                var retval = new OzGPC_Container
                {
                    Content = getRightPanel(),
                    CSS =
                    {
                        Box = { Display = BoxDisplay.Inline_Block, Flex = "1" }
                    }
                };
                retval.CSSUpdate();
                return retval;
            }
            catch (Exception ex)
            {
                return new OzGPC_Label("Cannot create right panel. " + ex.Message);
            }
        }

        /// <summary>
        /// These four getters return placeholder labels. A subclass overrides them to supply real
        /// panels, and any exception they throw is caught by the matching create method.
        /// </summary>
        protected virtual OzGPC getLeftPanel()
        {
            return new OzGPC_Label("Left panel");
        }

        protected virtual OzGPC getCenterTopPanel()
        {
            return new OzGPC_Label("Center top panel");
        }

        protected virtual OzGPC getCenterBottomPanel()
        {
            return new OzGPC_Label("Center bottom panel");
        }

        protected virtual OzGPC getRightPanel()
        {
            return new OzGPC_Label("Right panel");
        }
    }
}
