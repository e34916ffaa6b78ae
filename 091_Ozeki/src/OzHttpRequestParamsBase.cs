namespace Ozeki
{
    public class OzHttpRequestParamsBase : OzHttpRequestParamsBasic
    {
        List<OzGPC> _parents;

        public OzHttpRequestParamsBase()
            : base()
        {
            _parents = new();
        }

        public OzHttpRequestParamsBase(IOzHttpListenerContext context, OzGPC caller, OzHttpSession session, Dictionary<string, string> requestParamList)
            : base(context, session, requestParamList)
        {
            _parents = new();
            AddParent(caller);
        }

        /// <summary>
        /// Returns the most recently added caller and throws when no parent has been added.
        /// </summary>
        public OzGPC Parent
        {
            get
            {
                return _parents[_parents.Count - 1];
            }
        }

        private List<OzGPC> Parents
        {
            get
            {
                return _parents;
            }
        }

        /// <summary>
        /// Null is ignored, so the constructor's caller may be null.
        /// </summary>
        public void AddParent(OzGPC ozgpc)
        {
            if (ozgpc == null)
            {
                return;
            }

            _parents.Add(ozgpc);
        }

        public void RemoveParent(OzGPC ozgpc)
        {
            // Removes the first occurrence, which is not necessarily the one added last.
            _parents.Remove(ozgpc);
        }

        public OzGPC? GetParent(Type type)
        {
            // Searches newest first, so the innermost matching caller wins.
            for (int i = _parents.Count - 1; i > -1; i--)
            {
                if (type.IsAssignableFrom(_parents[i].GetType()))
                {
                    return _parents[i];
                }
            }

            return null;
        }

        public T? GetParent<T>() where T : OzGPC
        {
            return (T?)GetParent(typeof(T));
        }

        /// <summary>
        /// Abban az esetben, amikor egy OzGTC osztályt kiszolgálva generálódik le az aktuális request, az osztályt kiszolgáló objektum eltárolásra kerül a requestbe mint meghívó (Parent), amely ha másik
        /// OzGTC-t szolgál ki, akkor azon objektum (Parent) elé kerül a megelőző parent objektum. A GetParentOf metódust átadva egy aktuális parent objektumot megadja a szülő parent
        /// objektumot ha az létezik.
        /// </summary>
        public OzGPC? GetParentOf(OzGPC item)
        {
            // If the same item was added twice, only the first occurrence counts. The first parent
            // has no parent of its own.
            int itemIndex = _parents.IndexOf(item);
            if (itemIndex > 0)
            {
                return _parents[itemIndex - 1];
            }
            return null;
        }
    }
}
