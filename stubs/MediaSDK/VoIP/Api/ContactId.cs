// The phone call interface the media graph attaches to (the Contact ID handler is in stubs/MediaSDK/ContactId).
using System;
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>A phone call the media graph can be attached to (every call of the PBX is one).</summary>
    public interface IOzPhoneCall : ICall
    {
    }
}
