using System;

namespace Ozeki
{
    /// <summary>
    /// The details page of a managed item: the item is named by its ID in the request parameter
    /// of the entity's ID name, looked up in the item manager and shown with its details.
    /// </summary>
    public class Page_DetailsNG : OzGPC_List
    {
        private readonly Type _itemType;
        private OzItemManager _itemManager;

        /// <summary>
        /// The request parameter holding the item's ID.
        /// </summary>
        protected string idname;

        /// <summary>
        /// The ID of the item shown, so the same request does not build the view again.
        /// </summary>
        protected string _previousID;

        public Page_DetailsNG(Type itemType, OzItemManager itemManager)
        {
            _itemType = itemType;
            _itemManager = itemManager;
            idname = OzEntityDescription.Create(itemType)?.IDName;
            if (string.IsNullOrEmpty(idname))
                idname = "id";
            CSS.Box.Width = "100%";
            CSSUpdate();
        }

        /// <summary>
        /// The manager of the items; the default manager of the item type when none was given.
        /// </summary>
        protected OzItemManager itemManager
        {
            get { return _itemManager ?? (_itemManager = OzDefaultItemManagerList.GetDefaultItemManager(_itemType)); }
            set { _itemManager = value; }
        }

        /// <summary>
        /// The parameter naming the item in this request.
        /// </summary>
        protected virtual string DetermineIDNameToUse(OzHttpRequestParams r)
        {
            return idname;
        }

        /// <summary>
        /// The view of one item.
        /// </summary>
        protected virtual OzGPC GetDetailsMain(OzHttpRequestParams r, object item)
        {
            return new OzGPC_EntityDetails(r, item);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            string name = DetermineIDNameToUse(r);
            if (r?.RequestParamList != null && name != null && r.RequestParamList.TryGetValue(name, out string raw))
            {
                string id = OzHttpUtility.UrlDecode(raw);
                OzItemManager manager = itemManager;
                if (id != _previousID && manager != null)
                {
                    OzManagedItem item = manager.GetItems().Find(x => x != null && x.ID == id);
                    if (item != null)
                    {
                        _previousID = id;
                        Clear(true);
                        Add(GetDetailsMain(r, item));
                    }
                }
            }
            base.IndexB(r);
        }
    }
}
