/*
 * Declares the application connection base type and two subtypes, General and Network users, which
 * add no members. The attributes give each one a display name, an icon and a data contract name.
 * The base type also gets a description and a form header.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Application", ShortName = "Application")]
    [OzA_Description("An application can use the connections to send and receive messages.")]
    [OzA_FormHeader(DescriptionLabel = "Please specify the application details. Make sure to provide a unique application name.", DisplayStyle = OzFormStyle.FullForm, ButtonType = OzButtonSet.OkCancel)]
    [DataContract(Name = "OzC_Application", Namespace = "Ozeki")]
    [OzA_Icon(@"OzDatabaseConnection.svg")]
    [OzA_TypeDescription(BaseType = true)]
    public class OzC_Application : OzC
    {
    }

    [Serializable]
    [OzA_NiceTypeName("General", ShortName = "General")]
    [DataContract(Name = "OzC_Application__General", Namespace = "Ozeki")]
    [OzA_Icon(@"User_TypeIcon.svg")]
    public class OzC_Application__General : OzC_Application
    {
    }

    /// <summary>
    /// OzFeatureCommunication registers this subtype under the OzUserGhost type selector, not under
    /// OzC_Application, so it is offered among user types.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Network users", ShortName = "Network users")]
    [DataContract(Name = "OzC_Application__NetworkUsers", Namespace = "Ozeki")]
    [OzA_Icon(@"HttpClient_TypeIcon.svg")]
    public class OzC_Application__NetworkUsers : OzC_Application
    {
    }
}
