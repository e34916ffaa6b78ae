/*
 * Builds a help panel that lists message tags in an HTML table. At construction it reads every
 * constant from OzTag.GetConstants, takes the first OzA_TagExample attribute on each one, and
 * sorts them. It then renders one row per tag into a table placed inside tagTableContainer. Each
 * row shows the bold name, the description, the message-type icons with tooltips from
 * OzA_Description (or "All"), and the examples split on commas. OzTagHelp is a separate holder for
 * a tag's name, a description that ignores empty writes, and a list of examples with duplicates
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Ozeki.Ozbase.Essence;
using Ozeki.Ozbase.GPC;
using Ozeki.UI;

using FieldInfo = System.Reflection.FieldInfo;

namespace Ozeki
{
    /// <summary>
    /// Help component whose content is built once in the constructor; the attributes supply its
    /// icon, display name and short description to the surrounding UI.
    /// </summary>
    [OzA_Icon(ResIconSource.OzGPC_MessageTags_icon)]
    [OzA_NiceTypeName("Message tags")]
    [OzA_Description("Tags carry extra information")]
    public class OzGPC_MessageTags : OzGPC_List
    {
        /// <summary>
        /// Exposes the same icon resource as the OzA_Icon attribute so other code can reference it
        /// without reflection.
        /// </summary>
        public const string Message_icon = ResIconSource.OzGPC_MessageTags_icon;

        /// <summary>
        /// Holds the generated table as its Content; it is added last so the table renders below
        /// the title and description, and it is disposed and nulled in Dispose.
        /// </summary>
        private OzGPC_Container tagTableContainer;
        private const string description = "Tags can be added to your message. These tags will be used when a mesage is sent. For example you can add a tag to your message, to select which route (or destination connection) should be used. " +
                "The name and the value of a tag is always a string. All tags are optional.";

        public OzGPC_MessageTags() : base()
        {
            tagTableContainer = new OzGPC_Container();
            // The table is built before the title and label are added, but it only appears once
            // the container is added at the end of the constructor.
            updateTagCache();
            this.Add_Title("Message tags");
            this.Add_Label(description);
            Add(tagTableContainer);
        }

        /// <summary>
        /// Rebuilds the whole table on each call and swaps it into the container through an
        /// OzGPC_HtmlInclude, so any earlier table content is replaced, not extended.
        /// </summary>
        private void updateTagCache()
        {
            OzGPC_Table table = new OzGPC_Table();
            table.CSS.Box.Width = "100%";
            table.SetAlternateStyle();
            table.CSSUpdate();

            var header = new OzGPC_TableHeaderRow();
            header.AddHead("Tag name", "Description", "Message types", "Examples");

            table.AddItem(header);

            List<OzA_TagExample> attributes = new List<OzA_TagExample>();
            // Constants without an OzA_TagExample attribute are skipped; when several are present,
            // only the first is used.
            foreach (FieldInfo pi in OzTag.GetConstants())
            {
                OzA_TagExample[] attrs = pi.GetCustomAttributes(typeof(OzA_TagExample), inherit: false) as OzA_TagExample[];
                if (attrs != null && attrs.Length > 0)
                {
                    OzA_TagExample attr = attrs[0];
                    attributes.Add(attr);
                }
            }

            // The sort key is the number of listed message types, where null counts as 0. For
            // example, a tag with null Types (shown as "All") sorts before a tag with two types;
            // ties are broken by Name.
            attributes = attributes.OrderBy(x => x.Types != null ? x.Types.Length : 0).ThenBy(y => y.Name).ToList();
            foreach (var attribute in attributes)
            {
                // Each AddItem fills the next cell of the current row; AddRow below closes the row
                // after three or four cells.
                table.AddItem(new OzGPC_HtmlRaw("<B>" + attribute.Name + "</B>"));
                table.AddItem(new OzGPC_HtmlRaw(attribute.Description));

                if (attribute.Types == null)
                {
                    table.AddItem(new OzGPC_HtmlRaw("All"));
                }
                else
                {
                    var messageListList = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
                    foreach (var type in attribute.Types)
                    {
                        // A type whose icon lookup returns null or empty is left out, so this cell
                        // can end up as an empty list.
                        var icon = OzEntityDescription.GetIcon(type);
                        if (!String.IsNullOrEmpty(icon))
                        {
                            var image = new OzGPC_Image(icon);
                            image.CSS.Box.Width = "32px";
                            image.CSS.Box.Height = "32px";
                            image.CSSUpdate();

                            if (icon != null)
                            {
                                string description = GetDescription(type);
                                if (!String.IsNullOrEmpty(description))
                                {
                                    OzGPCEx_ToolTip.AddToolTip(image, new OzGPC_HtmlRaw(description));
                                }
                                messageListList.Add<OzGPC_Image>(image);
                            }
                        }
                    }
                    table.AddItem(messageListList);
                }

                // With no Example, no fourth cell is added for this row before AddRow.
                if (!String.IsNullOrEmpty(attribute.Example))
                {
                    // For example, "a, b" splits to ["a", " b"], trims to ["a", "b"], and is
                    // rendered as "<I>a<BR>b</I>".
                    var example = attribute.Example.Split(',').ToList();
                    example = example.Select(x => x.Trim()).ToList();

                    table.AddItem(new OzGPC_HtmlRaw("<I>" + String.Join("<BR>", example) + "</I>"));
                }
                table.AddRow();
            }

            tagTableContainer.Content = new OzGPC_HtmlInclude(table);
        }

        /// <summary>
        /// Returns an empty string when the type is null or has no OzA_Description, which the
        /// caller treats as "no tooltip".
        /// </summary>
        public static string GetDescription(Type type)
        {
            if (type == null) { return String.Empty; }
            var attribute = OzReflection.GetCustomAttribute<OzA_Description>(type);
            if (attribute == null) { return String.Empty; }
            return attribute.Description;
        }

        /// <summary>
        /// IsDisposed is checked both outside and inside the SYNC lock, so concurrent calls dispose
        /// the container only once; the base is disposed after the container.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                if (tagTableContainer != null)
                {
                    tagTableContainer.Dispose();
                    tagTableContainer = null;
                }
                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Plain holder for one tag's help text, filled through setters that filter their input.
    /// </summary>
    public class OzTagHelp
    {
        public string Name;

        private string _description;
        private List<string> _examples;

        /// <summary>
        /// Setting null or empty is ignored, so an earlier non-empty description is kept.
        /// </summary>
        public string Description 
        {
            get => _description;
            set 
            {
                if(String.IsNullOrEmpty(value)) { return; }
                _description = value; 
            }
        }

        /// <summary>
        /// The list is created on first access, so reading Examples never returns null.
        /// </summary>
        public List<string> Examples => _examples ?? (_examples = new ());

        /// <summary>
        /// Write-only: appends a value only if it is non-empty and not already in the list;
        /// equality is the default case-sensitive string comparison.
        /// </summary>
        public string Example
        {
            set
            {
                if( String.IsNullOrEmpty(value)) { return; }
                if (Examples.Contains(value)) { return; }
                Examples.Add(value);
            }
        }

        /// <summary>
        /// Feeds each element through Example, so ["x", "", "x", "y"] leaves Examples as ["x",
        /// "y"]; a null sequence throws in the foreach.
        /// </summary>
        public IEnumerable<string> ExampleArray
        {
            set
            {
                foreach (var example in value)
                {
                    Example = example;
                }
            }
        }
    }
}
