namespace Ozeki;

using System.Collections.Generic;

using System.Linq;
using System.Linq.Expressions;

public class OzAddressbookManager : OzItemManager<OzAddressBook>
{
   private static readonly object _sync = new object();
   private static OzAddressbookManager _instance;
   private static Dictionary<string, OzAddressbookManager> _managers;

   public override List<byte[]> GetSerializedItemList(Expression<System.Func<OzAddressBook, bool>> whereExpression = null)
   {
      var serializedList = new List<byte[]>();

      List<OzAddressBook> list;
      if (whereExpression != null)
         list = Select().Where(whereExpression).Query();
      else
         list = Select().Query();

      foreach (OzAddressBook adbook in list)
      {
         var ozSerializedAs = OzSerialize.Serialize_Env_ToBytes(new OzExportedAddressbookWithItems(adbook));
         serializedList.Add(ozSerializedAs);
      }

      return serializedList;
   }

   /// <summary>
   /// With clearCurrentList false, imported books are appended to the existing ones and still go
   /// through the unique-name constraint.
   /// </summary>
   public override void SetSerializedItemList(List<byte[]> serializedItems, bool clearCurrentList = true)
   {
      if (serializedItems == null)
         return;

      if (clearCurrentList)
         base.Clear();

      var newList = new List<OzAddressBook>();
      foreach (byte[] serAs in serializedItems)
      {
         string errorCause;
         // Entries that fail to deserialize or are not exported address books with items are skipped.
         var exported = OzSerialize.Deserialize_Env_FromBytes(serAs, false, null, out errorCause) as OzExportedAddressbookWithItems;
         if (exported == null)
            continue;
         var item = exported.ToAddressBook();
         newList.Add(item);
      }

      base.Add(newList);
   }

   /// <summary>
   /// Each book keeps its contacts in a folder of its own (OzAddressBook.MakePersistent), where
   /// they are stored from the time the book is added and loaded again with the book.
   /// </summary>
   public override void CallOnItemsLoaded(IEnumerable<OzAddressBook> items)
   {
      foreach (OzAddressBook adbook in items)
         adbook.MakePersistent(OzAppAddressBook.Instance);

      base.CallOnItemsLoaded(items);
   }

   protected override void CallOnItemAdded(OzAddressBook item)
   {
      item.MakePersistent(OzAppAddressBook.Instance);
      base.CallOnItemAdded(item);
      // A book made from an uploaded file imports it when it is added (OzAddressBookWithAttachment).
      item.CallOnUpdated(OzUpdateEventType.Added);
   }

   /// <summary>
   /// Lazy singleton with double-checked locking, so concurrent first access creates only one
   /// instance.
   /// </summary>
   public static OzAddressbookManager Instance
   {
      get
      {
         if (_instance == null)
         {
            lock (_sync)
            {
               if (_instance == null)
               {
                  _instance = new OzAddressbookManager();
               }
            }
         }

         return _instance;
      }
   }

   private OzAddressbookManager()
   {
      // making singelton by default item manager.
      OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzAddressBook), this, true);

      AddConstraint_UniqueName();

      MakePersistent(OzAppAddressBook.Instance);
   }

   /// <summary>
   /// Returns one manager per user ID, created on first request and cached afterwards.
   /// </summary>
   public static OzAddressbookManager FindOrCreateAddressbookManager(string userId)
   {
      // The dictionary is created, and lookup and insert happen, under the lock so one
      // user never gets two managers.
      lock (_sync)
      {
         if (_managers == null)
            _managers = new Dictionary<string, OzAddressbookManager>();

         if (_managers.ContainsKey(userId))
            return _managers[userId];

         var result = new OzAddressbookManager(userId);
         _managers.Add(userId, result);
         return result;
      }
   }

   public OzAddressbookManager(string userID)
   {
      // The user ID becomes part of a file path, so it is converted to a file name first.
      string cleanUserId = CyneTraStrings.ToFileName(userID);
      var conf = CreatePersistanceFileConfig(
         "AppData", "AddressBook", "User", cleanUserId, "Addressbook", "AddrBook_");
      MakePersistent(conf);
   }
}

public class OzAddressbookSelection : OzItemManagerSelectionForApps<OzAddressBook>
{
   public OzAddressbookSelection(string appName)
      : base(appName, OzAddressbookManager.Instance)
   {
   }
}
