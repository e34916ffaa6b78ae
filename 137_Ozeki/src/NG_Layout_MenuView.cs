/*
 * Two-column page layout that shows a menu component on the left and a content component on the
 * right. Both components are kept as fields, and on each request IndexB renders them and copies
 * their HTML bodies into two containers. Child lookups go to the menu first, then the content,
 * then the list's own items.
 */
using System;
using System.Linq;

namespace Ozeki
{
    public class NG_Layout_MenuView : NG_Layout
    {

        /// <summary>
        /// The menu (left) and content (right) components, owned by this layout and disposed with
        /// it.
        /// </summary>
        OzGPC _left;
        OzGPC _right;

        /// <summary>
        /// Containers that receive the rendered HTML of the two components on each request.
        /// </summary>
        OzGPC_Container _leftContainer;
        OzGPC_Container _rightContainer;

        public NG_Layout_MenuView(OzGPC left, OzGPC right)
            : base()
        {
            _left = left;
            _right = right;

            CSS.Box.Overflow = BoxOverflow.Hidden;
            CSSUpdate();

            // Both containers start empty and are filled only in IndexB.
            _leftContainer = new OzGPC_Container();
            _leftContainer.Content = null;
            _leftContainer.CSS.Box.Width = "290px";
            _leftContainer.CSS.Box.MaxWidth = "290px";
            _leftContainer.CSS.Box.Display = BoxDisplay.Inline_Block;
            _leftContainer.CSSUpdate();

            _rightContainer = new OzGPC_Container();
            _rightContainer.Content = null;
            _rightContainer.CSS.Box.Display = BoxDisplay.Inline_Block;
            // Flex 1 lets the content column take the width left after the fixed 290px menu
            // column.
            _rightContainer.CSS.Box.Flex = "1";
            _rightContainer.CSS.Box.Overflow = BoxOverflow.Hidden;
            _rightContainer.CSSUpdate();


            AddItems(_leftContainer, _rightContainer);
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // The content is rendered before the menu. If either returns no page, the method
            // returns early and the containers keep whatever they held before.
            OzHttpRespPage listResp = _right.Index(requestParams);
            OzHttpRespPage menuResp = _left.Index(requestParams);
            if (listResp == null || menuResp == null)
                return;

            string content = listResp.Body;
            string menu = menuResp.Body;

            // The previous HTML include is disposed before the new one is set, so each request's
            // output replaces the last rather than piling up.
            OzGPC.DisposeAndNull(_leftContainer.Content);
            _leftContainer.Content = new OzGPC_HtmlInclude(menu);

            OzGPC.DisposeAndNull(_rightContainer.Content);
            _rightContainer.Content = new OzGPC_HtmlInclude(content);
        }

        /// <summary>
        /// The first component whose children accept func ends the search with true; only if
        /// neither does are the list's own items tried.
        /// </summary>
        protected override bool ProcessByChildren(OzHttpRequestParams request, Func<OzGPC, bool> func)
        {
            if (_left.IndexModelChildren(func))
                return true;
            if (_right.IndexModelChildren(func))
                return true;
            return base.ProcessByChildren(request, func);
        }

        /// <summary>
        /// IsDisposed is checked again inside the lock, so two concurrent calls cannot dispose the
        /// components twice.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (_left != null)
                {
                    _left.Dispose();
                    _left = null;
                }

                if (_right != null)
                {
                    _right.Dispose();
                    _right = null;
                }

                base.Dispose();
            }
        }
    }
}
