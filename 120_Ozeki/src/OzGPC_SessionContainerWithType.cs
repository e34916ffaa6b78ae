/*
 * A container whose component type is chosen at run time: T holds a Type, and CreateGPC builds it
 * with InitParam as the constructor arguments. A construction error becomes a false result naming
 * the type; an object that is not an OzGPC comes back as null, so no instance is stored.
 */
using System;

namespace Ozeki
{
    public class OzGPC_SessionContainerWithType : OzGPC_SessionContainer
    {
        public OzGPC_SessionContainerWithType(Type t) : this(t, OzSessionType.SessionBased) { }

        public Type T;

        public OzGPC_SessionContainerWithType(Type t, OzSessionType operationMode) : base(operationMode)
        {
            T = t;
        }

        public OzGPC_SessionContainerWithType(Type t, OzSessionType operationMode, object[] initParam) : base(operationMode)
        {
            T = t;
            InitParam = initParam;
        }

        protected override bool CreateGPC(OzHttpRequestParamsBasic request,out OzGPC gpc, out string errorMessage)
        {
            try
            {
                gpc = Activator.CreateInstance(T, InitParam) as OzGPC;
                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                gpc = null;
                errorMessage = "Error while creating generic instance of " +T.Name + ". " + e.Message;
                return false;
            }
        }
    }
}
