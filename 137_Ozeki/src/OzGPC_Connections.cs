/*
 * Shows the connections matching a caller-supplied condition in an admin grid inside a blue panel,
 * with an Add button and a footer that counts matching visible connections. The connection
 * manager's item-count event only sets a flag. The next AJAX update pass recomputes the footer and
 * refreshes it if its text changed. Subclasses choose the entity type that shapes the grid and the
 * form the Add button opens: OzC_Application for API connections and OzC_ModbusConn for Modbus.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Ozeki.Libs.HttpLib;
using Ozeki.Libs.Win;

namespace Ozeki
{
    public class OzGPC_APIConnections : OzGPC_Connections
    {
        public OzGPC_APIConnections(Expression<Func<OzC, bool>> condition, string caption = "")
            : base(condition, caption)
        {
        }

        protected override System.Type GetFormType()
        {
            return typeof(OzC_Application);
        }
    }

    public class OzGPC_Connections : OzGPC_BluePanel
    {
        private OzGPC_Grid<OzC> _grid;
        private Expression<Func<OzC, bool>> _condition;
        private OzGPC_Button _addButton;
        /// <summary>
        /// footerLabel must exist before createConnectionsGrid runs, because that method assigns it
        /// as the grid's footer. The condition is ANDed onto the grid's default filter, and the
        /// first footer text is set without a refresh.
        /// </summary>
        public OzGPC_Connections(Expression<Func<OzC, bool>> condition,string caption = "")
        {
            _condition = condition;
            OzConnectionManager.Instance.OnItemCountChanged += new EventHandler<EventArgs>(Instance_OnItemCountChanged);
            footerLabel = new OzGPC_Label();
            footerLabel.CSS.Box.Display = BoxDisplay.Flex;
            footerLabel.CSS.Box.MinHeight = "25px";
            footerLabel.CSS.Box.AlignItems = BoxAlignItems.Center;
            footerLabel.CSS.Box.MarginLeft = "5px";
            footerLabel.CSSUpdate();
            _grid = createConnectionsGrid();
            _grid.FilterManager.Filter.Default = _grid.FilterManager.Filter.Default.And(_condition);
            this.Add(_grid);
            CreateCustomFooter(false);
        }

        private OzGPC_Grid<OzC> createConnectionsGrid()
        {
            // GetFormType is virtual, so the subclass's entity description decides the grid.
            // Columns 0, 5, 6 and 7 are hidden and the list header checkbox is turned off.
            Type connectionType = GetFormType();
            OzEntityDescription desc = new OzEntityDescription(connectionType);
            desc.Attribute<OzA_ListHeader>().CheckBoxVisible = OzParam.OzVisibility.Hidden;
            OzGPC_Grid<OzC> grid = OzConnectionManager.Instance.AdminGridWithoutFilterCombo(desc);
            grid.FilterManager.HideColumns(0);
            grid.FilterManager.HideColumns(5);
            grid.FilterManager.HideColumns(6);
            grid.FilterManager.HideColumns(7);
            grid.Display.HideColumnHeaders = true;
            grid.Model.Footer = footerLabel;
            grid.AddClass("BlueGrid");
            _addButton = new OzGPC_Button("Add");
            _addButton.Class = "OzBlueControlButton OzControlButton";
            // The Add button opens a new form for the same type, built with the URL-encoded
            // connections page name in its path.
            OzGPC_OpenNewForm addButton = new OzGPC_OpenNewForm(connectionType, "/?a=" + OzHttpUtility.UrlEncode(OzFeatureCommunication.Instance.PageName_Connections), _addButton);

            grid.ActionsButtons.Add(addButton);
            return grid;
        }

        protected virtual Type GetFormType()
        {
            return typeof(OzC);
        }

        /// <summary>
        /// Set by the count-change event and cleared once the footer has been recomputed.
        /// </summary>
        bool flag;
        private OzGPC_Label footerLabel;
        private void Instance_OnItemCountChanged(object sender, EventArgs e)
        {
            flag = true;
        }
        
        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            if (flag)
            {
                this.CreateCustomFooter(true);
                flag = false;
            }
            base.IndexAjax_UpdateIfNeeded(request);
        }

        protected void CreateCustomFooter(bool refresh)
        {
            // Counts connections that are visible and satisfy the condition. Only counts above one
            // get the plural, so 0 gives "0 connection installed." and 3 gives "3 connections
            // installed.". Unchanged text returns early with no refresh.
            Expression<Func<OzC, bool>> expCnt = x => x.GetVisiblity() == OzParam.OzVisibility.Visible;
            expCnt = expCnt.And(_condition);
            int cnt = OzConnectionManager.Instance.Select().Count(expCnt);
            string text = null;
            if (cnt > 1)
                text = cnt + " connections installed.";
            else  
                text = cnt + " connection installed.";
            
            if (footerLabel.Text == text) return;
            footerLabel.Text = text;
            if(refresh) footerLabel.Refresh();
        }
        
        /// <summary>
        /// Unsubscribes first, then disposes and nulls the button, footer label and grid before
        /// disposing the base panel, all under a double-checked lock.
        /// </summary>
        public  override  void Dispose()
        {
            if (this.IsDisposed) return;
            lock (SYNC)
            {
                if (this.IsDisposed) return;
                OzConnectionManager.Instance.OnItemCountChanged -= new EventHandler<EventArgs>(Instance_OnItemCountChanged);
                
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
    
    public class OzGPC_ModbusConnections : OzGPC_Connections
    {
        public OzGPC_ModbusConnections(Expression<Func<OzC, bool>> condition, string caption = "")
            : base(condition, caption)
        {
        }

        protected override Type GetFormType()
        {
            return typeof (OzC_ModbusConn);
        }
    }
}
