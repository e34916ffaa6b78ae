using Ozeki.PBX;
using Ozeki.VoIP;

namespace Ozeki
{
    /// <summary>
    /// The context of OzML commands run on a call: the call, the API extension that started it
    /// (if any) and the call's session.
    /// </summary>
    public class OzApi_ContextPbx : OzApi_Context
    {
        public IPBXCall Call { get; private set; }
        public string ApiExtensionId { get; private set; }

        public OzApi_ContextPbx(IPBXCall call, string apiExtensionId = null)
        {
            Call = call;
            ApiExtensionId = apiExtensionId;
        }

        /// <summary>The session the call belongs to, null without a call or once it ended.</summary>
        public ISession Session
        {
            get
            {
                if (Call == null)
                {
                    return null;
                }
                return OzPbxCallManager.Instance.SessionContainer.GetSession(Call);
            }
        }

        public override string ToString()
        {
            string user = User != null ? User.Name : "";
            if (Call == null)
            {
                return user;
            }
            return user + " [" + Call.CallID + " " + Call.DialInfo + "]";
        }
    }
}
