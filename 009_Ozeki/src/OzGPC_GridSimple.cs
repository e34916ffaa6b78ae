/*
 * Provides a generic grid whose rows are plain value lists and whose columns come from an
 * OzGridDesc. The constructor copies the description's display names into an entity description
 * for the base grid. generateRecords then turns each OzGridRow into a record by pairing its values
 * with the column descriptions in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;



namespace Ozeki
{
    public class OzGPC_GridSimple : OzGPC_Grid<OzGridRow>
    {
        private OzGridDesc _gridDescription;
        
        public OzGPC_GridSimple(OzItemManager<OzGridRow> dataProvider, OzGridDesc gridDescription) :
            base(dataProvider)
        {
            this._gridDescription = gridDescription;
            
            var ed = new OzEntityDescription(typeof(OzGridRow));
            ed.NiceTypeName = this._gridDescription.NiceTypeName;
            ed.NiceTypeNamePlural = this._gridDescription.NiceTypeNamePlural;

            initGrid(dataProvider, ed);
        }

        
        protected override List<OzGridRecord> generateRecords(IEnumerable<OzGridRow> items)
        {
            var records = new List<OzGridRecord>();
            
            // With no items, or no display yet, the result is an empty list rather than a
            // placeholder row.
            if (items == null || Display == null)
            {
                return records;
            }

            var coldescs = this._gridDescription.GetColDescs();

            // When the filter reports zero items in total, a single non-selectable row of empty
            // cells is shown instead of no rows.
            if (Filter.Total == 0)
            {
                records.Add(this.generateEmptyRow(coldescs));
                return records;
            }
            
            foreach (var statRow in items.ToList())
            {
                var record = this.generateRow(coldescs, statRow);
                if (record != null)
                {
                    records.Add(record);
                }
            }
            
            return records;
        }

        private OzGridRecord generateEmptyRow(List<OzA_List> cols)
        {
            OzGridCell cell = null;
            var record = new OzGridRecord() { Selectable = false, Object = null };
            foreach (var coldesc in cols)
            {
                if(coldesc == null)
                {
                    continue;
                }

                cell = new OzGridCell(coldesc, null);
                cell.Type = typeof(OzGPC);
                record.Add(cell);
            }

            return record;
        }

        /// <summary>
        /// Pairs the n-th value with the n-th column description. If a row has more values than
        /// there are columns, the index throws, the catch absorbs it and null is returned, so
        /// generateRecords leaves that row out; for example, a row of 4 values against 3 columns is
        /// not shown.
        /// </summary>
        private OzGridRecord generateRow(List<OzA_List> coldescs, OzGridRow item)
        {
            try
            {
                var record = new OzGridRecord(item);

                int i = 0;
                foreach (var data in item.Data)
                {
                    var cell = new OzGridCell(coldescs[i++], data);
                    record.Add(cell);
                }

                return record;
            }
            catch
            { }

            return null;
        }
    }
}
