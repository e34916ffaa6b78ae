/*
 * Holds one persisted delay, in seconds, that the cluster waits before it starts to operate, shown
 * as an editable form field. The setter raises a property change only when the value actually
 * differs, and it reports the change under the serialized name.
 */
using System.Runtime.Serialization;

namespace Ozeki
{

    [OzA_Icon("BootDelay_top_menu.png")]
    [DataContract(Name = "OzClusterBootDelay", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Boot delay")]
    [OzA_FormHeader(DescriptionLabel =
                        "Before the cluster starts to operate all nodes should boot up. "
                      + "Set a delay for cluster operation. Make sure this delay is longer "
                      + "then the bootup time of the slowest computer in the cluster.")]
    public class OzClusterBootDelay : OzManagedItem
    {
        private int _bootTime;

        /// <summary>
        /// The validator and the form both receive 5 and int.MaxValue as bounds. The constructor
        /// assigns through the setter and does not apply them itself.
        /// </summary>
        [OzA_Validator(typeof(OzValidator_Numeric), Parameters = new object[] { 5, int.MaxValue })]
        [OzA_Form("BootUpTimeout",
            InitParameters = new object[] { 5, int.MaxValue },
            Label = "Boot delay",
            After = "(sec)",
            GroupBox = "Boot delay")]
        [DataMember(Name = "BootUpTimeout")]
        public int BootTime
        {
            get { return _bootTime; }
            set
            {
                if (_bootTime == value)
                {
                    return;
                }

                _bootTime = value;
                // The notification uses the DataMember name "BootUpTimeout" rather than the C#
                // property name BootTime.
                CallOnPropertyChanged("BootUpTimeout");
            }
        }

        public OzClusterBootDelay(int bootTime)
        {
            BootTime = bootTime;
        }
    }
}
