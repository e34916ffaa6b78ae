/*
 * Base for the hardware and software environment views. It owns one table and builds two-column
 * label rows and bold section header rows for it. Each subclass constructor adds the table to the
 * list itself.
 */
namespace Ozeki
{
    public class OzGPC_Environment_HSBase : OzGPC_List
    {
        protected OzGPC_Table _table;

        public OzGPC_Environment_HSBase() : base()
        {
            _table = new OzGPC_Table();
        }

        /// <summary>
        /// Name and value each take half the row width, and the name gets a trailing colon, so
        /// GetRow("Cores", "4") shows "Cores:" and "4".
        /// </summary>
        protected OzGPC_TableRow GetRow(string name, string info)
        {
            var row = new OzGPC_TableRow();

            //Name column
            var nameColumn = new OzGPC_TableData(new OzGPC_Label(name + ":"));
            nameColumn.CSS.Box.Width = "50%";
            nameColumn.CSS.Box.Margin = "0px";
            nameColumn.CSSUpdate();
            row.AddTableData(nameColumn);

            //Info column
            var infoColumn = new OzGPC_TableData(new OzGPC_Label(info));
            infoColumn.CSS.Box.Width = "50%";
            infoColumn.CSS.Box.Margin = "0px";
            infoColumn.CSSUpdate();
            row.AddTableData(infoColumn);

            return row;
        }

        protected void TryAddRow(string name, string info)
        {
            // Null or empty values are dropped, so the table never shows a row with a blank value.
            if ((info != null) && (info != string.Empty))
            {
                _table.AddRow(GetRow(name, info));
            }
        }

        protected OzGPC_TableRow GetHeaderRow(string header)
        {
            var row = new OzGPC_TableRow();
            OzGPC_Label headerLabel = new OzGPC_Label(header);
            headerLabel.CSS.Text.FontSize = "18px";
            headerLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            headerLabel.CSS.Box.PaddingTop = "5px";
            headerLabel.CSSUpdate();
            row.AddTableData(headerLabel, 1);

            return row;
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;

                // The table is locked while it is disposed, so no other code holding that lock can
                // change it mid-disposal.
                if (_table != null)
                {
                    lock (_table)
                    {
                        _table.Dispose();
                    }
                    base.Dispose();
                }
            }
        }
    }
}
