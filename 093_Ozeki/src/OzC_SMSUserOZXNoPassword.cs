/*
 * Variant of the OZX network user that overrides Password only to forward both get and set to the
 * base, so it stores and checks passwords just like its parent. It reuses the parent's
 * constructors, one of them taking the user name.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("OZX user", ShortName = "OZX user")]
    [OzA_Icon("ozx-user-typeicon.svg")]
    [OzA_Description(Description = "This is an SMS user account. This account can be used to provide OZX service to a customer. In order to use this account, you must enable the OZX service in Start/Administrative tools/Services.", DescriptionTitle = "Network users")]
    [OzA_FormHeader(DescriptionTitle = "SMPP user", DescriptionLabel = "Please provide the configuration settings for the OZX user account. ")]
    [DataContract(Name = " OzC_SMSUserOZXNoPassword", Namespace = "Ozeki")]
    public class OzC_SMSUserOZXNoPassword : OzC_NetworkUserOZX, IOzSMSApplication, IOzMonitored, IOzUpdateNotification
    {
        public OzC_SMSUserOZXNoPassword()
        {
        }

        public OzC_SMSUserOZXNoPassword(string userName)
          : base(userName)
        {
        }

        public override string Password
        {
            get
            {
                return base.Password;
            }
            set
            {
                base.Password = value;
            }
        }
    }
}
