/*
 * Logs a SIP phone's registration state only when its text differs from the last one logged, which
 * is kept in prevInfo between calls.
 */
namespace Ozeki.PBX
{
    public partial class OzC_PbxExtension_SipPhone
    {
        /// <summary>Logs the phone's registration (or its end) once per change.</summary>
        void logRegsitrationDetails(VoIP.IExtensionBase sipRegsitration)
        {
            string info = sipRegsitration == null ? "Not registered." : "Registered: " + sipRegsitration;
            if (info == prevInfo)
            {
                return;
            }
            // Stored before logging, so the next call compares against this text.
            prevInfo = info;
            OzLogger.Log(M.LogSource, LogLevel.Information, info);
        }
    }
}
