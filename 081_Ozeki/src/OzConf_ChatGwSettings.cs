/*
 * Stores one persisted flag, FirstLaunch, which is shown on the General tab of its form. New
 * instances start with it set to true, so a fresh configuration counts as a first launch.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[DataContract(Name = "OzConf_ChatGwSettings", Namespace = "Ozeki")]
[OzA_FormHeader(DescriptionLabel = "The configuration of the Chat Gateway startup.")]
[Serializable]
public class OzConf_ChatGwSettings : OzConf
{
	public static string ConfigurationName = "Home settings";

	[DataMember]
	[OzA_Form("FirstLaunch", TabPage = "General",
		GroupBox = "First launch", Label = "Home page",
		Description = "Perform initialization, usually done on the first launch.",
		Order = -1)]
	public bool FirstLaunch { get; set; }

	public OzConf_ChatGwSettings()
	{
		FirstLaunch = true;
	}
}
