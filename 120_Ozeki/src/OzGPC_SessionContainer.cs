/*
 * A generic container that builds each session's component as a T, passing InitParam to T's
 * constructor through Activator. Its CreateGPC override wraps the typed factory, so a constructor
 * error becomes a false result carrying the type name and message, which the base class shows as a
 * label.
 */
using System;
using System.Timers;

namespace Ozeki
{
    public class OzGPC_SessionContainer<T>: OzGPC_SessionContainer where T:OzGPC
    {
        /// <summary>
        /// Defaults to session-based mode, with one instance per session.
        /// </summary>
        public OzGPC_SessionContainer() : this(OzSessionType.SessionBased) { }

        public OzGPC_SessionContainer(OzSessionType operationMode) : base(operationMode)
        {
        }

        public OzGPC_SessionContainer(OzSessionType operationMode,params object[] initParam) : base(operationMode)
        {
            InitParam = initParam;
        }



        protected override bool CreateGPC(OzHttpRequestParamsBasic request,out OzGPC gpc, out string errorMessage)
        {
            try
            {
                gpc = CreateGPC(request);
                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                gpc = null;
                errorMessage = "Error while creating instance of " + typeof(T).Name + ". " +e.Message;
                return false;
            }
        }

        /// <summary>
        /// The page of a request: a T built with InitParam as the constructor's arguments.
        /// </summary>
        protected virtual OzGPC CreateGPC(OzHttpRequestParamsBasic request)
        {
            return (T) Activator.CreateInstance(typeof(T), InitParam);
        }
    }
}
