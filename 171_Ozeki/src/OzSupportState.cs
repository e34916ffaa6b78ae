/*
 * Holds per-conversation state for a host: a step counter and a thread-safe key/value bag.
 * OzSupportResponse bundles the text, HTML, form, messages, files and tags of a reply. For
 * DataContract serialization, the bag is exposed as DataStrings, which turns each value into a
 * JSON string on save and back into an object on load. Each SetData call touches the host and
 * raises OnDataUpdated.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Ozeki.Base;
using Ozeki.P2P;

namespace Ozeki
{
    public class OzSupportResponse
    {
        public string Text;
        public string Html;
        public OzManagedItem Form;
        public OzMessage Msg;
        public OzMessage[] Msgs;
        public string[] Files;
        public Dictionary<string, string> Tags;

        public OzSupportResponse()
        {
            Tags = new Dictionary<string, string>();
        }
    }

    [DataContract(Name = "OzSupportState", Namespace = "Ozeki")]
    public class OzSupportState
    {
        /// <summary>
        /// Not a DataMember, so it is null after deserialization until assigned again.
        /// </summary>
        public OzChatParticipantHost Host;
        [DataMember]
        public int CurrentStep;
        ConcurrentDictionary<string, object> _data;

        // There could be more efficient serialization handling,
        // but basically we are here to enable serialization the simplest way.
        [DataMember]
        Dictionary<string, string> DataStrings { get { return getDataToSave(); } set { setDataToSave(value); } }

        /// <summary>
        /// An entry whose value fails to serialize is skipped without error, so it is missing after
        /// a round trip.
        /// </summary>
        Dictionary<string, string> getDataToSave()
        {
            Dictionary<string, string> toSave = new Dictionary<string, string>();

            foreach (var key in Data.Keys)
            {
                object item;
                if (Data.TryGetValue(key, out item))
                {
                    try
                    {
                        var str = OzSerialize.SerializeJsonEnvToString(item);
                        toSave.Add(key, str);
                    }
                    catch { }
                }
            }
            return toSave;
        }

        /// <summary>
        /// Clears and refills the bag directly rather than through SetData, so loading neither
        /// touches the host nor raises OnDataUpdated. Strings that fail to deserialize are dropped.
        /// </summary>
        void setDataToSave(Dictionary<string, string> value)
        {
            if (Data == null)
                Data = new ConcurrentDictionary<string, object>();
            Data.Clear();

            foreach (var pair in value)
            {
                try
                {
                    var item = OzSerialize.DeserializeJsonEnv(pair.Value);
                    Data.AddOrUpdate(pair.Key, item, (key, oldv) => { return item; });
                }
                catch { }
            }
        }

        /// <summary>
        /// Created lazily because DataContract deserialization skips the constructor.
        /// </summary>
        ConcurrentDictionary<string, object> Data
        {
            get
            {
                if (_data != null)
                    return _data;
                _data = new ConcurrentDictionary<string, object>();
                return _data;
            }
            set { _data = value; }
        }

        public void SetData(string key, object value)
        {
            Data.AddOrUpdate(key, value, (k, oldvalue) => { return value; });
            CallOnDataUpdated(key, value);
        }

        public bool TryGetData(string key, out object foundValue)
        {
            return Data.TryGetValue(key, out foundValue);
        }

        public T GetData<T>(string key)
        {
            return this.GetData<T>(key, default(T));
        }

        /// <summary>
        /// For a missing key, a non-null default is stored via SetData (touching the host and
        /// raising OnDataUpdated) and then returned; a null default is returned without storing.
        /// When T is string, any stored value is returned as its ToString(). Other types are cast
        /// directly, so a boxed int read as long throws.
        /// </summary>
        public T GetData<T>(string key, T defaultValue)
        {
            object value;
            if (!Data.TryGetValue(key, out value))
            {
                if (defaultValue != null)
                {
                    SetData(key, defaultValue);
                    return defaultValue;
                }
                return defaultValue;
            }

            if (typeof(T) == typeof(string))
                return (T)((object)value.ToString());

            return (T)value;
        }

        public void ClearData()
        {
            Data.Clear();
        }

        public event EventHandler<OzEventArgs<string, object>> OnDataUpdated;

        /// <summary>
        /// Touches Host before raising the event, so Host must be set first.
        /// </summary>
        public void CallOnDataUpdated(string key, object val)
        {
            Host.Touch();
            OnDataUpdated.Raise(this, new OzEventArgs<string, object>(key, val));
        }

        public OzSupportState(OzChatParticipantHost host)
        {
            Host = host;
            Data = new ConcurrentDictionary<string, object>();
        }
    }
}
