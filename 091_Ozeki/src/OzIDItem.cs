/*
 * Gives each item a string ID that is created lazily. Reading ID when none is set calls
 * DoCreateNewID, which by default returns a new GUID string, and stores the result. SetID and
 * GetID are virtual so derived items can hook in. CreateNewID drops the current ID and makes a
 * fresh one.
 */
using System;
using System.Runtime.Serialization;
namespace Ozeki
{
    /// <summary>
    /// Unlike in F1, in F2 items can have custom ID.<br />
    /// Because of that all items in F2 has a unique ID attribute.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzIDItem", Namespace = "Ozeki")]
    public class OzIDItem : OzItem, IOzID
    {
        public const string SQLIDColumn = "id";
  
        [OzA_NiceTypeName("Id")] [OzA_Export("Id", 0)]
        [DataMember(Name = "Id")]
        [OzA_SQLPrimaryColumn(SQLIDColumn)]
        public virtual string ID
        {
            get { return GetID(); }
            set { SetID(value); }
        }

        private string _id;

        protected virtual void SetID(string value)
        {
            _id = value;
        }

        protected virtual string GetID()
        {
            if (_id == null)
            {
                CreateID();
            }

            return _id;
        }

        protected virtual string DoCreateNewID()
        {
            return Guid.NewGuid().ToString();
        }

        private string CreateID()
        {
            if (_id != null)
            {
                return _id;
            }

            // The ID is checked again under the lock, so two threads reading a new item's ID at
            // the same moment get the same value.
            lock (this)
            {
                if (_id != null)
                {
                    return _id;
                }

                _id = DoCreateNewID();
                return _id;
            }
        }

        public string CreateNewID()
        {
            // Clearing the ID first makes CreateID skip its early return.
            _id = null;
            return CreateID();
        }
    }
}
