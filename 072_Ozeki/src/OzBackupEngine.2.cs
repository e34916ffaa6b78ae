/*
 * Writes a set of registered, named objects into one backup file and reads them back, each record
 * being a length prefix followed by raw bytes. Backup walks the registrations in the order they
 * were added and writes a name record and then a data record for each one. Restore reads those
 * name/data pairs until it reaches a zero-length name or a read fails. For each name it finds the
 * registered handler, lets that handler rebuild the object from the data, and raises OnItemLoaded.
 * OzBackupObject sets the data layout as a type-name record plus a payload record, and
 * OzBackupItemManager stores a whole collection as a count followed by such records. Restore only
 * recognises names that were passed to Add beforehand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Ozeki
{
    internal class OzBackupEngine
    {
        /// <summary>
        /// ToBackup keeps the registration order, which fixes the record order in the file.
        /// ToBackupAsDict gives lookup by name during restore and detects duplicates. Add is the
        /// only method that fills them, and it updates both together.
        /// </summary>
        List<KeyValuePair<string, IOzBackup>> ToBackup = new List<KeyValuePair<string, IOzBackup>>();
        Dictionary<string, IOzBackup> ToBackupAsDict = new Dictionary<string, IOzBackup>();

        /// <summary>
        /// Returns false only when opening the file throws. readData always returns true, so a file
        /// with unknown or unreadable items still gives true, and the result for each item is
        /// reported in errorMessage.
        /// </summary>
        public bool Restore(string fileName, out string errorMessage)
        {
            try
            {
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    var restoreResult = readData(fs, out errorMessage);
                    if(!restoreResult) { return false; }
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        private bool readData(FileStream fs, out string errorMessage)
        {
            var statusSB = new StringBuilder();

            // The loop stops when readItem returns false, either at a zero-length name, which
            // marks the end, or on any exception while reading.
            while (true)
            {
                var readResult = readItem(fs, out string name, out byte[] dataBytes);
                if (!readResult) { break; }
                if (string.IsNullOrEmpty(name)) { continue; }
                // This status line is written before the lookup, so a record with an unregistered
                // name still shows up in the report even though nothing loads it.
                statusSB.AppendLine(name + ": " + dataBytes.Length + " bytes found");
                try
                {
                    var findItemResult = findCurrentItem(name, out IOzBackup backupItem, out string findStatusMessage);
                    // Names that were never registered are skipped, and findStatusMessage is
                    // discarded. The stream is already past this record, so reading carries on
                    // with the next one.
                    if (!findItemResult) { continue; }

                    // The registered handler builds the object. For an OzBackupItemManager this
                    // also clears and refills the live collection.
                    var item = backupItem.FromBytes(dataBytes);
                    CallOnItemLoaded(name, item);
                }
                catch (Exception ex)
                {
                    // A failing FromBytes is only noted in the status. The loop continues because
                    // readItem has already consumed the whole record.
                    var message = "Could not read backup object. " + ex.Message;
                    statusSB.AppendLine(name + ": " + message);
                }
            }

            errorMessage = statusSB.ToString();
            return true;
        }

        /// <summary>
        /// Reads one pair: a four-byte name length, the UTF-8 name, a four-byte data length, and
        /// the data. It returns false to signal the end, when the name length is zero or when
        /// anything throws, for example a negative length given to the array.
        /// </summary>
        private bool readItem(FileStream fs, out string name, out byte[] dataBytes)
		{
			try
			{
				var itemNameLengthBytes = new byte[4];
				fs.Read(itemNameLengthBytes, 0, 4);
				var itemNameLength = CyneTraStrings.BytesToInt(itemNameLengthBytes);
				if(itemNameLength == 0)
				{
					name = null;
					dataBytes = null;
					return false;
				}

				var itemNameBytes = new byte[itemNameLength];
				fs.Read(itemNameBytes, 0, itemNameLength);
				name = Encoding.UTF8.GetString(itemNameBytes);

				var itemBytesLengthBytes = new byte[4];
				fs.Read(itemBytesLengthBytes, 0, 4);
				var itemBytesLength = CyneTraStrings.BytesToInt(itemBytesLengthBytes);
				dataBytes = new byte[itemBytesLength];
				fs.Read(dataBytes, 0, itemBytesLength);

				return true;
			}
			catch
			{
				name = null;
				dataBytes = null;
				return false;
			}
		}

		bool findCurrentItem(string name, out IOzBackup backupObject, out string errorMessage)
		{
			if (!ToBackupAsDict.ContainsKey(name))
			{
				errorMessage = "Could not find item: " + name;
				backupObject = null;
				return false;
			}

            backupObject = ToBackupAsDict[name];
            errorMessage = null;
            return true;
        }

        public event EventHandler<OzEventArgs<string, object>> OnItemLoaded;
        private void CallOnItemLoaded(string itemName, object item)
        {
            // Exceptions from subscribers are swallowed, so a failing handler cannot stop the
            // restore loop.
            try
            {
                OnItemLoaded.Raise(this, new OzEventArgs<string, object>(itemName, item));
            }
            catch {; }
        }

        /// <summary>
        /// Creates the target directory if needed, and FileMode.Create truncates any existing file.
        /// Returns true whenever the file could be written, even if single items failed; those
        /// failures are listed in statusMessage.
        /// </summary>
        public bool Backup(string fileName, out string statusMessage)
        {
            try
            {
                ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(fileName));
                using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    writeBackup(fs, out statusMessage);
                    fs.Flush();
                }

                return true;
            }
            catch (Exception ex)
            {
                statusMessage = ex.Message;
                return false;
            }
        }

        private void writeBackup(FileStream fs, out string statusMessage)
		{
			var statusSB = new StringBuilder();

			// Each entry must produce a name record followed by a data record, because readItem
			// always reads them as a pair.
			foreach (var toBackup in ToBackup)
            {
                statusSB.Append(toBackup.Key + ": ");
                try
                {
                    writeItemName(fs, toBackup.Key);
                }
                catch (Exception ex)
				{
					statusSB.AppendLine("Error writing name. " + ex.Message);
					continue;
				}

                try
				{
					writeItemData(fs, toBackup.Value.ToBytes());
				} 
				catch(Exception ex)
				{
                    // When ToBytes throws, an empty data record is still written so that the name
                    // keeps a partner and the records that follow stay aligned. On restore, that
                    // item's FromBytes then receives zero bytes.
                    try 
                    { writeItemData(fs, new byte[0]); } 
                    catch {; }
                    statusSB.AppendLine("Error writing data. " + ex.Message);
					continue;
				}

				statusSB.AppendLine(" Backed up");
			}

            statusMessage = statusSB.ToString();
        }

        void writeItemName(FileStream fs, string name)
		{
			var nameBytes = Encoding.UTF8.GetBytes(name);
			writeItem(fs, nameBytes);
		}

        void writeItemData(FileStream fs, byte[] dataBytes)
		{
			writeItem(fs, dataBytes);
		}

		/// <summary>
		/// Shared record writer: the length prefix from IntToBytes, then the bytes themselves. For
		/// a name "ab" it writes the prefix for 2 and then 2 bytes, which readItem decodes with
		/// BytesToInt.
		/// </summary>
		void writeItem(FileStream fs, byte[] dataBytes)
		{
			var lengthBytes = CyneTraStrings.IntToBytes(dataBytes.Length);
			fs.Write(lengthBytes, 0, lengthBytes.Length);
			fs.Write(dataBytes, 0, dataBytes.Length);
		}

        /// <summary>
        /// A duplicate name is ignored, so the first registration keeps both its object and its
        /// position in the file.
        /// </summary>
        public void Add(string name, IOzBackup obj)
		{
            if (ToBackupAsDict.ContainsKey(name)){ return; }
            ToBackup.Add(new KeyValuePair<string, IOzBackup>(name, obj));
			ToBackupAsDict.Add(name, obj);
		}
	}

    /// <summary>
    /// Backs up a whole item manager, with Item holding the manager. Each managed item is stored as
    /// a typed record, using the layout from OzBackupObject.
    /// </summary>
    public class OzBackupItemManager : OzBackupObject
    {
		public OzItemManager ItemManager
		{
			get
			{
                return (OzItemManager)Item;
			}
		}

        public OzBackupItemManager(object item)
            : base(item)
        {; }

        /// <summary>
        /// The layout is a count followed by the record of each item. Items whose record comes back
        /// null because serialization failed are neither stored nor counted, so the count always
        /// matches the records. With 3 items of which one fails, the result is the count 2 followed
        /// by two records.
        /// </summary>
        public override byte[] ToBytes()
        {
            var objs  = GetItems();
            // The extra slot is for the count, which is inserted at the front once the loop knows
            // its value.
            var bytes = new List<byte[]>(objs.Count + 1);
            var count = 0;
            var allBytesCount  = 0;
			foreach (var obj in objs)
			{
				var objBytes  = GetBytesOfItemWithType(obj);
				if(objBytes == null) { continue; }

				count++;
				bytes.Add(objBytes);
				allBytesCount += objBytes.Length;
            }

			var bytesOfCount  = CyneTraStrings.IntToBytes(count);
			bytes.Insert(0, bytesOfCount);
			allBytesCount    += bytesOfCount.Length;

			var result      = new byte[allBytesCount];
			var currentIndex = 0;
            foreach (var oneByte in bytes)
            {
                Buffer.BlockCopy(oneByte, 0, result, currentIndex, oneByte.Length);
                currentIndex += oneByte.Length;
            }

            return result;
        }

        protected virtual List<OzManagedItem> GetItems()
        {
            return ItemManager.GetItems();
        }

        /// <summary>
        /// Empties the manager first, then reads the count and that many typed records. Each record
        /// that deserializes to a non-null value is added through MasterAdd as an Added update.
        /// Records that fail are dropped, and statusMessage is not checked. The return value is the
        /// existing manager, not a new object.
        /// </summary>
        public override object FromBytes(byte[] bytes)
        {
            int offset = 0;
            string statusMessage = null;

            Clear();
            CyneTraStrings.ReadInt(bytes, ref offset, out int itemCount);
            for (int i = 0; i < itemCount; i++)
            {
                var item = ReadItem(bytes, ref offset);
                if (item != null)
                {
                    var managedItem = item as OzManagedItem;
                    ItemManager.MasterAdd(managedItem, OzUpdateEventType.Added, out statusMessage);
                }
            }

            return ItemManager;
        }

        protected virtual void Clear()
        {
            ItemManager.Clear();
        }
    }

	/// <summary>
	/// Narrows backup and restore to the items that match _expression. Items outside the filter are
	/// neither written nor removed.
	/// </summary>
	public class OzBackupItemManager<T> : OzBackupItemManager where T : OzManagedItem, new()
	{
		Expression<Func<T, bool>> _expression;

        public OzItemManager<T> ItemManagerT
        {
            get
            {
                return (OzItemManager<T>)Item;
            }
        }

        public OzBackupItemManager(object item, Expression<Func<T, bool>> expression)
			:base(item)
        {
            _expression = expression;
        }

		protected override List<OzManagedItem> GetItems()
		{
			// The verification flag is switched on only for the length of the query and switched
			// off again before the list is returned.
			ItemManagerT.ConstranctVerificationDisabled = true;
			var queryItems = ItemManagerT.Select().Where(_expression).Query();
			var items = new List<OzManagedItem>(queryItems.Count);
			items.AddRange(queryItems);
			ItemManagerT.ConstranctVerificationDisabled = false;
			return items;
		}

		/// <summary>
		/// Only items matching the expression are removed, so when restoring, the manager's other
		/// items stay in place. Removal errors are swallowed so that the restore can go on adding
		/// items.
		/// </summary>
		protected override void Clear()
        {
			ItemManagerT.ConstranctVerificationDisabled = true;
			var queryItems = ItemManagerT.Select().Where(_expression).Query();
            try { ItemManagerT.Remove(queryItems, true); } catch {; }
			ItemManagerT.ConstranctVerificationDisabled = false;
		}
    }

	/// <summary>
	/// Default handler for a single object. ToBytes stores Item as a typed record, and FromBytes
	/// replaces Item with whatever it reads back, which may be null.
	/// </summary>
	public class OzBackupObject : IOzBackup
	{
		public object Item;

		public OzBackupObject(object item)
        {
            Item = item;
        }

        public virtual byte[] ToBytes()
        {
            return GetBytesOfItemWithType(Item);
        }

		/// <summary>
		/// Record layout: the length of the type name, the UTF-8 full type name, the length of the
		/// payload, and the payload. For a 10-byte type name and a 20-byte payload the result holds
		/// two prefixes plus 30 bytes. Any failure returns null, which OzBackupItemManager treats
		/// as "skip this item".
		/// </summary>
		protected byte[] GetBytesOfItemWithType(object item)
        {
            try
            {
                var itemType			   = item.GetType().FullName;
                var itemTypeBytes		   = Encoding.UTF8.GetBytes(itemType);
                var itemTypeLength		   = CyneTraStrings.IntToBytes(itemTypeBytes.Length);
                var bytes				   = getBytesOfItem(item);
                var readBytesLength		   = CyneTraStrings.IntToBytes(bytes.Length);

                var offset				   = 0;
                var dataToWrite			   = new byte[itemTypeLength.Length + itemTypeBytes.Length + readBytesLength.Length + bytes.Length];
                Buffer.BlockCopy(itemTypeLength, 0, dataToWrite, offset, itemTypeLength.Length);
                offset += itemTypeLength.Length;
                Buffer.BlockCopy(itemTypeBytes, 0, dataToWrite, offset, itemTypeBytes.Length);
                offset += itemTypeBytes.Length;
                Buffer.BlockCopy(readBytesLength, 0, dataToWrite, offset, readBytesLength.Length);
                offset += readBytesLength.Length;
                Buffer.BlockCopy(bytes, 0, dataToWrite, offset, bytes.Length);
                return dataToWrite;
            }
            catch
            {
                return null;
            }
        }

        byte[] getBytesOfItem(object item)
        {
            // Objects that implement IOzBackup produce their own payload. This matches
            // getItemFromBytes, which looks for a FromBytes method on that type when reading.
            var xItem = item as IOzBackup;
            if (xItem != null)
            {
                return xItem.ToBytes();
            }
            else
            {
                return OzSerialize.Serialize_Env_ToBytes(item, false, null);
            }
        }

        public virtual object FromBytes(byte[] bytes)
        {
            var offset = 0;
            Item = ReadItem(bytes, ref offset);
            return Item;
        }

        /// <summary>
        /// Mirrors GetBytesOfItemWithType. It moves offset past the whole record so that the caller
        /// can read the next record from the same buffer, as OzBackupItemManager.FromBytes does in
        /// its loop.
        /// </summary>
        protected object ReadItem(byte[] bytes, ref int offset)
        {
            CyneTraStrings.ReadInt(bytes, ref offset, out int itemTypeLength);
            var itemTypeBytes = new byte[itemTypeLength];
            Buffer.BlockCopy(bytes, offset, itemTypeBytes, 0, itemTypeLength);
            offset += itemTypeLength;
            var itemType = Encoding.UTF8.GetString(itemTypeBytes);

            CyneTraStrings.ReadInt(bytes, ref offset, out int readBytesLength);
            var dataBytes = new byte[readBytesLength];
            Buffer.BlockCopy(bytes, offset, dataBytes, 0, readBytesLength);
            offset += readBytesLength;

            return getItemFromBytes(itemType, dataBytes);
        }

        /// <summary>
        /// Resolves the stored type name. If the type has a public method named FromBytes, that
        /// method gets the payload: called statically with no target, otherwise on a new instance,
        /// and non-public constructors are allowed. Without such a method, OzSerialize rebuilds the
        /// object. Any exception gives null, including an ambiguous match when FromBytes is
        /// overloaded.
        /// </summary>
        object getItemFromBytes(string typeName, byte[] dataBytes)
        {
            try
            {
                var type = OzReflection.GetTypeExCached(typeName);
                var fromBytesMethod = type.GetMethod("FromBytes");
                if (fromBytesMethod != null)
                {
                    var parameters = new object[] { dataBytes };
                    var target = fromBytesMethod.IsStatic ? null : Activator.CreateInstance(type, true);
                    var item = fromBytesMethod.Invoke(target, parameters);
                    return item;
                }

                var item2 = OzSerialize.Deserialize_Env_FromBytes(dataBytes, false, null, out string deserializeErrorMessage);
                return item2;
            }
            catch
            {
                return null;
            }
        }
    }
}
