/*
 * Two admin pages for address books: Page_AddressBook shows the editor of one book chosen by an ID
 * request parameter, and Page_AddressBookManager shows the admin view of the whole manager
 * singleton. Both pages show a message box with the message of a refreshable book's OnRefreshed
 * event. Each page keeps its handlers in step with the books it watches and removes them in
 * Dispose, so the singleton's books do not keep disposed pages alive.
 */
namespace Ozeki;


using System.Linq;

public class Page_AddressBook : OzGPC_List
{
   /// <summary>
   /// Name of the request parameter that carries the book's ID, taken from the entity description
   /// of OzAddressBook.
   /// </summary>
   public string IDKey;
   private OzGPC_Container _containerTitle;
   private OzGPC_Container _containerBody;
   private OzAddressBook _addressbook;
   private OzGPC_MessageBox _popup;
   private OzGPC gwf;

   public Page_AddressBook()
   {
      Orientation = OzListItemType.Vertical;

      IDKey = OzEntityDescription<OzAddressBook>.Get.IDName;

      CSS.Box.Flex = "1";
      CSSUpdate();

      _containerTitle = new OzGPC_Container();
      _containerTitle.Class = string.Empty;
      Add(_containerTitle);

      _containerBody = new OzGPC_Container();
      _containerBody.CSS.Box.Flex = "1";
      _containerBody.CSSUpdate();
      Add(_containerBody, "100%", "auto");
   }

   private void DisposeGWF()
   {
      if (gwf == null)
         return;

      gwf.Dispose();
      gwf = null;
   }

   public override void IndexB(OzHttpRequestParams r)
   {
      // Without the ID parameter, or with an ID the manager does not hold, the page renders as it
      // is.
      if (!r.RequestParamList.ContainsKey(IDKey))
      {
         base.IndexB(r);
         return;
      }

      var id = OzHttpUtility.HtmlDecode(r.RequestParamList[IDKey]);
      if (!OzAddressbookManager.Instance.ContainsKey(id))
      {
         base.IndexB(r);
         return;
      }

      // The handler is taken off the previous book before the field is replaced; otherwise the old
      // book could still raise popups on this page.
      UnsubscribeAddressbook();

      _addressbook = OzAddressbookManager.Instance[id];

      DisposeGWF();
      gwf = _addressbook.Admin();
      // Only an admin view of type OzGPC_GWF<OzContactDialer> replaces the body and title; any
      // other view leaves the earlier content shown.
      if (gwf is OzGPC_GWF<OzContactDialer>)
      {
         // The popup is created only for refreshable books, and the handler is subscribed only
         // then, so _addressbook_OnUpdated always has a popup to use.
         if (_addressbook.IsRefreshable)
         {
            PopupDispose();
            _popup = new OzGPC_MessageBox("", "", OzMessageBoxType.Ok);
            Add(_popup);
            _addressbook.OnRefreshed += _addressbook_OnUpdated;
         }

         _containerBody.Content = gwf;
         _containerBody.Content.CSS.Box.Height = "100%";
         _containerBody.Content.CSSUpdate();

         var sectionTitle = new OzGPC_SectionTitle("Editing address book: " + _addressbook.Name + " ");
         sectionTitle.Content =
            new OzGPC_Label("In this page you may add or remove contact details, such as phone numbers, email addresses, etc.");

         // The old title is disposed under a lock on itself before the new one takes its place.
         if (_containerTitle.Content != null)
         {
            lock (_containerTitle.Content)
            {
               _containerTitle.Content.Dispose();
               _containerTitle.Content = null;
            }
         }

         _containerTitle.Content = sectionTitle;
      }

      base.IndexB(r);
   }

   private void PopupDispose()
   {
      if (_popup == null)
         return;
      _popup.Dispose();
      _popup = null;
   }

   private void UnsubscribeAddressbook()
   {
      if (_addressbook == null)
         return;

      _addressbook.OnRefreshed -= _addressbook_OnUpdated;
   }

   public override void Dispose()
   {
      if (IsDisposed)
         return;

      // IsDisposed is checked again under the lock, so two concurrent Dispose calls release the
      // handlers and controls only once.
      lock (SYNC)
      {
         if (IsDisposed)
            return;

         UnsubscribeAddressbook();

         PopupDispose();

         DisposeGWF();

         base.Dispose();
      }
   }

   private void _addressbook_OnUpdated(object sender, OzAddressBookRefreshArgs e)
   {
      _popup.Text = e.Message;
      _popup.Show();
   }
}

public class Page_AddressBookManager : OzGPC_List
{
   private OzGPC_MessageBox _popup;

   public Page_AddressBookManager()
   {
      CSS.Box.Width = "100%";
      CSSUpdate();

      var description = OzEntityDescription<OzAddressBook>.Get.Attribute<OzA_Description>();
      var sectionTitle = new OzGPC_SectionTitle(description.DescriptionTitle);
      string content = description.Description;
      sectionTitle.Content = new OzGPC_Label(content);

      OzAddressbookManager.Instance.OnItemCountChanged += Instance_OnItemCountChanged;

      var gwf = OzAddressbookManager.Instance.Admin();
      _popup = new OzGPC_MessageBox("", "", OzMessageBoxType.Ok);
      Add(sectionTitle);
      Add(_popup);
      Add(gwf, "100%", "auto");
   }

   /// <summary>
   /// Runs when books are added or removed. Each current book is unsubscribed and then subscribed,
   /// so a refreshable book ends up with exactly one handler whether or not it had one before.
   /// Removing a handler that was never added does nothing.
   /// </summary>
   private void Instance_OnItemCountChanged(object sender, System.EventArgs e)
   {
      foreach (var ab in OzAddressbookManager.Instance.Select().Query())
      {
         UnsubscribeItem(ab);
         SubscribeItem(ab);
      }
   }

   private void UnsubscribeItem(OzAddressBook addressbook)
   {
      if (addressbook == null)
         return;

      if (addressbook.IsRefreshable)
      {
         addressbook.OnRefreshed -= addressbook_refreshEvent;
      }
   }

   private void SubscribeItem(OzAddressBook addressbook)
   {
      if (addressbook == null)
         return;

      if (addressbook.IsRefreshable)
      {
         addressbook.OnRefreshed += addressbook_refreshEvent;
      }
   }

   void addressbook_refreshEvent(object sender, OzAddressBookRefreshArgs e)
   {
      _popup.Text = e.Message;
      _popup.Show();
   }

   public override void Dispose()
   {
      if (IsDisposed)
         return;

      lock (SYNC)
      {
         if (IsDisposed)
            return;

         // The manager is a singleton that outlives the page, so its event and each book's event
         // are released here.
         OzAddressbookManager.Instance.OnItemCountChanged -= Instance_OnItemCountChanged;
         foreach (var ab in OzAddressbookManager.Instance.Select().Query())
            UnsubscribeItem(ab);

         if (_popup != null)
         {
            _popup.Dispose();
            _popup = null;
         }

         base.Dispose();
      }
   }
}
