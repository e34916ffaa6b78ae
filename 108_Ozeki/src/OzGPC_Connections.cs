/*
 * Builds a panel that holds a grid of connections from the connection manager, narrowed by a
 * condition the caller passes in, and a footer label that counts the visible matching connections.
 * The constructor subscribes to the manager's count-change event, and the handler only sets a
 * flag. The next ajax update pass then recounts and refreshes the footer, so any number of changes
 * between two passes costs one recount. Subclasses pick the entity type for the grid columns and
 * the Add form by overriding GetFormType. Dispose unsubscribes and releases the button, label and
 * grid under a lock.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_Connections : OzGPC_BluePanel
    {
        private OzGPC_Grid<OzC> _grid;
        private Expression<Func<OzC, bool>> _condition;
        private OzGPC_Button _addButton;
        private bool shouldCalculate;
        private OzGPC_Label footerLabel;

        public OzGPC_Connections(Expression<Func<OzC, bool>> condition, string caption = "")
        {
            _condition = condition;
            // The manager keeps a reference to this panel through this handler until Dispose
            // removes it.
            OzConnectionManager.Instance.OnItemCountChanged += Instance_OnItemCountChanged;
            footerLabel = new OzGPC_Label();
            footerLabel.CSS.Box.Display = BoxDisplay.Flex;
            footerLabel.CSS.Box.MinHeight = "25px";
            footerLabel.CSS.Box.AlignItems = BoxAlignItems.Center;
            footerLabel.CSS.Box.MarginLeft = "5px";
            footerLabel.CSSUpdate();

            // This must run after footerLabel is created, because createConnectionsGrid sets that
            // label as the grid footer.
            _grid = createConnectionsGrid();
            // The caller's condition is ANDed onto the grid's existing default filter rather than
            // replacing it.
            _grid.FilterManager.Filter.Default = _grid.FilterManager.Filter.Default.And(_condition);
            Add(_grid);
            // false sets the first count as the label text without calling Refresh on the label.
            CreateCustomFooter(false);
        }

        private OzGPC_Grid<OzC> createConnectionsGrid()
        {
            // GetFormType is virtual and is reached from the base constructor, so a subclass
            // override runs before the subclass constructor body.
            Type formType = GetFormType();
            OzEntityDescription d = OzEntityDescription.Create(formType);
            d.Attribute<OzA_ListHeader>().CheckBoxVisible = OzVisibility.Hidden;
            OzGPC_Grid<OzC> grid = OzConnectionManager.Instance.AdminGridWithoutFilterCombo(d);
            // Hides columns 0, 5, 6 and 7 by position, so these indexes depend on the column order
            // that the description produces.
            grid.FilterManager.HideColumns(0);
            grid.FilterManager.HideColumns(5);
            grid.FilterManager.HideColumns(6);
            grid.FilterManager.HideColumns(7);
            grid.Display.HideColumnHeaders = true;
            grid.Model.Footer = footerLabel;
            grid.AddClass("BlueGrid");
            _addButton = new OzGPC_Button("Add");
            _addButton.Class = "OzBlueControlButton OzControlButton";
            // The Add button opens a new form of formType and is given a "/?a=" URL built from the
            // URL-encoded connections page name.
            OzGPC_OpenNewForm newButton = new OzGPC_OpenNewForm(formType, "/?a=" + OzHttpUtility.UrlEncode(OzFeatureCommunication.Instance.PageName_Connections), _addButton);
            grid.ActionsButtons.Add(newButton);
            return grid;
        }

        protected virtual Type GetFormType()
        {
            return typeof(OzC);
        }

        private void Instance_OnItemCountChanged(object sender, EventArgs e)
        {
            // Only a flag is set here; the recount waits for IndexAjax_UpdateIfNeeded.
            shouldCalculate = true;
        }

        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            // The flag is cleared after the footer is rebuilt, so the next pass skips the recount
            // unless another change arrives.
            if (shouldCalculate)
            {
                CreateCustomFooter(true);
                shouldCalculate = false;
            }
            base.IndexAjax_UpdateIfNeeded(request);
        }

        protected void CreateCustomFooter(bool refresh)
        {
            // Counts only connections that are visible and also match the caller's condition.
            Expression<Func<OzC, bool>> expression = (x) => x.GetVisiblity() == OzVisibility.Visible;
            expression = expression.And(_condition);
            int count = OzConnectionManager.Instance.Select().Count(expression);
            string text = null;
            // For example, 3 gives "3 connections installed.", while both 1 and 0 take the
            // singular branch, giving "1 connection installed." and "0 connection installed.".
            if (count > 1)
            {
                text = count + " connections installed.";
            }
            else
            {
                text = count + " connection installed.";
            }
            // When the text is unchanged, the method returns early, so no Refresh is sent.
            if (footerLabel.Text == text)
            {
                return;
            }
            footerLabel.Text = text;
            if (refresh)
            {
                footerLabel.Refresh();
            }
        }

        public override void Dispose()
        {
            // Checked once without the lock for a quick exit and again inside it, so two
            // concurrent calls dispose only once.
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                OzConnectionManager.Instance.OnItemCountChanged -= Instance_OnItemCountChanged;
                if (_addButton != null)
                {
                    _addButton.Dispose();
                    _addButton = null;
                }
                if (footerLabel != null)
                {
                    footerLabel.Dispose();
                    footerLabel = null;
                }
                if (_grid != null)
                {
                    _grid.Dispose();
                    _grid = null;
                }
                base.Dispose();
            }
        }
    }
}
