/*
 * Holds a grid's display names and its ordered column descriptions, which OzGPC_GridSimple pairs
 * with row values by position. Every access to the lazily created list locks it, and GetColDescs
 * returns a copy, so callers can iterate while columns are being added.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGridDesc
    {
        public string Name;
        public string NiceTypeName;
        public string NiceTypeNamePlural;

        private List<OzA_List> _colDescs;
        private List<OzA_List> ColDescs
        {
            get
            {
                return _colDescs ?? (_colDescs = new List<OzA_List>());
            }
        }

        public void AddColDesc(OzA_List colDesc)
        {
            lock (ColDescs)
            {
                ColDescs.Add(colDesc);
            }
        }


        public List<OzA_List> GetColDescs()
        {
            lock (ColDescs)
            {
                return ColDescs.ToList();
            }
        }
    }
}
