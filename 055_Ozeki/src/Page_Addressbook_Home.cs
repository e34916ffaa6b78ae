/*
 * The address book home page. The left box lists the address book types registered under the
 * address book type selector, and clicking a row opens a new form for that type. The right box
 * holds the manager page for existing address books. Content is built only when a request comes
 * from a different session user than the last one: IndexB calls switchUser, which looks the user
 * up and rebuilds the page. _quickTypes maps each clickable row to its type, for the click handler
 * and for Dispose.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    public class Page_Addressbook_Home : OzGPC_List
    {
        /// <summary>
        /// The form-and-grid view of the current manager page, kept so row clicks can open new-item
        /// forms in it.
        /// </summary>
        private OzGPC_GWF<OzAddressBook> _addressbookGWF;
        /// <summary>
        /// Keys are the clickable first rows and values are the types they create. The count also
        /// feeds the left footer.
        /// </summary>
        private ConcurrentDictionary<OzGPC, Type> _quickTypes;

        /// <summary>
        /// When true, every user sees the global address book manager instead of a per-user one.
        /// </summary>
        public bool UseGlobalAddressBook; // by default this is false
        /// <summary>
        /// The user the page was last built for. It is null before the first build or after a
        /// failed lookup, so IndexB rebuilds on the next request.
        /// </summary>
        private string _currentUserID;
        private OzC _currentUser;

        public Page_Addressbook_Home()
        {
           
        }

        /// <summary>
        /// With useGlobalAddressBook the page lists the books every part reaches (routing, export)
        /// instead of the user's own.
        /// </summary>
        public Page_Addressbook_Home(bool useGlobalAddressBook)
        {
            UseGlobalAddressBook = useGlobalAddressBook;
        }

        /// <summary>
        /// Rebuilds the whole page: it clears the children, creates a fresh type map, fills the
        /// left box, then chooses the manager. Per-user mode reads _currentUserID, which switchUser
        /// sets just before calling this.
        /// </summary>
        private void displayAddressBook()
        {
            // GPC:
            this.Clear(false);
            this.Orientation = OzListItemType.Horizontal;
            this.ItemDistance = "0";
            this.IsResponsive = true;

            _quickTypes = new ConcurrentDictionary<OzGPC, Type>();

            // Panel content:
            var quickList = new OzGPC_List();
            Type typesSelectorType = OzEntityDescription.Create(typeof(OzAddressBook)).TypeSelector;
            this.FillQuickTypeSelectors(typesSelectorType, quickList);

            // Blue Box:
            var mainBox = new OzGPC_BlueBox();
            // Flex basis of 290px that can shrink but not grow.
            mainBox.CSS.Box.Flex = "0 1 290px";
            mainBox.CSSUpdate();
            mainBox.Main.CSS.Box.Display = BoxDisplay.Block;
            mainBox.Main.CSSUpdate();
            mainBox.Main.Content = quickList;


            OzAddressbookManager addressbookManager;
            if (this.UseGlobalAddressBook)
            {
                addressbookManager = OzAddressbookManager.Instance;
            }
            else
            {
                addressbookManager = OzAddressbookManager.FindOrCreateAddressbookManager(this._currentUserID);
            }

            var advBook = new Page_Manager<OzAddressBook>(addressbookManager);
            _addressbookGWF = advBook.Page as OzGPC_GWF<OzAddressBook>;

            var addressbooksList = new OzGPC_BlueBox();
            addressbooksList.Main.Content = advBook;
           
            this.InitCaptions(mainBox, addressbooksList);

            // Add items:
            this.AddItems(mainBox, addressbooksList);
        }

        /// <summary>
        /// The left footer counts the leaf types found: 1 gives "1 format available." and 3 gives
        /// "3 formats available.".
        /// </summary>
        private void InitCaptions(OzGPC_BlueBox leftBox, OzGPC_BlueBox rightBox)
        {
            var leftTopCaption = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px"
            };
            this.FormatTopCaption(leftTopCaption);
            leftTopCaption.Add(new OzGPC_Label("Address book sources"));
            var logoImage = new OzGPC_Image("AddressBook_top_menu.svg");
            logoImage.CSS.Box.Height = "22px";
            logoImage.CSSUpdate();
            leftTopCaption.Add(logoImage);
            leftBox.CaptionLeft.Content = leftTopCaption;

            if (_quickTypes != null)
            {
                var formatNumber = _quickTypes.Count;
                var leftFooter = new OzGPC_Label(formatNumber.ToString() + " format" + (formatNumber > 1 ? "s" : "") + " available.");
                this.FormatFooter(leftFooter);
                leftBox.Footer.Content = leftFooter;
            }



            var rightTopCaption = new OzGPC_Label("Currently installed address books");
            this.FormatTopCaption(rightTopCaption);
            rightBox.CaptionLeft.Content = rightTopCaption;
            var rightFooter = new OzGPC_Label("Click on the contacts button to manage contacts");
            this.FormatFooter(rightFooter);
            rightBox.Footer.Content = rightFooter;
        }

        /// <summary>
        /// Title style: 14px bold text in the shared caption colour, with items aligned to the
        /// start.
        /// </summary>
        private void FormatTopCaption(OzGPC top)
        {
            top.CSS.Text.FontSize = "14px";
            top.CSS.Text.FontWeight = OzFontWeight.Bold;
            top.CSS.Color.Color = OzColorTranslator.FromHtml("#303060");
            top.CSS.Box.AlignItems = BoxAlignItems.Flex_Start;
            top.CSSUpdate();
        }
        /// <summary>
        /// Footer style: 12px normal-weight text in the same colour as the captions.
        /// </summary>
        private void FormatFooter(OzGPC footer)
        {
            footer.CSS.Text.FontSize = "12px";
            footer.CSS.Text.FontWeight = OzFontWeight.Normal;
            footer.CSS.Color.Color = OzColorTranslator.FromHtml("#303060");
            footer.CSSUpdate();
        }

        /// <summary>
        /// Depth-first walk. A registered type with its own type selector is expanded recursively,
        /// and any other type becomes one row. Rows therefore follow registration order, with
        /// nested groups flattened in place.
        /// </summary>
        private void FillQuickTypeSelectors(Type typeSelectorType, OzGPC_List quickList)
        {
            foreach (Type type in (Activator.CreateInstance(typeSelectorType) as OzTypeSelector).RegisteredTypeList)
            {
                var typeDescription = OzEntityDescription.Create(type);
                if (typeDescription.TypeSelector != null)
                {
                    // recursively..
                    this.FillQuickTypeSelectors(typeDescription.TypeSelector, quickList);
                }
                else
                {
                    // at the end..
                    quickList.Add(this.CreateQuickAddressbookGPC(type));
                }
            }
        }

        /// <summary>
        /// Builds an icon-and-name row over an indented description, taken from the type's icon,
        /// nice name and description attributes. Only the first row gets the click handler and an
        /// entry in _quickTypes.
        /// </summary>
        private OzGPC CreateQuickAddressbookGPC(Type type)
        {
            var typeDescription = OzEntityDescription.Create(type);
            var icon = typeDescription.Attribute<OzA_Icon>();

            // Icon and Name:
            var iconImage = this.CreateIcon(icon);

            var iconLabel = new OzGPC_Label(typeDescription.Attribute<OzA_NiceTypeName>().Name);
            iconLabel.CSS.Text.FontSize = "14px";
            iconLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            iconLabel.CSS.Basic.Cursor = BasicUICursor.Pointer;
            iconLabel.CSS.Color.Color = OzColor.Blue;
            iconLabel.CSSUpdate();

            // Description
            var description = new OzGPC_Label(typeDescription.Attribute<OzA_Description>().Description);
            description.CSS.Box.MarginLeft = "32px";
            description.CSSUpdate();

            // First row:
            var firstRow = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "10px"
            };
            firstRow.JS.Script.InitScript(OzScriptType.OnClick);
            firstRow.JS.OnClick += QuickAddressbook_OnClick;
            firstRow.CSS.Box.AlignItems = BoxAlignItems.Flex_Start;
            firstRow.CSS.Basic.Cursor = BasicUICursor.Pointer;
            firstRow.CSSUpdate();

            firstRow.AddItems(iconImage, iconLabel);
            _quickTypes.TryAdd(firstRow, type);

            // Container:
            var container = new OzGPC_List() { ItemDistance = "5px" };
            container.AddItems(firstRow, description);

            return container;
        }

        /// <summary>
        /// Looks the clicked row up in _quickTypes and opens a new form using the type's short
        /// Name. Senders that are not found are ignored.
        /// </summary>
        private void QuickAddressbook_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            var gpc = sender as OzGPC;
            if (gpc == null)
            {
                return;
            }

            Type type;
            if (_quickTypes.TryGetValue(gpc, out type))
            {
                _addressbookGWF.OpenNewForm(e.Request, type.Name);
            }
        }

        /// <summary>
        /// Prefers the 16x16 mini icon and falls back to the main icon name, then shows it at 32px
        /// either way.
        /// </summary>
        private OzGPC_Image CreateIcon(OzA_Icon icon)
        {
            string iconImageUrl = icon.Mini16x16;
         
            if (string.IsNullOrEmpty(iconImageUrl))
            {
                iconImageUrl = icon.Name;
            }

            var gpcImage = new OzGPC_Image(iconImageUrl);
            gpcImage.CSS.Box.Height = gpcImage.CSS.Box.Width = gpcImage.CSS.Box.MaxHeight = gpcImage.CSS.Box.MaxWidth = "32px";
            gpcImage.CSS.Basic.Cursor = BasicUICursor.Pointer;
            gpcImage.CSSUpdate();
            return gpcImage;
        }

        #region Dispolable

        /// <summary>
        /// Tasks:
        /// 	1.) check if this OzGPC object's Dipose method is called for the seconds time
        /// 	2.) remove event handlers
        /// 	2.) dispose members
        /// 	4.) dispose:
        /// 		Do NOT forget to dispose managed members of your object here!
        /// </summary>
        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            lock (this.SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }

                if (_quickTypes != null)
                {
                    // Rows are unhooked before they are disposed, so later clicks do not reach
                    // this page.
                    foreach (var gpc in _quickTypes.Keys)
                    {
                        if (gpc != null)
                        {
                            if (gpc.JS != null)
                            {
                                gpc.JS.OnClick -= QuickAddressbook_OnClick;
                            }
                            gpc.Dispose();
                        }
                    }
                    _quickTypes.Clear();
                    _quickTypes = null;
                }


                if (_addressbookGWF != null)
                {
                    _addressbookGWF.Dispose();
                    _addressbookGWF = null;
                }

                // Important, do not forget:
                base.Dispose();
            }
        }

        #endregion
        #region Index
        /// <summary>
        /// Compares the session user with the user the page was built for, and rebuilds only on a
        /// change, before the base rendering runs.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (r.Session.UserID != _currentUserID)
            {
                switchUser(r.Session.UserID);
            }

            base.IndexB(r);
        }


        /// <summary>
        /// Looks the user up among the connection manager's items. If the lookup fails, it clears
        /// the stored ID and shows a message instead of address books, so the next request tries
        /// again.
        /// </summary>
        private void switchUser(string userID)
        {
            _currentUser = (OzConnectionManager.Instance as OzItemManager<OzC>).FindItem(userID);

            if (_currentUser == null)
            {
                 //Shoud not happen, but who knows
                this._currentUserID = null;
                this.Clear(false);
                this.Add(new OzGPC_Label("User not found: userID"));
                this.Refresh();
                return;
            }

            // Set before displayAddressBook, which reads it to choose the per-user manager.
            this._currentUserID = userID;
            displayAddressBook();
        }
        #endregion
    }
}
