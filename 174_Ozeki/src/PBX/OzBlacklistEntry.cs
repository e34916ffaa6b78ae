/*
 * Describes one IP blacklist rule, a named and dated list of blocked addresses or ranges shown in
 * a settings form and list. The form edits a multi-line text field, while the stored form is a
 * list of strings; setting the text rebuilds the list, and reading the text when it is unset
 * rebuilds it from the list. A comma-joined view of the same list feeds the list display. Newly
 * created entries get the current time as their expiration date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ozeki;

namespace Ozeki.PBX
{
    [OzA_NiceTypeName("Blacklist entry")]
    [OzA_Icon("Stop.svg")]
    [OzA_FormHeader(DescriptionLabel = "Set up the system security by using the IP Blacklist.")]
    [System.Runtime.Serialization.DataContract(Name = "OzBlacklistEntry", Namespace = "Ozeki.PBX")]
    public class OzBlacklistEntry : OzManagedItemWithName
    {
        public const string TabPageGeneral = "General";
        public const string GroupboxBlacklistSettings = "Blacklist settings";

        /// <summary>
        /// Cache of the text form; null means it has to be rebuilt from the list.
        /// </summary>
        private string _ipListText;

        #region Form parameters

        [System.Runtime.Serialization.DataMember]
        [OzA_List("Rule name")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Name", TabPage = TabPageGeneral, GroupBox = GroupboxBlacklistSettings, LabelPosition = OzA.LabelPosition.Before, Label = "Rule name", Order = 10)]
        public override string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_List("Expiration date")]
        [OzA_Form("ExpirationDate", TabPage = TabPageGeneral, GroupBox = GroupboxBlacklistSettings, LabelPosition = OzA.LabelPosition.Before, Label = "Expiration date", Order = 20)]
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Not serialized itself; only the list is saved, so after loading the text is rebuilt on
        /// first read.
        /// </summary>
        [OzA_Validator(typeof(OzValidator_IpListOrIpRanges))]
        [OzA_Form("IPListText", Type = typeof(OzGPC_TextArea), TabPage = TabPageGeneral, GroupBox = GroupboxBlacklistSettings, LabelPosition = OzA.LabelPosition.Above, Label = "Blocked IP addresses", Popup = "Here you can list one or more IP address (one per line), or you can provide IP address ranges. For example: 192.168.0.1-192.168.0.100", Order = 30)]
        public string IPListText
        {
            get
            {
                // After deserialization only IPList is set, so the text is rebuilt from it here.
                if (_ipListText == null)
                    updateIPList();
                
                return _ipListText;
            }
            set
            {
                _ipListText = value;
                if (_ipListText == null)
                {
                    // A null text clears the list rather than leaving old addresses in place.
                    IPList = new OzList<string>();
                    return;
                }

                // Reads back through the getter, which returns the value just stored since it is
                // not null.
                List<string> result1 = IPListText.Split('\n').ToList();

                List<string> result = result1.Select(line => Regex.Replace(line, @"\s", "")).ToList();

                IPList = new OzList<string>(result);
            }
        }

        [System.Runtime.Serialization.DataMember]
        public OzList<string> IPList { get; set; }

        [OzA_List("Blocked IP address(es)")]
        public string IPListTextPretty
        {
            get
            {
                // An empty or missing list shows as an empty cell.
                if (IPList == null || IPList.Count == 0)
                    return string.Empty;

                StringBuilder sb = new StringBuilder();
                
                // All items but the last get a trailing comma and space, so the list a, b, c
                // becomes "a, b, c".
                for (int i = 0; i < IPList.Count-1; i++)
                    sb.Append(IPList[i] + ", ");
                
                sb.Append(IPList.Last());

                return sb.ToString();
            }
        }

        [System.Runtime.Serialization.DataMember]
        [OzA_List("Description", Visible=OzVisibility.Hidden)]
        [OzA_Form("Description", Type=typeof(OzGPC_TextArea), TabPage=TabPageGeneral, GroupBox=GroupboxBlacklistSettings, LabelPosition=OzA.LabelPosition.Above, Label="Description", Order=40)]
        public string Description { get; set; }

        #endregion

        /// <summary>
        /// Runs through the IPListText setter, which stores the text and also rebuilds IPList from
        /// it.
        /// </summary>
        private void updateIPList()
        {
            if (IPList == null)
            {
                // Sets an empty text, which the setter turns into a list holding one empty string.
                IPListText = "";
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (string ip in IPList)
            {
                sb.AppendLine(ip);
            }
            // AppendLine adds a trailing newline, which is removed so reading the text back
            // gives the same entries.
            if (sb.Length >= Environment.NewLine.Length)
                sb.Length -= Environment.NewLine.Length;
            IPListText = sb.ToString();
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {
                // Only new entries get a default date; loaded entries keep their saved one.
                ExpirationDate = DateTime.Now;
            }

            base.InitLoadedOrCreated(createAction);
        }
    }
}
