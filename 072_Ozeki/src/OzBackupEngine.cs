/*
 * Saves named objects to one binary file and restores them. Backup writes each registered object
 * as a length-prefixed UTF-8 name followed by a length-prefixed data block. Restore reads the
 * blocks back, looks up the registered handler by name, converts the bytes and raises OnItemLoaded
 * so a listener can apply the result. OzBackupObject tags each payload with its type name so it
 * can be rebuilt by reflection. OzBackupItemManager packs a count plus one such record per managed
 * item, and refills the manager on restore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace Ozeki
{
    class OzBackupEngine
    {
        /// <summary>
        /// Keeps registration order, so the file lists items in the order they were added.
        /// </summary>
        List<KeyValuePair<string, IOzBackup>> ToBackup;
        /// <summary>
        /// Holds the same entries keyed by name; Add uses it to reject duplicates and restore uses
        /// it to find an item's handler.
        /// </summary>
        Dictionary<string, IOzBackup> ToBackupAsDict;

        #region Restore
        /// <summary>
        /// Returns false only when opening or reading the file throws. Per-item problems are
        /// reported in errorMessage while the result stays true.
        /// </summary>
        public bool Restore(string fileName, out string errorMessage)
        {
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    if (!readData(fs, out errorMessage))
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Reads records until readItem reports the end, then returns a report with one size line
        /// per named record and an extra line for each record that failed to convert. Records with
        /// an empty name are skipped, and names not registered with Add are passed over without an
        /// extra line.
        /// </summary>
        private bool readData(FileStream fs, out string errorMessage)
        {
            StringBuilder sb = new StringBuilder();

            while (true)
            {
                string itemName;
                byte[] dataBinary;
                if (!readItem(fs, out itemName, out dataBinary))
                    break;

                if (!String.IsNullOrEmpty(itemName))
                {
                    sb.AppendLine(itemName + ": " + dataBinary.Length + " bytes found");
                    try
                    {
                        IOzBackup backupItem;
                        string localErrorMessage;
                        if (!findCurrentItem(itemName, out backupItem, out localErrorMessage))
                        {
                            continue;
                        }
                        // The registered handler turns the bytes into an object. An exception from
                        // it is written to the report, and the loop goes on to the next record.
                        object item = backupItem.FromBytes(dataBinary);
                        CallOnItemLoaded(itemName, item);
                    }
                    catch (Exception ex)
                    {
                        string localErrorMessage = "Could not read backup object. " + ex.Message;
                        sb.AppendLine(itemName + ": " + localErrorMessage);
                    }
                }
            }
            errorMessage = sb.ToString();
            return true;
        }

        /// <summary>
        /// Reads one record: a 4-byte name length, the UTF-8 name, a 4-byte data length and the
        /// data. A name length of zero marks the end, and so does any exception; both return false
        /// with null outputs.
        /// </summary>
        private bool readItem(FileStream fs, out string name, out byte[] dataBytes)
        {
            try
            {
                byte[] lenBytes = new byte[4];
                fs.Read(lenBytes, 0, 4);
                int len = CyneTraStrings.BytesToInt(lenBytes);
                if (len == 0)
                {
                    name = null;
                    dataBytes = null;
                    return false;
                }
                byte[] nameBuffer = new byte[len];
                fs.Read(nameBuffer, 0, len);
                name = Encoding.UTF8.GetString(nameBuffer);

                byte[] lenBytes2 = new byte[4];
                fs.Read(lenBytes2, 0, 4);
                int len2 = CyneTraStrings.BytesToInt(lenBytes2);
                dataBytes = new byte[len2];
                fs.Read(dataBytes, 0, len2);

                return true;
            }
            catch
            {
                name = null;
                dataBytes = null;
                return false;
            }
        }

        private bool findCurrentItem(string name, out IOzBackup backupObject, out string errorMessage)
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
        /// <summary>
        /// Exceptions from listeners are swallowed, so one failing handler does not stop later
        /// records from being restored.
        /// </summary>
        private void CallOnItemLoaded(string itemName, object item)
        {
            try
            {
                OnItemLoaded.Raise(this, new OzEventArgs<string, object>(itemName, item));
            }
            catch
            {
            }
        }
        #endregion

        #region Backup

        /// <summary>
        /// Creates the target folder first, then overwrites any existing file. Returns false only
        /// if that setup or the stream throws; items that fail inside writeBackup are listed in
        /// statusMessage while the result stays true.
        /// </summary>
        public bool Backup(string fileName, out string statusMessage)
        {
            try
            {
                ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(fileName));

                using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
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

        /// <summary>
        /// Writes the items in registration order and builds one status line per item, such as the
        /// key followed by Backed up, or by the error text.
        /// </summary>
        private void writeBackup(FileStream fs, out string statusMessage)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in ToBackup)
            {
                sb.Append(item.Key + ": ");
                try
                {
                    writeItemName(fs, item.Key);
                }
                catch (Exception ex)
                {
                    sb.AppendLine("Error writing name. " + ex.Message);
                    // If the name could not be written, no data follows it, so the whole item is
                    // left out of the file.
                    continue;
                }
                try
                {
                    writeItemData(fs, item.Value.ToBytes());
                }
                catch (Exception ex)
                {
                    try
                    {
                        // When ToBytes throws after the name is already written, an empty data
                        // block still follows. This gives the name a matching data length, so the
                        // next record starts where readItem expects it.
                        writeItemData(fs, new byte[0]);
                    }
                    catch
                    {
                    }

                    sb.AppendLine("Error writing data. " + ex.Message);
                    continue;
                }
                sb.AppendLine(" Backed up");
            }

            statusMessage = sb.ToString();
        }

        private void writeItemName(FileStream fs, string name)
        {
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            writeItem(fs, nameBytes);
        }
        private void writeItemData(FileStream fs, byte[] dataBytes)
        {
            writeItem(fs, dataBytes);
        }
        /// <summary>
        /// Each block is its length from CyneTraStrings.IntToBytes followed by the bytes. readItem
        /// reads lengths back as 4 bytes, so the two formats must stay in step.
        /// </summary>
        private void writeItem(FileStream fs, byte[] dataBytes)
        {
            byte[] lenBytes = CyneTraStrings.IntToBytes(dataBytes.Length);
            fs.Write(lenBytes, 0, lenBytes.Length);
            fs.Write(dataBytes, 0, dataBytes.Length);
        }
        #endregion

        public OzBackupEngine()
        {
            ToBackup = new List<KeyValuePair<string, IOzBackup>>();
            ToBackupAsDict = new Dictionary<string, IOzBackup>();
        }

        /// <summary>
        /// A name that is already registered is ignored, so the first object added under a name is
        /// the one backed up and restored.
        /// </summary>
        public void Add(string name, IOzBackup obj)
        {
            if (ToBackupAsDict.ContainsKey(name))
                return;
            ToBackup.Add(new KeyValuePair<string, IOzBackup>(name, obj));
            ToBackupAsDict.Add(name, obj);
        }
    }

    /// <summary>
    /// Backs up every item of an OzItemManager as one blob. On restore it clears the manager and
    /// adds the items back.
    /// </summary>
    public class OzBackupItemManager: OzBackupObject
    {
        public OzItemManager ItemManager { get { return (OzItemManager)Item; } }
        public OzBackupItemManager(object item) : base(item)
        {
        }
        /// <summary>
        /// Layout: the item count, then one type-tagged record per item. Items whose record comes
        /// back null are left out and not counted; with three items and one failure, the count is
        /// 2, followed by two records. All parts are collected first, then copied once into an
        /// array sized by their summed lengths.
        /// </summary>
        public override byte[] ToBytes()
        {
            var items = GetItems();

            List<byte[]> byteList = new List<byte[]>(items.Count + 1);
            UInt32 lenOfBinary = 0;

            int count = 0;
            foreach (var item in items)
            {
                byte[] serialized = GetBytesOfItemWithType(item);
                if (serialized != null)
                {
                    count++;
                    byteList.Add(serialized);
                    lenOfBinary += (uint)serialized.Length;
                }
            }

            // Insert the count at the start
            var countBytes = CyneTraStrings.IntToBytes(count);
            byteList.Insert(0, countBytes);
            lenOfBinary += (uint)countBytes.Length;

            // Create the new array and copy each item's array
            var final = new byte[lenOfBinary];
            int offset = 0;
            foreach (byte[] serialized in byteList)
            {
                System.Buffer.BlockCopy(serialized, 0, final, offset, serialized.Length);
                offset += serialized.Length;
            }

            return final;
        }

        protected virtual List<OzManagedItem> GetItems()
        {
            return ItemManager.GetItems();
        }


        /// <summary>
        /// Clears the manager before adding, so a restore replaces the items instead of merging
        /// them. ReadItem moves the offset past each record even when it returns null, so a record
        /// that cannot be rebuilt is skipped without throwing off the next one.
        /// </summary>
        public override object FromBytes(byte[] bytes)
        {
            int offset = 0;
            string constraintName;

            Clear();
            int count;
            CyneTraStrings.ReadInt(bytes, ref offset, out count);
            for (int i = 0; i < count; i++)
            {
                var obj = ReadItem(bytes, ref offset);
                if (obj != null)
                {
                    OzManagedItem item = obj as OzManagedItem;
                    ItemManager.MasterAdd(item, OzUpdateEventType.Undefined, out constraintName);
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
    /// Limits backup and restore to the items that match the expression. GetItems exports only
    /// those items, and Clear removes only those before a restore, so other items stay in the
    /// manager.
    /// </summary>
    public class OzBackupItemManager<T> : OzBackupItemManager where T : OzManagedItem, new()
    {
        private Expression<Func<T, bool>> _expression;

        public OzItemManager<T> ItemManagerT { get { return (OzItemManager<T>)Item; } }
        public OzBackupItemManager(object item, Expression<Func<T, bool>> expression) : base(item)
        {
            _expression = expression;
        }

        protected override List<OzManagedItem> GetItems()
        {
            ItemManagerT.ConstranctVerificationDisabled = true;
            var items = ItemManagerT.Select().Where(_expression).Query();
            List<OzManagedItem> list = new List<OzManagedItem>(items.Count);
            list.AddRange(items);
            ItemManagerT.ConstranctVerificationDisabled = false;
            return list;
        }

        protected override void Clear()
        {
            ItemManagerT.ConstranctVerificationDisabled = true;
            var items = ItemManagerT.Select().Where(_expression).Query();
            // An exception from Remove is swallowed, so constraint verification is still switched
            // back on afterwards.
            try
            {
                ItemManagerT.Remove(items, true);
            }
            catch { }
            ItemManagerT.ConstranctVerificationDisabled = false;
        }
    }

    /// <summary>
    /// Wraps a single object for backup: its bytes form one type-tagged record, and FromBytes
    /// replaces Item with the object read back.
    /// </summary>
    public class OzBackupObject: IOzBackup
    {
        public object Item;
        public OzBackupObject(object item)
        {
            this.Item = item;
        }

        public virtual byte[] ToBytes()
        {
            return GetBytesOfItemWithType(Item);
        }

        /// <summary>
        /// Record layout: the length of the UTF-8 full type name, the name itself, the payload
        /// length, then the payload. For a type named A.B with a 10-byte payload, the record holds
        /// the two length fields plus 3 and 10 bytes. Any exception, including one from a null
        /// item, yields null, which callers treat as a skipped item.
        /// </summary>
        protected byte[] GetBytesOfItemWithType(object item)
        {
            try
            {
                string type = item.GetType().FullName;
                byte[] typeBytes = Encoding.UTF8.GetBytes(type);
                byte[] typeBytesLenBytes = CyneTraStrings.IntToBytes(typeBytes.Length);
                var itemBytes = getBytesOfItem(item);
                var itemBytesLenBytes = CyneTraStrings.IntToBytes(itemBytes.Length);

                int offset = 0;
                byte[] final = new byte[typeBytesLenBytes.Length + typeBytes.Length + itemBytesLenBytes.Length + itemBytes.Length];
                System.Buffer.BlockCopy(typeBytesLenBytes, 0, final, offset, typeBytesLenBytes.Length);
                offset += typeBytesLenBytes.Length;
                System.Buffer.BlockCopy(typeBytes, 0, final, offset, typeBytes.Length);
                offset += typeBytes.Length;
                System.Buffer.BlockCopy(itemBytesLenBytes, 0, final, offset, itemBytesLenBytes.Length);
                offset += itemBytesLenBytes.Length;
                System.Buffer.BlockCopy(itemBytes, 0, final, offset, itemBytes.Length);

                return final;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Objects that implement IOzBackup serialize themselves, so nested backup objects and item
        /// managers write their own layouts; everything else goes through OzSerialize.
        /// </summary>
        private byte[] getBytesOfItem(object item)
        {
            if (item is IOzBackup)
                return ((IOzBackup)item).ToBytes();
            return OzSerialize.Serialize_Env_ToBytes(item);
        }

        public virtual object FromBytes(byte[] bytes)
        {
            int offset = 0;
            Item = ReadItem(bytes, ref offset);
            return Item;
        }

        /// <summary>
        /// Reverses GetBytesOfItemWithType. It moves offset past both fields before converting, so
        /// the caller's position stays correct even when the object cannot be rebuilt.
        /// </summary>
        protected object ReadItem(byte[] bytes, ref int offset)
        {
            int typeLen;
            CyneTraStrings.ReadInt(bytes, ref offset, out typeLen);
            byte[] typeBytes = new byte[typeLen];
            System.Buffer.BlockCopy(bytes, offset, typeBytes, 0, typeLen);
            offset += typeLen;
            string type = Encoding.UTF8.GetString(typeBytes);

            int itemLen;
            CyneTraStrings.ReadInt(bytes, ref offset, out itemLen);
            byte[] itemBytes = new byte[itemLen];
            System.Buffer.BlockCopy(bytes, offset, itemBytes, 0, itemLen);
            offset += itemLen;

            return getItemFromBytes(type, itemBytes);
        }

        /// <summary>
        /// Resolves the recorded type name. If the type has a public method named FromBytes, that
        /// method is invoked; it runs on a new instance made with the parameterless constructor
        /// unless it is static. Otherwise the bytes go to OzSerialize. Any failure returns null.
        /// </summary>
        private object getItemFromBytes(string typeName, byte[] dataBytes)
        {
            try
            {
                var type = OzReflection.GetTypeExCached(typeName);
                var method = type.GetMethod("FromBytes");
                if (method != null)
                    return method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), new object[] { dataBytes });
                
                string errorMessage;
                return OzSerialize.Deserialize_Env_FromBytes(dataBytes, false, null, out errorMessage);
            }
            catch
            {
                return null;
            }
        }
    }
}
