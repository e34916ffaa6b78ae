/*
 * Wraps a generated form for a given config together with a success message box; each modification
 * shows the box and saves the SMS wall configuration.
 */
namespace Ozeki
{
    /// <summary>
    /// SMS Wall settings form
    /// </summary>
    public class OzGPC_SMSWallSettings : OzGPC_List
    {
        OzGPC_MessageBox alert;

        #region Constructor of the GPC

        /// <summary>
        /// Constructor of the SMSWallSettings Class
        /// </summary>
        public OzGPC_SMSWallSettings(OzConf config)
            : base()
        {
            // The inner form shows only an Ok button, with no header, description or tabs.
            OzGForm_Style innerFormStyle = new OzGForm_Style
            {
                GroupBoxWidth = "100%",
                ButtonType = OzButtonSet.Ok,
                DisplayStyle = OzFormStyle.FullFormWithoutHeader,
                IsDescriptionEnabled = false,
                IsTabcontrolEnabled = false
            };

            OzFormFactory formFactory = new OzFormFactory();
            OzGPC_GForm formContent = formFactory.Create(config, innerFormStyle);
            this.alert = new OzGPC_MessageBox("Configuration modified successfully", "");
            formContent.OnModify += Form_OnModify;
            this.Add(formContent);
            this.Add(alert);
        }

        #endregion Constructor of the GPC

        #region Event handlers

        void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            this.alert.Show();
            // Saves the whole OzAppSMSWall.SMSWallConfig, not the config passed in, so that config
            // must be part of it, as the display section is.
            OzSMSWallConfigManager.Instance.UpdateItem(OzAppSMSWall.SMSWallConfig);
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
        #endregion Event handlers
    }
}
