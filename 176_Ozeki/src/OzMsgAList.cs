using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An attribute made of attributes: a PDU, a first octet or a user data header. The parts are
    /// kept in the order they were added, and by type name so a part can be looked up by its type.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzMsgAList", Namespace = "Ozeki")]
    public class OzMsgAList : OzMsgA
    {
        /// <summary>
        /// The parts by type name, each list in the order added.
        /// </summary>
        [DataMember]
        public Dictionary<string, List<OzMsgA>> Attr = new Dictionary<string, List<OzMsgA>>();

        [DataMember]
        private List<OzMsgA> _attrs = new List<OzMsgA>();

        /// <summary>
        /// The parts in the order they were added (a copy).
        /// </summary>
        public List<OzMsgA> Attrs
        {
            get { lock (_attrs) return new List<OzMsgA>(_attrs); }
        }

        /// <summary>
        /// Adds a part; subclasses that must note the addition (the user data header sets its
        /// presence flag) override this.
        /// </summary>
        protected virtual OzMsgA myadd(OzMsgA A)
        {
            if (A == null) return null;
            string key = A.GetType().FullName;
            lock (_attrs)
            {
                _attrs.Add(A);
                List<OzMsgA> list;
                if (!Attr.TryGetValue(key, out list)) Attr[key] = list = new List<OzMsgA>();
                list.Add(A);
            }
            return A;
        }

        public OzMsgA AddAttr(OzMsgA A)
        {
            return myadd(A);
        }

        public T AddAttr<T>() where T : OzMsgA, new()
        {
            return (T)myadd(new T());
        }

        public T AddAttr<T>(T A) where T : OzMsgA
        {
            return (T)myadd(A);
        }

        /// <summary>
        /// The first part of the given type or of a type derived from it; null when there is none.
        /// </summary>
        public OzMsgA GetAttr(Type type)
        {
            lock (_attrs) return _attrs.FirstOrDefault(a => type.IsInstanceOfType(a));
        }

        public T GetAttr<T>() where T : OzMsgA
        {
            return (T)GetAttr(typeof(T));
        }

        public bool HasAttr(Type type)
        {
            return GetAttr(type) != null;
        }

        /// <summary>
        /// All parts of the given type or of types derived from it, in the order added.
        /// </summary>
        public List<OzMsgA> GetAttrs(Type type)
        {
            lock (_attrs) return _attrs.Where(a => type.IsInstanceOfType(a)).ToList();
        }

        public List<T> GetAttrs<T>() where T : OzMsgA
        {
            lock (_attrs) return _attrs.OfType<T>().ToList();
        }
    }
}
