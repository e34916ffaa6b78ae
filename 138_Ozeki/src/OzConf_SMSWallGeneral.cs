/*
 * Top-level SMS wall configuration that nests the display and moderation settings and applies the
 * guest-post switch to a web page. Whenever the item is updated, HandleOnUpdated calls Change,
 * which adds the guest user group to SendMessagePage's allowed groups when
 * ModerationConfig.PostMessageEnabled is true and removes it otherwise. After loading,
 * OnDeserialized replaces any missing section and restores the moderation address book from its
 * stored ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("SMS Wall general settings")]
    [DataContract(Namespace = "Ozeki", Name = "OzConf_SMSWallGeneral")]
    [Serializable]
    [OzA_FormHeader(DescriptionLabel = "Customize your Ozeki SMS Wall.")]
    public class OzConf_SMSWallGeneral : OzConf, IOzUpdateNotification
    {
        #region Constructor of the class
        public OzConf_SMSWallGeneral()
        {
            // Any exception while building the sections or reading the app's log source is
            // swallowed, so a new instance can end up with null sections; OnDeserialized repairs
            // that only for loaded instances.
            try
            {
                this.DisplayConfig = new OzConf_SMSWallDisplay();
                this.ModerationConfig = new OzConf_SMSWallModeration();
                this.M.LogSource = OzAppSMSWall.Instance.LogSource;
            }
            catch
            {
            }
        }
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            M.LogSource = OzAppSMSWall.Instance.LogSource;
            base.InitLoadedOrCreated(createAction);
        }
        #endregion Constructor of the class

        #region Config

        [DataMember]
        [OzA_Form("DisplayConfig", TabPage = "Display")]
        public OzConf_SMSWallDisplay DisplayConfig { get; set; }

        [DataMember]
        [OzA_Form("ModerationConfig", TabPage = "Messages")]
        public OzConf_SMSWallModeration ModerationConfig { get; set; }

        #endregion Config

        #region Basic GPC

        /// <summary>
        /// Set from outside; until it is, Change does nothing.
        /// </summary>
        OzGSN _sendMessagePageGsn;
        public OzGSN SendMessagePage
        {
            get
            {
                return _sendMessagePageGsn;
            }
            set
            {
                _sendMessagePageGsn = value;
            }
        }
        /// <summary>
        /// Change reads ModerationConfig, so that section must not be null once SendMessagePage is
        /// set.
        /// </summary>
        public void Change()
        {
            if (SendMessagePage == null)
            {
                //return if the sendMessagePage is not set
                return;
            }
            if (ModerationConfig.PostMessageEnabled == true)
            {
                //Add the OzUserGroupManager.Instance.GroupGuests to the allowed UserGroups list
                SendMessagePage.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupGuests);
            }
            else
            {
                //Remove the OzUserGroupManager.Instance.GroupGuests from the allowed UserGroups list
                SendMessagePage.AllowedUserGroups.Remove(OzUserGroupManager.Instance.GroupGuests);
            }
        }

        #endregion Basic GPC

        #region IOzUpdateNotification

        /// <summary>
        /// The page's guest access is brought in line with the new settings before the base update
        /// handling runs.
        /// </summary>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            Change();
            return base.HandleOnUpdated(type);
        }

        #endregion IOzUpdateNotification

        #region Deserialization

        /// <summary>
        /// Order matters: the sections are recreated first so the ModerationConfig access below
        /// cannot hit null. An unknown or empty AddressBook_ID leaves AddressBook null.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            //Check for complex objects
            if(this.DisplayConfig == null)
            {
                this.DisplayConfig = new OzConf_SMSWallDisplay();
            }
            if(this.ModerationConfig == null)
            {
                this.ModerationConfig = new OzConf_SMSWallModeration();
            }
            //Check the AddressBook_ID
            if (!string.IsNullOrEmpty(this.ModerationConfig.AddressBook_ID) && OzAddressbookManager.Instance.ContainsKey(this.ModerationConfig.AddressBook_ID))//OzItemManager method - check if the item is exists
            {
                this.ModerationConfig.AddressBook = OzAddressbookManager.Instance[this.ModerationConfig.AddressBook_ID];//OzItemManager method - select the item with the specified ID
            }
        }
        #endregion Deserialization
    }
}
