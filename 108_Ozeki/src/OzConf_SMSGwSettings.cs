using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;


namespace Ozeki
{
	/// <summary>
	/// Start-up configuration structure.
	///  
	/// </summary>
	/// <remarks>It is serializable, so it can be saved to a file, and configured through the Configuration tab.</remarks>
	[Serializable]
	[DataContract(Name = "OzConf_SMSGwSettings", Namespace = "Ozeki")]
	//Header specifies the label of the data the OzConf_SMSGwSettings holds.
	[OzA_FormHeader(DescriptionLabel = "The configuration of the SMS Gateway startup.")]

	public class OzConf_SMSGwSettings : OzConf
	{
		//Name is used when searching for a configuration. Always use this value for the configuration's name.
		public static string ConfigurationName = "Home settings";
		/// <summary>
		/// A new configuration begins with FirstLaunch true, so the first-launch setup runs.
		/// </summary>
		public OzConf_SMSGwSettings()
		{
			FirstLaunch = true;
		}

		/// <summary>
		/// DataMember makes it saved and reloaded; the OzA_Form attribute puts it on the General
		/// tab, first, because of Order -1.
		/// </summary>
		[DataMember]
		[OzA_Form("FirstLaunch", TabPage = "General", GroupBox = "First launch", Label = "Home page", Description = "Perform initialization, usually done on the first launch.", Order = -1)]
		public bool FirstLaunch { get; set; }
		
	}
}
