using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Limitation of the SMS Wall's messages. Without an activated license its default, 0, has
    /// every wall message replaced by the trial notice (OzWallSmsMessageManager.CheckLimitation).
    /// </summary>
    [Serializable]
    [DataContract(Name = nameof(OzLimitationChangeMessage), Namespace = "Ozeki")]
    [OzA_NiceTypeName("CHM")]
    public class OzLimitationChangeMessage : OzLimitation
    {
        public const string GetShortCode = "CHM";

        public override string DefaultValue => "0";

        public override string FullName => "Change Message (CHM)";

        public OzLimitationChangeMessage() : base()
        {
            ShortCode = GetShortCode;
        }
    }
}
