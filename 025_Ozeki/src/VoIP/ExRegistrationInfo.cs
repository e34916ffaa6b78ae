/*
 * Extension methods that record registration state and expiry on a RegInfo.
 */
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using System;

namespace Ozeki.VoIP
{
    public static class ExRegistrationInfo
    {
        public static void UpdateRegState(this RegInfo regInfo, RegState state)
        {
            regInfo.State = state;
        }

        public static void UpdateExpires(this RegInfo regInfo, int value)
        {
            // Zero or negative values are ignored, leaving Expires and LastRegisterDate unchanged.
            if (value > 0)
            {
                regInfo.Expires = value;
                regInfo.LastRegisterDate = DateTime.Now;
            }
        }

    }
}
