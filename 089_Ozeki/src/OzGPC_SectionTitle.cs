/*
 * Renders a section heading: a title control above an optional information control, wrapped in
 * nested divs. Constructors either build the title from a string as a label whose class is set to
 * "Section", or take a given control and add that class to it. Information that is null or empty
 * leaves Content unset. The model writes the outer div with the control's attributes, then the
 * title inside "sTitle" and the content inside "sInformation". Center and Dispose act on these
 * same children.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{

    [OzA_Model(typeof(OzGPC_SectionTitle_Model), "SectionTitle")]
    public class OzGPC_SectionTitle : OzGPC_Container
    {
        public OzGPC_SectionTitle_Model Model { get { return base.Model as OzGPC_SectionTitle_Model; } }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> rv = base.HeadElements();
            rv.Add(new OzHtmlHead_CSS("SectionTitle/SectionTitle.css"));
            return rv;
        }

        public OzGPC_SectionTitle(OzGPC ozgpc)
        {
            Title = ozgpc;
        }

        public OzGPC_SectionTitle() { }

        public OzGPC_SectionTitle(string label) : this(label, "") { }

        public OzGPC_SectionTitle(string label, string information)
        {
            Title = new OzGPC_Label(label);
            // Setting Class here replaces any classes, whereas the constructors taking a control
            // call AddClass and keep what it already has.
            Title.Class = "Section";

            if (!String.IsNullOrEmpty(information))
            {
                Model.Content = new OzGPC_Label(information);
            }

        }

        public OzGPC_SectionTitle(OzGPC label, string information)
        {
            Title = label;
            Title.AddClass("Section");

            if (!String.IsNullOrEmpty(information))
            {
                Model.Content = new OzGPC_Label(information);
            }
        }

        public OzGPC_SectionTitle(OzGPC label, OzGPC information)
        {
            Title = label;
            Title.AddClass("Section");
            // Returning early leaves Content as the base model holds it; only the title is set.
            if (information == null)
            {
                return;
            }
            Model.Content = information;
        }

        public OzGPC_SectionTitle(string label, OzGPC information)
        {
            Title = new OzGPC_Label(label);
            Title.Class = "Section";
            if (information == null)
            {
                return;
            }
            Model.Content = information;
        }

        public OzGPC Title
        {
            get { return Model.Title; }
            set { Model.Title = value; }
        }

        /// <summary>
        /// Gives the title, the content and the outer control full width, auto margins and centered
        /// text, pushing each change with CSSUpdate. It reads CSS from both Title and Content, so
        /// both must be set first.
        /// </summary>
        public void Center()
        {
            Title.CSS.Box.Width = "100%";
            Title.CSS.Box.Margin = "auto";
            Title.CSS.Text.TextAlign = TextAlign.Center;
            Title.CSSUpdate();

            Model.Content.CSS.Box.Width = "100%";
            Model.Content.CSS.Box.Margin = "auto";
            Model.Content.CSS.Text.TextAlign = TextAlign.Center;
            Model.Content.CSSUpdate();


            CSS.Box.Width = "100%";
            CSSUpdate();
        }

        public override void Dispose()
        {
            // The flag is checked again under SYNC, so when two calls race only one disposes Title
            // and the base.
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (Title != null)
                {
                    // Title is disposed and cleared before base disposal runs.
                    Title.Dispose();
                    Title = null;
                }

                base.Dispose();
            }
        }


    }

    public class OzGPC_SectionTitle_Model : OzGPC_Container_Model
    {
        public OzGPC Title { get; set; }

    /// <summary>
    /// Title is visited first; if that visit returns true, the search stops there and the base
    /// children are not visited.
    /// </summary>
    public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (IndexChildren(Title, function))
            {
                return true;
            }

            return base.IndexChildren(function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            var sb = new System.Text.StringBuilder();
            // Output shape: <div id="…" attributes><div class="sTitle">title</div><div
            // class="sInformation">content</div></div>; the information div is written even when
            // there is no content.
            sb.Append("<div id=\"").Append(ID).Append("\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, JS);
            sb.Append(">");
            sb.Append("<div class=\"sTitle\">");
            Append(sb, Title, req);
            sb.Append("</div>");
            sb.Append("<div class=\"sInformation\">");
            Append(sb, Content, req);
            sb.Append("</div>");
            sb.Append("</div>");
            return sb.ToString();
        }
    }

}
