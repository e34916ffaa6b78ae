using System.Collections.Generic;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Left-side panel of the install page showing the icon, friendly type name and description of
    /// the type being installed.
    /// </summary>
    internal class OzGPC_InformationPanel : OzGPC_List
    {

        /// <summary>
        /// Gets the list of head elements to be rendered in the page's HTML head section.
        /// </summary>
        /// <returns>A list of HTML head elements.</returns>
        protected override List<OzHtmlHead> HeadElements()
        {
            var result = base.HeadElements();
            result.Add(new OzHtmlHead_CSS("InformationPanel.css"));
            return result;
        }

        /// <summary>
        /// Constructor for the OzGPC_InformationPanel class.
        /// </summary>
        /// <param name="installType">System type of the item to be installed.</param>
        public OzGPC_InformationPanel(System.Type installType)
        {

            // The type must carry icon, nice type name and description attributes, because each
            // Attribute result is dereferenced directly.
            var itemDesc = OzEntityDescription.Create(installType);
            string icon = itemDesc.Attribute<OzA_Icon>().Name;
            string type = itemDesc.Attribute<OzA_NiceTypeName>().Name;
            string description = itemDesc.Attribute<OzA_Description>().Description;

            // Needs a public parameterless constructor on installType and an OzC subclass,
            // otherwise the cast gives null and CreateName throws.
            var dummyForParentType = (System.Activator.CreateInstance(installType) as OzC);
            string partofname = dummyForParentType.CreateName(typeof(OzC));


            var header = CreateHeader(icon, type);
            var text = CreateInformation(description);

            var headerHolder = new OzGPC_HtmlInclude(header);
            var textHolder = new OzGPC_HtmlInclude(text);

            AddItems(headerHolder, textHolder);
        }

        /// <summary>
        /// Creates the header section for the installation with an icon and type name.
        /// </summary>
        /// <param name="iconPath">The path to the icon image.</param>
        /// <param name="niceTypeName">The friendly name for the type (shown to the user).</param>
        /// <returns>A list containing the header UI elements.</returns>

        private OzGPC CreateHeader(string iconPath, string niceTypeName)
        {
            var result = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
            result.CSS.Box.Width = "100%";


            var image = new OzGPC_Image(iconPath);
            image.AddClass("iconImage");
            var result2 = new OzGPC_List();
            var label = new OzGPC_Label(niceTypeName) { FontSize = 24 };
            label.CSS.Box.MarginTop = "6px";
            label.CSSUpdate();

            var label2 = new OzGPC_Label("Installation") { FontSize = 24, Bold = true };
            // The zero top margin keeps the second label tight under the type name.
            label2.CSS.Box.MarginTop = "0";
            label2.CSSUpdate();
            result2.AddItems(label, label2);
            result.AddItems(image, result2);

            return result;
        }

        /// <summary>
        /// Creates the information section that displays the type description with styled header.
        /// </summary>
        /// <param name="description">The description text of the item.</param>
        /// <returns>A list containing the information UI elements.</returns>
        private OzGPC CreateInformation(string description)
        {
            var result = new OzGPC_List();

            var informationLabel = new OzGPC_SectionSubTitle("Information");

            informationLabel.CSS.Box.Width = "100%";
            informationLabel.CSSUpdate();

            var informationText = new OzGPC_Label(description);


            informationText.CSS.Box.MarginTop = "5px";
            informationText.CSS.Box.MarginLeft = "15px";
            informationText.CSS.Box.MarginRight = "25px";
            // The description is justified, with a wider right margin than left.
            informationText.CSS.Text.TextAlign = TextAlign.Justify;

            informationText.CSSUpdate();

            result.Add(informationLabel);
            result.Add(informationText);

            return result;
        }

    }



}
