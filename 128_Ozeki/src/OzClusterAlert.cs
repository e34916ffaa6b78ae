/*
 * Defines an email alert tied to one cluster event. Its attributes describe how the alert appears
 * in detail views, list tables and the edit form.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzClusterAlert", Namespace = "Ozeki"), OzA_NiceTypeName("Alert"), OzA_ListHeader(EmptyRowVisible = OzVisibility.Visible, TableNewButtonCaption = "Create new alert")]
    public class OzClusterAlert : OzEmailAlert
    {
        #region Event


        /// <summary>
        /// The form offers the OzClusterEvent values in a combo box, while detail and list views
        /// show the chosen value as a label.
        /// </summary>
        [OzA_Details_ControlTable("Event", Name = "Event", Type = typeof(OzGPC_LabelEnum), Section = "General")]
        [OzA_List("Event", Type = typeof(OzGPC_LabelEnum))]
        [OzA_Form("Event", Type = typeof(OzGPC_ComboBox_Enum<OzClusterEvent>), TabPage = "General", GroupBox = "Cluster event", Label = "Event", Description = "This alert will be sent when the following event happens at the cluster.")]

        public OzClusterEvent Event { get; set; }
        #endregion
    }
}
