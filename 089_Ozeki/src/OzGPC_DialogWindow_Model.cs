/*
 * Extends the dialog model with a title icon, type icon, button list and content list, and adds
 * them to the rendered header and body. The title icon is written before the base header, and the
 * body holds content, type icon and buttons in that order. Child lookups check those four before
 * the base children.
 */
using System;

namespace Ozeki
{
    public class OzGPC_DialogWindow_Model : OzGPC_Dialog_Model
    {
        public OzGPC_Image TitleIcon { get; set; }
        public OzGPC_Image DialogIcon { get; set; }
        public OzGPC_List ButtonList { get; set; }
        public OzGPC_List ContentList { get; set; }

        protected override void AppendHeader(System.Text.StringBuilder sb, OzHttpRequestParams req)
        {
            Append(sb, TitleIcon, req);
            base.AppendHeader(sb, req);
        }

        /// <summary>
        /// The base body parts are not appended; only these three are written.
        /// </summary>
        protected override void AppendParts(System.Text.StringBuilder sb, OzHttpRequestParams req)
        {
            Append(sb, ContentList, req);
            Append(sb, DialogIcon, req);
            Append(sb, ButtonList, req);
        }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (IndexChildren(TitleIcon, function)) { return true; }
            if (IndexChildren(DialogIcon, function)) { return true; };
            if (IndexChildren(ButtonList, function)) { return true; };
            if (IndexChildren(ContentList, function)) { return true; };
            return base.IndexChildren(function);
        }
    }
}
