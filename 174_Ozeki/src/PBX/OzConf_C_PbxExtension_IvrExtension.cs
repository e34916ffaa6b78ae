/*
 * Defines the IVR extension's configuration, which holds one persisted OzML script that is edited
 * in an OzML code editor and must pass the XML validator before it is accepted.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki.PBX {

    [OzA_FormHeader(DescriptionLabel = "This extension can be used to control incoming calls by an OzML script. When this extension receives a call, the given OzML will be executed which operates on the actual call.")]
    [DataContract(Name = "OzConf_C_PbxExtension_IvrExtension", Namespace = "Ozeki.PBX")]
    public class OzConf_C_PbxExtension_IvrExtension : OzConf_C_PbxExtension {
        private const string TabPageGeneral = "General";
        private const string TabPageOzMlEditor = "OzML Editor";
        private const string GroupboxOzMlToExecute = "OzML to execute";

        [OzA_Form("OzMlScript", Type = typeof (OzGPC_CodeEditor_OzML), TabPage = TabPageGeneral, GroupBox = GroupboxOzMlToExecute, LabelPosition = OzA.LabelPosition.Above, Label = "", Description = "This OzML script will be executed when this extension has an incoming call. You can use this OzML designer to create your custom OzML script. Please visit the Help tab page for the available OzML commands or try out our <a href=\"http://voip-guide.example/quick-start-guide.html\" target =\"_blank\">example solutions</a> at the website.", CSSStyle = "width: 100%; max-width: 346px; min-height: 93px;", Order = 10)]
        [DataMember]
        [OzA_Validator(typeof (OzValidator_XML))]
        public string OzMlScript { get; set; }

        public OzConf_C_PbxExtension_IvrExtension() {
            // New configurations start with a small working script, a Delay of 2 followed by a
            // spoken greeting, so a freshly created extension does something on a call instead of
            // holding an empty script.
            OzMlScript = "<OzML>\n  <Delay>2</Delay>\n  <Speak>\n    Hello, this is an OzML script!\n  </Speak>\n</OzML>";
        }

    }

}
