using System.Text;

namespace ozRAS
{
    /// <summary>
    /// Text of a RAS error code, as the Remote Access Service gives it.
    /// </summary>
    internal static class rasErrorTranslator
    {
        public static string getRasErrorString(uint errorCode)
        {
            StringBuilder msg = new StringBuilder(512);
            if (Ras.RasGetErrorString(errorCode, msg, msg.Capacity) != 0)
                return "RAS error " + errorCode;
            return msg.ToString();
        }
    }
}
