/*
 * Combines a file store and an SQL store. All reads come from the file side, and each write goes
 * to the file side first and is then passed to the SQL side through
 * BackgroundThreadNetwork.RunJobSync. When the store is made persistent, the file loads first.
 * Once loading completes, its items are removed and disposed, the SQL side is made persistent, and
 * every SQL item is copied into the file side. From then on the file side acts as a local copy of
 * the SQL data.
 */
using System;

namespace Ozeki
{
    public class OzPersistenceSQLSynced<T> : OzPersistence<T> where T : OzManagedItem, new()
    {
        OzPersistenceSQL<T> SQLSide;
        OzPersistenceFile<T> FileSide;
        protected override void DoMakePersistent()
        {
            // The handler is subscribed before loading starts, so it is in place whenever the load
            // finishes.
            FileSide.OnLoadCompleted += FileSide_OnLoadCompleted;
            FileSide.MakePersistent();
        }

        private void FileSide_OnLoadCompleted(object sender, EventArgs e)
        {
            // The handler unsubscribes itself, so the replacement from SQL happens only once.
            FileSide.OnLoadCompleted -= FileSide_OnLoadCompleted;

            // Everything loaded from the file is dropped and disposed, because the SQL contents
            // replace it.
            foreach (T item in FileSide.Select().Query())
            {
                FileSide.TryRemove(item);
                item.Dispose();
            }
            SQLSide.MakePersistent();
            foreach (T item in SQLSide.Select().Query())
            {
                // Each SQL item is added under its own ID. The error text from TryAdd is
                // discarded.
                FileSide.TryAdd(item.ID,item, out var error);
            }
        }


        public override bool ContainsKey(string id)
        {
            return FileSide.ContainsKey(id);
        }

        public override OzQuery<T> Select()
        {
            return FileSide.Select();
        }

        public override int IndexOf(T item)
        {
            return FileSide.IndexOf(item);
        }

        public override int Length
        {
            get
            {
                return FileSide.Length;
            }
        }

        public override bool TryGetValue(string key, out T item)
        {
            return FileSide.TryGetValue(key, out item);
        }

        public override bool TryAdd(string id, T item, out string errorMessage)
        {
            // The SQL add is queued only when the file add succeeded.
            bool result = FileSide.TryAdd(id, item, out errorMessage);
            if (result)
            OzFeatureBackground.Instance.BackgroundThreadNetwork.RunJobSync("OzPersistenceSQLSynced/TryAdd", 
            ()=>SQLSide.AddAsync(item));
            return result;
        }

        public override void TryRemove(T item)
        {
            // The ID is captured before the file removal, and the queued SQL delete uses that
            // captured value.
            var id = item.ID;
            FileSide.TryRemove(item);
            OzFeatureBackground.Instance.BackgroundThreadNetwork.RunJobSync("OzPersistenceSQLSynced/TryAdd", ()=>SQLSide.DeleteAsync(id));
        }

        public override bool TryUpdate(string id, T item, out string errorMessage)
        {
            bool result= FileSide.TryUpdate(id, item, out errorMessage);
            // Unlike TryAdd, the SQL update is queued whatever the file result was.
            OzFeatureBackground.Instance.BackgroundThreadNetwork.RunJobSync(
            "OzPersistenceSQLSynced/TryAdd", ()=>SQLSide.UpdateItemAsync(item));
            return result;
        }

        public override bool UpdateID(string oldID, string newID, out string errorMessage)
        {
            var result=FileSide.UpdateID(oldID, newID, out errorMessage);
            // The SQL side's error message is discarded; only the file side's result and message
            // are returned.
            OzFeatureBackground.Instance.BackgroundThreadNetwork.RunJobSync("OzPersistenceSQLSynced/TryAdd",()=>SQLSide.UpdateID(oldID, newID,out var _));
            return result;
        }

        /// <summary>
        /// Both sides receive the same key.
        /// </summary>
        public override void SetSecurityKey(string password)
        {
            FileSide.SetSecurityKey(password);
            SQLSide.SetSecurityKey(password);
        }

        /// <summary>
        /// Neither store is made persistent here; that happens in DoMakePersistent.
        /// </summary>
        public OzPersistenceSQLSynced(OzPersistenceSQL<T> persistanceSQL, OzPersistenceFile<T> persistanceFile)
        {
            SQLSide = persistanceSQL;
            FileSide = persistanceFile;
        }
    }
}
