using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// SplitContainer modellje
    /// </summary>
    public class OzGPC_SplitContainer_Model : OzGPC_Model
    {
        /// <summary>
        /// Splitter és elemek listája
        /// </summary>
        public List<OzGPC> Contents { get; set; }
        /// <summary>
        /// Splitter orientációja
        /// </summary>
        public string Orientation { get; set; }
        /// <summary>
        /// Egyedi méret beállításának ellenőrzése
        /// </summary>
        public bool IsCustomRanges { get; set; }

        /// <summary>
        /// Gpc elemek bejárása
        /// </summary>
        /// <param name="function">gpc elem esetén megadható funkció</param>
        /// <returns>Visszatérési érték</returns>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // Iterates a copy so the traversal does not break if Contents changes meanwhile.
            List<OzGPC> tmpList = Contents.ToList();
            return base.IndexChildren(tmpList, function);
        }

        /// <summary>
        /// Kiosztó komponens modellje
        ///     Csak splitterek és container komponensek elhelyezése a lapon
        /// </summary>
        /// <param name="req">http kérés</param>
        /// <returns>HTML kód</returns>
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<div id='").Append(ID).Append("'");
            Append(sb, Class);
            // Stores the latest mouse event in the page-global actEvent for the client script.
            sb.Append(" onmousemove='actEvent=event;'");
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, CSS);
            Append(sb, JS);
            sb.Append(">");

            // Children render in Contents order: pane, separator, pane, and so on.
            Append(sb, Contents.ToList(), req);

            sb.Append("</div>");

            return sb.ToString();
        }
    }
}
