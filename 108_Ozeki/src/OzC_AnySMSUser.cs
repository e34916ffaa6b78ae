/*
 * Hidden connection that stands for any SMS user or application, built on OzC_AnyFiltered with a
 * condition that selects its members. After it is loaded or created, it fixes its name and domain
 * and sets a filter matching connected IOzSMSApplication connections that are not OzC_Any. It
 * writes no log file and offers no tabs.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Ozeki;
using Ozeki.Common;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Any SMS user")]
	[OzA_Icon("OzC_Net_TypeIcon.svg")]
	[DataContract(Name = "OzC_AnySMSUser", Namespace = "Ozeki")]
	[OzA_Description("This is connection that represents any user or application who can process incoming SMS messages or create outgoing messages to be sent through the mobile network.")]
	[OzA_FormHeader(DescriptionLabel = "Any SMS user/application", DescriptionTitle = "Please provide the settings you wish to apply to this connection.")]
	public class OzC_AnySMSUser : OzC_AnyFiltered, IOzSMSApplication, IOzMonitored
	{
		/// <summary>
		/// Used both as the generated name and as the fixed Name. The Any_ prefix is one that
		/// OzDeliverySuccessSystem.isEligibleC rejects when it starts a connection ID.
		/// </summary>
		public const string ID_Any_SMS_User = "Any_SMS_User";

		//------------------------------------------------------------------------------------
		#region OzC Members
		//------------------------------------------------------------------------------------
		public override string CreateName(Type t)
		{
			return ID_Any_SMS_User;
		}
		//........................................................................
		public OzC_AnySMSUser()
			: base()
		{
		}
		//............................................................................
		protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{
			base.PerformInitLoadedOrCreated(createAction);

			// Name and domain are written after the base initialisation, so any loaded values for
			// them are replaced on every load or creation.
			Name = ID_Any_SMS_User;
			Domain = "localhost";
			// The filter excludes OzC_Any instances and requires the Connected state. For example,
			// an IOzSMSApplication that disconnects stops matching until it is Connected again.
			Condition = (x => (!(x is OzC_Any) && x is IOzSMSApplication) && x.ConnectionState == OzConnectionState.Connected);
		}
		//........................................................................
		protected override bool IsLogToFile()
		{
			return false;
		}
		//------------------------------------------------------------------------
		#endregion
		//------------------------------------------------------------------------------------

		//------------------------------------------------------------------------------------
		#region Visibility
		//------------------------------------------------------------------------------------			
		public override OzVisibility GetVisiblity()
		{
			return OzVisibility.Hidden;
		}
		//............................................................................
		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			return new List<OzProvidedTabPage>();
		}
		//------------------------------------------------------------------------
		#endregion
		//------------------------------------------------------------------------------------
	}
}
