/*
 * Lays out install entries for a set of types, split into titled sections. RegisterTypes sorts the
 * types by their description order and groups them by description title. For each group it fills a
 * fresh section list with an optional title label followed by one install item per type, then adds
 * the section to this list. Sections follow the lowest order value in each group, and horizontal
 * lists also get a vertical rule between sections. An optional function supplied at construction
 * picks each item's install link; otherwise the item works out its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_BlueInstallList : OzGPC_List
    {
        /// <summary>
        /// Maps a type to its install link; null unless the third constructor supplied one.
        /// </summary>
        private Func<Type, string> _installLink;

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("BlueInstallPage.css"));
            return list;
        }


        public OzGPC_BlueInstallList()
            : this(OzListItemType.Vertical)
        {
        }

        public OzGPC_BlueInstallList(OzListItemType direction = OzListItemType.Vertical)
        {

            this.Orientation = direction;
            this.ItemDistance = "0";
            this.AddClass("BlueInstallList");
            this.CSS.Box.Width = "100%";
            this.CSS.Background.Color = OzColor.FromArgb(241, 243, 246);
            this.CSS.Box.Overflow = BoxOverflow.Auto;
            this.CSSUpdate();
        }

        public OzGPC_BlueInstallList(Func<Type, string> installLink)
            : this(OzListItemType.Vertical)
        {
            this._installLink = installLink;
        }

        /// <summary>
        /// The optional heading is added before the types, so it counts as an item, and in
        /// horizontal mode a vertical rule will then precede even the first section.
        /// </summary>
        public void RegisterTypeSelector(OzTypeSelectorWithIcon typeSelector, bool useTypeSelectorTitle = false)
        {
            if (useTypeSelectorTitle)
            {
                string title = OzA_NiceTypeName.GetName(typeSelector);
                this.Add(this.GetTitleLabel(title));
            }

            var list = typeSelector.RegisteredTypeList;

            this.RegisterTypes(list);
        }

        public void RegisterTypes(List<Type> registeredTypes)
        {
            OzGPC_List subList = this.CreateSectionList();
            List<OzEntityDescription> items = new List<OzEntityDescription>();

            foreach (Type item in registeredTypes)
            {
                items.Add(OzEntityDescription.Create(item));
            }

            // GroupBy keeps keys in order of first appearance. With A(order 2, "Net"), B(1,
            // "Files") and C(3, "Net"), the sort gives B, A, C and the sections are Files [B] then
            // Net [A, C].
            var orderedDepartments = items.OrderBy(ed => this.getOrder(ed)).GroupBy(ed => this.getDescription(ed));


            string lastGroup = string.Empty;

            foreach (var department in orderedDepartments)
            {
                foreach (var item in department.OrderBy(item => this.getOrder(item)))
                {
                    string currentGroup = this.getDescription(item);

                    // lastGroup starts empty, so the untitled group gets no label; every titled
                    // group differs from the one before it and gets its label.
                    if (lastGroup != currentGroup)
                    {
                        var label = this.GetTitleLabel(currentGroup);
                        subList.Add(label);
                        lastGroup = currentGroup;
                    }

                    var installItem = this.CreateInstallItem(item.T);
                    subList.Add(installItem);
                }

                // The rule goes before a section only when something is already in this list, so
                // it separates sections rather than leading the list.
                if (this.Count >= 1 && subList.Count > 0)
                {
                    if (this.Orientation == OzListItemType.Horizontal)
                    {
                        OzGPC_HRVertical hr = new OzGPC_HRVertical("auto", "1px");
                        hr.Style = HRStyle.Style2;
                        this.Add(hr);
                    }
                }


                // A section holds at least one item (the untitled one has no label), so its count
                // is above zero. Only then is it added and a fresh section list started.
                if (subList.Count > 0)
                {
                    this.Add(subList);
                    subList = this.CreateSectionList();
                }

            }
        }

        /// <summary>
        /// Types without a description attribute sort as order 0 and fall into the untitled group
        /// through getDescription.
        /// </summary>
        private int getOrder(OzEntityDescription ed)
        {
            OzA_Description description = ed.Attribute<OzA_Description>();
            if (description == null)
                return 0;
            else
                return description.Order;
        }
        private string getDescription(OzEntityDescription ed)
        {
            OzA_Description description = ed.Attribute<OzA_Description>();
            if (description == null)
                return "";
            else
                return description.DescriptionTitle;
        }

        protected virtual OzGPC CreateInstallItem(Type type)
        {
            OzGPC_BlueInstallItem installItem;

            if (this._installLink != null)
            {
                installItem = new OzGPC_BlueInstallItem(type, this._installLink(type));
            }
            else
            {
                installItem = new OzGPC_BlueInstallItem(type);
            }

            return installItem;
        }

        /// <summary>
        /// An empty title yields a bare component that is still added as an item. The top margin is
        /// dropped for the first item of this list and for every heading in horizontal mode.
        /// </summary>
        private OzGPC GetTitleLabel(string title)
        {
            if (string.IsNullOrEmpty(title))
                return new OzGPC();

            OzGPC_Container container = new OzGPC_Container();
            container.Class = "";
            container.CSS.Box.Width = "100%";
            container.CSSUpdate();

            OzGPC_Label titleLabel = new OzGPC_Label(title);
            titleLabel.Class = "ItemSectionTitle";

            if (this.Count == 0)
            {
                titleLabel.CSS.Box.MarginTop = "0";
                titleLabel.CSSUpdate();
            }
            if (this.Orientation == OzListItemType.Horizontal)
            {
                titleLabel.CSS.Box.MarginTop = "0";
                titleLabel.CSSUpdate();
            }

            container.Content = titleLabel;

            return container;
        }

        private OzGPC_List CreateSectionList()
        {
            OzGPC_List subList = new OzGPC_List();
            subList.ItemDistance = "0";

            subList.CSS.Box.Width = "100%";
            if (this.Orientation == OzListItemType.Horizontal)
            {
                // Flex shorthand is grow, shrink, basis: horizontal sections may shrink to fit the
                // row, while vertical ones keep their natural size.
                subList.CSS.Box.Flex = "0 1 auto";
            }
            else
            {
                subList.CSS.Box.Flex = "0 0 auto";
            }

            subList.CSSUpdate();

            return subList;
        }
    }
}
