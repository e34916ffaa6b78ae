/*
 * Holds the subtitle's title and information containers and renders them, title first, inside a
 * div with the component's id and attributes.
 */
using System;
using System.Text;

namespace Ozeki
{
    public class OzGPC_SectionSubTitle_Model : OzGPC_Model
    {
        public OzGPC_Container TitleContainer { get; set; }

        public OzGPC_Container InformationContainer { get; set; }

        /// <summary>
        /// Visits the title container first and returns true as soon as base.IndexChildren does,
        /// skipping the information container.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (base.IndexChildren(TitleContainer, function))
            {
                return true;
            }

            return base.IndexChildren(InformationContainer, function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("<div id=\"").Append(ID).Append("\"");
            Append(builder, Class);
            Append(builder, CSS);
            Append(builder, Enabled);
            Append(builder, Visibility);
            Append(builder, JS);
            builder.Append(">");

            Append(builder, TitleContainer, req);
            Append(builder, InformationContainer, req);

            builder.Append("</div>");

            return builder.ToString();
        }
    }
}
