using System;
namespace Ozeki
{
    /// <summary>
    /// Event data for a type choice; Request stays null when the single-argument constructor is
    /// used.
    /// </summary>
    public class OzTypeArgs : EventArgs
    {

        public OzHttpRequestParams? Request;

        /// <summary>
        /// Stores the type linked and passed with this event
        /// </summary>
        public Type T;

        /// <summary>
        /// GPC Event Args for event on new entity type selected in selection control
        /// </summary>
        /// <param name="t"></param>
        public OzTypeArgs(Type t)
        {
            T = t;
        }

        /// <summary>
        /// GPC Event Args for event on new entity type selected in selection control
        /// </summary>
        /// <param name="t"></param>
        public OzTypeArgs(OzHttpRequestParams request, Type t)
        {
            T = t;
            Request = request;
        }
    }
}
