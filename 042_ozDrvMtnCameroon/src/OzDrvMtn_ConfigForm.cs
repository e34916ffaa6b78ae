/*
 * Builds the fixed-layout MTN connection settings dialog. Labels sit at x=12 and inputs at x=220,
 * on rows 28 pixels apart, with OK and Cancel at the bottom. The constructor calls
 * InitializeComponent, which creates, places and adds every control field. Nothing in this class
 * reads or writes the control values.
 */
using System.Windows.Forms;

namespace ozDrvMtnCameroon
{
    /// <summary>
    /// The client area is 620x640, but the last row ends at y=793 (766+27), so AutoScroll adds a
    /// vertical scroll bar to reach AUTOCONNECT, OK and Cancel.
    /// </summary>
    public class OzDrvMtn_ConfigForm : Form
    {
        /// <summary>
        /// Never given a container here, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label tbSendSmsUrl_LABEL;
        private System.Windows.Forms.TextBox tbSendSmsUrl;
        private System.Windows.Forms.Label tbDeliveryStatusUrl_LABEL;
        private System.Windows.Forms.TextBox tbDeliveryStatusUrl;
        private System.Windows.Forms.Label tbGetReceivedSmsUrl_LABEL;
        private System.Windows.Forms.TextBox tbGetReceivedSmsUrl;
        private System.Windows.Forms.Label tbSmsNotificationUrl_LABEL;
        private System.Windows.Forms.TextBox tbSmsNotificationUrl;
        private System.Windows.Forms.Label tbDeliveryReceiptUrl_LABEL;
        private System.Windows.Forms.TextBox tbDeliveryReceiptUrl;
        private System.Windows.Forms.Label tbIncomingMessageUrl_LABEL;
        private System.Windows.Forms.TextBox tbIncomingMessageUrl;
        private System.Windows.Forms.Label RequestMethod_LABEL;
        /// <summary>
        /// DropDownList style limits the choice to "Notify" (index 0) or "Get" (index 1); typing
        /// free text is not possible, and nothing is selected until set.
        /// </summary>
        private System.Windows.Forms.ComboBox RequestMethod;
        private System.Windows.Forms.Label tbGetReceivedSmsInterval_LABEL;
        /// <summary>
        /// Starts with the text "0" and, as a plain text box, accepts any text.
        /// </summary>
        private System.Windows.Forms.TextBox tbGetReceivedSmsInterval;
        private System.Windows.Forms.Label tbSpId_LABEL;
        private System.Windows.Forms.TextBox tbSpId;
        private System.Windows.Forms.Label tbSpPassword_LABEL;
        /// <summary>
        /// PasswordChar shows asterisks on screen, while Text still returns the typed value.
        /// </summary>
        private System.Windows.Forms.TextBox tbSpPassword;
        private System.Windows.Forms.Label tbServiceId_LABEL;
        private System.Windows.Forms.TextBox tbServiceId;
        private System.Windows.Forms.Label tbCorrelator_LABEL;
        private System.Windows.Forms.TextBox tbCorrelator;
        /// <summary>
        /// The checkbox and the correlator text box have no code linking them here; each holds its
        /// own value.
        /// </summary>
        private System.Windows.Forms.CheckBox cbAutoGenerateCorrelator;
        private System.Windows.Forms.Label tbSmsServiceActivationNumber_LABEL;
        private System.Windows.Forms.TextBox tbSmsServiceActivationNumber;
        private System.Windows.Forms.Label tbCriteria_LABEL;
        private System.Windows.Forms.TextBox tbCriteria;
        private System.Windows.Forms.Label tbRegistrationIdentifier_LABEL;
        private System.Windows.Forms.TextBox tbRegistrationIdentifier;
        private System.Windows.Forms.Label tbBundleId_LABEL;
        private System.Windows.Forms.TextBox tbBundleId;
        private System.Windows.Forms.Label tbOa_LABEL;
        private System.Windows.Forms.TextBox tbOa;
        private System.Windows.Forms.Label TbFa_LABEL;
        private System.Windows.Forms.TextBox TbFa;
        private System.Windows.Forms.Label tbLinkId_LABEL;
        private System.Windows.Forms.TextBox tbLinkId;
        private System.Windows.Forms.Label tbPresentId_LABEL;
        private System.Windows.Forms.TextBox tbPresentId;
        private System.Windows.Forms.Label tbOathToken_LABEL;
        private System.Windows.Forms.TextBox tbOathToken;
        private System.Windows.Forms.Label tbSenderName_LABEL;
        private System.Windows.Forms.TextBox tbSenderName;
        private System.Windows.Forms.CheckBox cbUseUserSenderName;
        private System.Windows.Forms.Label tbCheckSmsGet_LABEL;
        private System.Windows.Forms.TextBox tbCheckSmsGet;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public OzDrvMtn_ConfigForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Releases the components container only on an explicit Dispose, not from the finalizer,
        /// then lets the base form dispose its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Creates every control and sets its position, size and tab index between SuspendLayout
        /// and ResumeLayout, so layout is done once at the end. Tab indexes 0 to 52 follow the
        /// top-to-bottom order.
        /// </summary>
        private void InitializeComponent()
        {
            this.tbSendSmsUrl_LABEL = new System.Windows.Forms.Label();
            this.tbSendSmsUrl = new System.Windows.Forms.TextBox();
            this.tbDeliveryStatusUrl_LABEL = new System.Windows.Forms.Label();
            this.tbDeliveryStatusUrl = new System.Windows.Forms.TextBox();
            this.tbGetReceivedSmsUrl_LABEL = new System.Windows.Forms.Label();
            this.tbGetReceivedSmsUrl = new System.Windows.Forms.TextBox();
            this.tbSmsNotificationUrl_LABEL = new System.Windows.Forms.Label();
            this.tbSmsNotificationUrl = new System.Windows.Forms.TextBox();
            this.tbDeliveryReceiptUrl_LABEL = new System.Windows.Forms.Label();
            this.tbDeliveryReceiptUrl = new System.Windows.Forms.TextBox();
            this.tbIncomingMessageUrl_LABEL = new System.Windows.Forms.Label();
            this.tbIncomingMessageUrl = new System.Windows.Forms.TextBox();
            this.RequestMethod_LABEL = new System.Windows.Forms.Label();
            this.RequestMethod = new System.Windows.Forms.ComboBox();
            this.tbGetReceivedSmsInterval_LABEL = new System.Windows.Forms.Label();
            this.tbGetReceivedSmsInterval = new System.Windows.Forms.TextBox();
            this.tbSpId_LABEL = new System.Windows.Forms.Label();
            this.tbSpId = new System.Windows.Forms.TextBox();
            this.tbSpPassword_LABEL = new System.Windows.Forms.Label();
            this.tbSpPassword = new System.Windows.Forms.TextBox();
            this.tbServiceId_LABEL = new System.Windows.Forms.Label();
            this.tbServiceId = new System.Windows.Forms.TextBox();
            this.tbCorrelator_LABEL = new System.Windows.Forms.Label();
            this.tbCorrelator = new System.Windows.Forms.TextBox();
            this.cbAutoGenerateCorrelator = new System.Windows.Forms.CheckBox();
            this.tbSmsServiceActivationNumber_LABEL = new System.Windows.Forms.Label();
            this.tbSmsServiceActivationNumber = new System.Windows.Forms.TextBox();
            this.tbCriteria_LABEL = new System.Windows.Forms.Label();
            this.tbCriteria = new System.Windows.Forms.TextBox();
            this.tbRegistrationIdentifier_LABEL = new System.Windows.Forms.Label();
            this.tbRegistrationIdentifier = new System.Windows.Forms.TextBox();
            this.tbBundleId_LABEL = new System.Windows.Forms.Label();
            this.tbBundleId = new System.Windows.Forms.TextBox();
            this.tbOa_LABEL = new System.Windows.Forms.Label();
            this.tbOa = new System.Windows.Forms.TextBox();
            this.TbFa_LABEL = new System.Windows.Forms.Label();
            this.TbFa = new System.Windows.Forms.TextBox();
            this.tbLinkId_LABEL = new System.Windows.Forms.Label();
            this.tbLinkId = new System.Windows.Forms.TextBox();
            this.tbPresentId_LABEL = new System.Windows.Forms.Label();
            this.tbPresentId = new System.Windows.Forms.TextBox();
            this.tbOathToken_LABEL = new System.Windows.Forms.Label();
            this.tbOathToken = new System.Windows.Forms.TextBox();
            this.tbSenderName_LABEL = new System.Windows.Forms.Label();
            this.tbSenderName = new System.Windows.Forms.TextBox();
            this.cbUseUserSenderName = new System.Windows.Forms.CheckBox();
            this.tbCheckSmsGet_LABEL = new System.Windows.Forms.Label();
            this.tbCheckSmsGet = new System.Windows.Forms.TextBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tbSendSmsUrl_LABEL
            // 
            this.tbSendSmsUrl_LABEL.AutoSize = true;
            this.tbSendSmsUrl_LABEL.Location = new System.Drawing.Point(12, 15);
            this.tbSendSmsUrl_LABEL.Name = "tbSendSmsUrl_LABEL";
            this.tbSendSmsUrl_LABEL.TabIndex = 0;
            this.tbSendSmsUrl_LABEL.Text = "Send SMS URL:";
            // 
            // tbSendSmsUrl
            // 
            this.tbSendSmsUrl.Location = new System.Drawing.Point(220, 12);
            this.tbSendSmsUrl.Name = "tbSendSmsUrl";
            this.tbSendSmsUrl.Size = new System.Drawing.Size(380, 20);
            this.tbSendSmsUrl.TabIndex = 1;
            // 
            // tbDeliveryStatusUrl_LABEL
            // 
            this.tbDeliveryStatusUrl_LABEL.AutoSize = true;
            this.tbDeliveryStatusUrl_LABEL.Location = new System.Drawing.Point(12, 43);
            this.tbDeliveryStatusUrl_LABEL.Name = "tbDeliveryStatusUrl_LABEL";
            this.tbDeliveryStatusUrl_LABEL.TabIndex = 2;
            this.tbDeliveryStatusUrl_LABEL.Text = "Delivery status URL:";
            // 
            // tbDeliveryStatusUrl
            // 
            this.tbDeliveryStatusUrl.Location = new System.Drawing.Point(220, 40);
            this.tbDeliveryStatusUrl.Name = "tbDeliveryStatusUrl";
            this.tbDeliveryStatusUrl.Size = new System.Drawing.Size(380, 20);
            this.tbDeliveryStatusUrl.TabIndex = 3;
            // 
            // tbGetReceivedSmsUrl_LABEL
            // 
            this.tbGetReceivedSmsUrl_LABEL.AutoSize = true;
            this.tbGetReceivedSmsUrl_LABEL.Location = new System.Drawing.Point(12, 71);
            this.tbGetReceivedSmsUrl_LABEL.Name = "tbGetReceivedSmsUrl_LABEL";
            this.tbGetReceivedSmsUrl_LABEL.TabIndex = 4;
            this.tbGetReceivedSmsUrl_LABEL.Text = "Get received SMS URL:";
            // 
            // tbGetReceivedSmsUrl
            // 
            this.tbGetReceivedSmsUrl.Location = new System.Drawing.Point(220, 68);
            this.tbGetReceivedSmsUrl.Name = "tbGetReceivedSmsUrl";
            this.tbGetReceivedSmsUrl.Size = new System.Drawing.Size(380, 20);
            this.tbGetReceivedSmsUrl.TabIndex = 5;
            // 
            // tbSmsNotificationUrl_LABEL
            // 
            this.tbSmsNotificationUrl_LABEL.AutoSize = true;
            this.tbSmsNotificationUrl_LABEL.Location = new System.Drawing.Point(12, 99);
            this.tbSmsNotificationUrl_LABEL.Name = "tbSmsNotificationUrl_LABEL";
            this.tbSmsNotificationUrl_LABEL.TabIndex = 6;
            this.tbSmsNotificationUrl_LABEL.Text = "SMS notification URL:";
            // 
            // tbSmsNotificationUrl
            // 
            this.tbSmsNotificationUrl.Location = new System.Drawing.Point(220, 96);
            this.tbSmsNotificationUrl.Name = "tbSmsNotificationUrl";
            this.tbSmsNotificationUrl.Size = new System.Drawing.Size(380, 20);
            this.tbSmsNotificationUrl.TabIndex = 7;
            // 
            // tbDeliveryReceiptUrl_LABEL
            // 
            this.tbDeliveryReceiptUrl_LABEL.AutoSize = true;
            this.tbDeliveryReceiptUrl_LABEL.Location = new System.Drawing.Point(12, 127);
            this.tbDeliveryReceiptUrl_LABEL.Name = "tbDeliveryReceiptUrl_LABEL";
            this.tbDeliveryReceiptUrl_LABEL.TabIndex = 8;
            this.tbDeliveryReceiptUrl_LABEL.Text = "Delivery receipt URL:";
            // 
            // tbDeliveryReceiptUrl
            // 
            this.tbDeliveryReceiptUrl.Location = new System.Drawing.Point(220, 124);
            this.tbDeliveryReceiptUrl.Name = "tbDeliveryReceiptUrl";
            this.tbDeliveryReceiptUrl.Size = new System.Drawing.Size(380, 20);
            this.tbDeliveryReceiptUrl.TabIndex = 9;
            // 
            // tbIncomingMessageUrl_LABEL
            // 
            this.tbIncomingMessageUrl_LABEL.AutoSize = true;
            this.tbIncomingMessageUrl_LABEL.Location = new System.Drawing.Point(12, 155);
            this.tbIncomingMessageUrl_LABEL.Name = "tbIncomingMessageUrl_LABEL";
            this.tbIncomingMessageUrl_LABEL.TabIndex = 10;
            this.tbIncomingMessageUrl_LABEL.Text = "Incoming message URL:";
            // 
            // tbIncomingMessageUrl
            // 
            this.tbIncomingMessageUrl.Location = new System.Drawing.Point(220, 152);
            this.tbIncomingMessageUrl.Name = "tbIncomingMessageUrl";
            this.tbIncomingMessageUrl.Size = new System.Drawing.Size(380, 20);
            this.tbIncomingMessageUrl.TabIndex = 11;
            // 
            // RequestMethod_LABEL
            // 
            this.RequestMethod_LABEL.AutoSize = true;
            this.RequestMethod_LABEL.Location = new System.Drawing.Point(12, 183);
            this.RequestMethod_LABEL.Name = "RequestMethod_LABEL";
            this.RequestMethod_LABEL.TabIndex = 12;
            this.RequestMethod_LABEL.Text = "Incoming messages by:";
            // 
            // RequestMethod
            // 
            this.RequestMethod.Location = new System.Drawing.Point(220, 180);
            this.RequestMethod.Name = "RequestMethod";
            this.RequestMethod.Size = new System.Drawing.Size(380, 20);
            this.RequestMethod.TabIndex = 13;
            this.RequestMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.RequestMethod.Items.AddRange(new object[] { "Notify", "Get" });
            // 
            // tbGetReceivedSmsInterval_LABEL
            // 
            this.tbGetReceivedSmsInterval_LABEL.AutoSize = true;
            this.tbGetReceivedSmsInterval_LABEL.Location = new System.Drawing.Point(12, 211);
            this.tbGetReceivedSmsInterval_LABEL.Name = "tbGetReceivedSmsInterval_LABEL";
            this.tbGetReceivedSmsInterval_LABEL.TabIndex = 14;
            this.tbGetReceivedSmsInterval_LABEL.Text = "Get interval (s):";
            // 
            // tbGetReceivedSmsInterval
            // 
            this.tbGetReceivedSmsInterval.Location = new System.Drawing.Point(220, 208);
            this.tbGetReceivedSmsInterval.Name = "tbGetReceivedSmsInterval";
            this.tbGetReceivedSmsInterval.Size = new System.Drawing.Size(380, 20);
            this.tbGetReceivedSmsInterval.TabIndex = 15;
            this.tbGetReceivedSmsInterval.Text = "0";
            // 
            // tbSpId_LABEL
            // 
            this.tbSpId_LABEL.AutoSize = true;
            this.tbSpId_LABEL.Location = new System.Drawing.Point(12, 239);
            this.tbSpId_LABEL.Name = "tbSpId_LABEL";
            this.tbSpId_LABEL.TabIndex = 16;
            this.tbSpId_LABEL.Text = "SP ID:";
            // 
            // tbSpId
            // 
            this.tbSpId.Location = new System.Drawing.Point(220, 236);
            this.tbSpId.Name = "tbSpId";
            this.tbSpId.Size = new System.Drawing.Size(380, 20);
            this.tbSpId.TabIndex = 17;
            // 
            // tbSpPassword_LABEL
            // 
            this.tbSpPassword_LABEL.AutoSize = true;
            this.tbSpPassword_LABEL.Location = new System.Drawing.Point(12, 267);
            this.tbSpPassword_LABEL.Name = "tbSpPassword_LABEL";
            this.tbSpPassword_LABEL.TabIndex = 18;
            this.tbSpPassword_LABEL.Text = "SP password:";
            // 
            // tbSpPassword
            // 
            this.tbSpPassword.Location = new System.Drawing.Point(220, 264);
            this.tbSpPassword.Name = "tbSpPassword";
            this.tbSpPassword.Size = new System.Drawing.Size(380, 20);
            this.tbSpPassword.TabIndex = 19;
            this.tbSpPassword.PasswordChar = '*';
            // 
            // tbServiceId_LABEL
            // 
            this.tbServiceId_LABEL.AutoSize = true;
            this.tbServiceId_LABEL.Location = new System.Drawing.Point(12, 295);
            this.tbServiceId_LABEL.Name = "tbServiceId_LABEL";
            this.tbServiceId_LABEL.TabIndex = 20;
            this.tbServiceId_LABEL.Text = "Service ID:";
            // 
            // tbServiceId
            // 
            this.tbServiceId.Location = new System.Drawing.Point(220, 292);
            this.tbServiceId.Name = "tbServiceId";
            this.tbServiceId.Size = new System.Drawing.Size(380, 20);
            this.tbServiceId.TabIndex = 21;
            // 
            // tbCorrelator_LABEL
            // 
            this.tbCorrelator_LABEL.AutoSize = true;
            this.tbCorrelator_LABEL.Location = new System.Drawing.Point(12, 323);
            this.tbCorrelator_LABEL.Name = "tbCorrelator_LABEL";
            this.tbCorrelator_LABEL.TabIndex = 22;
            this.tbCorrelator_LABEL.Text = "Correlator:";
            // 
            // tbCorrelator
            // 
            this.tbCorrelator.Location = new System.Drawing.Point(220, 320);
            this.tbCorrelator.Name = "tbCorrelator";
            this.tbCorrelator.Size = new System.Drawing.Size(380, 20);
            this.tbCorrelator.TabIndex = 23;
            // 
            // cbAutoGenerateCorrelator
            // 
            this.cbAutoGenerateCorrelator.AutoSize = true;
            this.cbAutoGenerateCorrelator.Location = new System.Drawing.Point(220, 348);
            this.cbAutoGenerateCorrelator.Name = "cbAutoGenerateCorrelator";
            this.cbAutoGenerateCorrelator.TabIndex = 24;
            this.cbAutoGenerateCorrelator.Text = "Generate correlator automatically";
            this.cbAutoGenerateCorrelator.UseVisualStyleBackColor = true;
            // 
            // tbSmsServiceActivationNumber_LABEL
            // 
            this.tbSmsServiceActivationNumber_LABEL.AutoSize = true;
            this.tbSmsServiceActivationNumber_LABEL.Location = new System.Drawing.Point(12, 377);
            this.tbSmsServiceActivationNumber_LABEL.Name = "tbSmsServiceActivationNumber_LABEL";
            this.tbSmsServiceActivationNumber_LABEL.TabIndex = 25;
            this.tbSmsServiceActivationNumber_LABEL.Text = "Service activation number:";
            // 
            // tbSmsServiceActivationNumber
            // 
            this.tbSmsServiceActivationNumber.Location = new System.Drawing.Point(220, 374);
            this.tbSmsServiceActivationNumber.Name = "tbSmsServiceActivationNumber";
            this.tbSmsServiceActivationNumber.Size = new System.Drawing.Size(380, 20);
            this.tbSmsServiceActivationNumber.TabIndex = 26;
            // 
            // tbCriteria_LABEL
            // 
            this.tbCriteria_LABEL.AutoSize = true;
            this.tbCriteria_LABEL.Location = new System.Drawing.Point(12, 405);
            this.tbCriteria_LABEL.Name = "tbCriteria_LABEL";
            this.tbCriteria_LABEL.TabIndex = 27;
            this.tbCriteria_LABEL.Text = "Criteria:";
            // 
            // tbCriteria
            // 
            this.tbCriteria.Location = new System.Drawing.Point(220, 402);
            this.tbCriteria.Name = "tbCriteria";
            this.tbCriteria.Size = new System.Drawing.Size(380, 20);
            this.tbCriteria.TabIndex = 28;
            // 
            // tbRegistrationIdentifier_LABEL
            // 
            this.tbRegistrationIdentifier_LABEL.AutoSize = true;
            this.tbRegistrationIdentifier_LABEL.Location = new System.Drawing.Point(12, 433);
            this.tbRegistrationIdentifier_LABEL.Name = "tbRegistrationIdentifier_LABEL";
            this.tbRegistrationIdentifier_LABEL.TabIndex = 29;
            this.tbRegistrationIdentifier_LABEL.Text = "Registration identifier:";
            // 
            // tbRegistrationIdentifier
            // 
            this.tbRegistrationIdentifier.Location = new System.Drawing.Point(220, 430);
            this.tbRegistrationIdentifier.Name = "tbRegistrationIdentifier";
            this.tbRegistrationIdentifier.Size = new System.Drawing.Size(380, 20);
            this.tbRegistrationIdentifier.TabIndex = 30;
            // 
            // tbBundleId_LABEL
            // 
            this.tbBundleId_LABEL.AutoSize = true;
            this.tbBundleId_LABEL.Location = new System.Drawing.Point(12, 461);
            this.tbBundleId_LABEL.Name = "tbBundleId_LABEL";
            this.tbBundleId_LABEL.TabIndex = 31;
            this.tbBundleId_LABEL.Text = "Bundle ID:";
            // 
            // tbBundleId
            // 
            this.tbBundleId.Location = new System.Drawing.Point(220, 458);
            this.tbBundleId.Name = "tbBundleId";
            this.tbBundleId.Size = new System.Drawing.Size(380, 20);
            this.tbBundleId.TabIndex = 32;
            // 
            // tbOa_LABEL
            // 
            this.tbOa_LABEL.AutoSize = true;
            this.tbOa_LABEL.Location = new System.Drawing.Point(12, 489);
            this.tbOa_LABEL.Name = "tbOa_LABEL";
            this.tbOa_LABEL.TabIndex = 33;
            this.tbOa_LABEL.Text = "OA:";
            // 
            // tbOa
            // 
            this.tbOa.Location = new System.Drawing.Point(220, 486);
            this.tbOa.Name = "tbOa";
            this.tbOa.Size = new System.Drawing.Size(380, 20);
            this.tbOa.TabIndex = 34;
            // 
            // TbFa_LABEL
            // 
            this.TbFa_LABEL.AutoSize = true;
            this.TbFa_LABEL.Location = new System.Drawing.Point(12, 517);
            this.TbFa_LABEL.Name = "TbFa_LABEL";
            this.TbFa_LABEL.TabIndex = 35;
            this.TbFa_LABEL.Text = "FA:";
            // 
            // TbFa
            // 
            this.TbFa.Location = new System.Drawing.Point(220, 514);
            this.TbFa.Name = "TbFa";
            this.TbFa.Size = new System.Drawing.Size(380, 20);
            this.TbFa.TabIndex = 36;
            // 
            // tbLinkId_LABEL
            // 
            this.tbLinkId_LABEL.AutoSize = true;
            this.tbLinkId_LABEL.Location = new System.Drawing.Point(12, 545);
            this.tbLinkId_LABEL.Name = "tbLinkId_LABEL";
            this.tbLinkId_LABEL.TabIndex = 37;
            this.tbLinkId_LABEL.Text = "Link ID:";
            // 
            // tbLinkId
            // 
            this.tbLinkId.Location = new System.Drawing.Point(220, 542);
            this.tbLinkId.Name = "tbLinkId";
            this.tbLinkId.Size = new System.Drawing.Size(380, 20);
            this.tbLinkId.TabIndex = 38;
            // 
            // tbPresentId_LABEL
            // 
            this.tbPresentId_LABEL.AutoSize = true;
            this.tbPresentId_LABEL.Location = new System.Drawing.Point(12, 573);
            this.tbPresentId_LABEL.Name = "tbPresentId_LABEL";
            this.tbPresentId_LABEL.TabIndex = 39;
            this.tbPresentId_LABEL.Text = "Present ID:";
            // 
            // tbPresentId
            // 
            this.tbPresentId.Location = new System.Drawing.Point(220, 570);
            this.tbPresentId.Name = "tbPresentId";
            this.tbPresentId.Size = new System.Drawing.Size(380, 20);
            this.tbPresentId.TabIndex = 40;
            // 
            // tbOathToken_LABEL
            // 
            this.tbOathToken_LABEL.AutoSize = true;
            this.tbOathToken_LABEL.Location = new System.Drawing.Point(12, 601);
            this.tbOathToken_LABEL.Name = "tbOathToken_LABEL";
            this.tbOathToken_LABEL.TabIndex = 41;
            this.tbOathToken_LABEL.Text = "OAuth token:";
            // 
            // tbOathToken
            // 
            this.tbOathToken.Location = new System.Drawing.Point(220, 598);
            this.tbOathToken.Name = "tbOathToken";
            this.tbOathToken.Size = new System.Drawing.Size(380, 20);
            this.tbOathToken.TabIndex = 42;
            // 
            // tbSenderName_LABEL
            // 
            this.tbSenderName_LABEL.AutoSize = true;
            this.tbSenderName_LABEL.Location = new System.Drawing.Point(12, 629);
            this.tbSenderName_LABEL.Name = "tbSenderName_LABEL";
            this.tbSenderName_LABEL.TabIndex = 43;
            this.tbSenderName_LABEL.Text = "Sender name:";
            // 
            // tbSenderName
            // 
            this.tbSenderName.Location = new System.Drawing.Point(220, 626);
            this.tbSenderName.Name = "tbSenderName";
            this.tbSenderName.Size = new System.Drawing.Size(380, 20);
            this.tbSenderName.TabIndex = 44;
            // 
            // cbUseUserSenderName
            // 
            this.cbUseUserSenderName.AutoSize = true;
            this.cbUseUserSenderName.Location = new System.Drawing.Point(220, 654);
            this.cbUseUserSenderName.Name = "cbUseUserSenderName";
            this.cbUseUserSenderName.TabIndex = 45;
            this.cbUseUserSenderName.Text = "Use the message's sender name";
            this.cbUseUserSenderName.UseVisualStyleBackColor = true;
            // 
            // tbCheckSmsGet_LABEL
            // 
            this.tbCheckSmsGet_LABEL.AutoSize = true;
            this.tbCheckSmsGet_LABEL.Location = new System.Drawing.Point(12, 683);
            this.tbCheckSmsGet_LABEL.Name = "tbCheckSmsGet_LABEL";
            this.tbCheckSmsGet_LABEL.TabIndex = 46;
            this.tbCheckSmsGet_LABEL.Text = "Check SMS get:";
            // 
            // tbCheckSmsGet
            // 
            this.tbCheckSmsGet.Location = new System.Drawing.Point(220, 680);
            this.tbCheckSmsGet.Name = "tbCheckSmsGet";
            this.tbCheckSmsGet.Size = new System.Drawing.Size(380, 20);
            this.tbCheckSmsGet.TabIndex = 47;
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(220, 708);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.TabIndex = 48;
            this.LOGCOMMUNICATION.Text = "Log low level communication";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(220, 734);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.TabIndex = 49;
            this.LOGMESSAGES.Text = "Log message submission and reception";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 770);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 50;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 766);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 51;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 766);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 52;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // OzDrvMtn_ConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 640);
            this.Controls.Add(this.tbSendSmsUrl_LABEL);
            this.Controls.Add(this.tbSendSmsUrl);
            this.Controls.Add(this.tbDeliveryStatusUrl_LABEL);
            this.Controls.Add(this.tbDeliveryStatusUrl);
            this.Controls.Add(this.tbGetReceivedSmsUrl_LABEL);
            this.Controls.Add(this.tbGetReceivedSmsUrl);
            this.Controls.Add(this.tbSmsNotificationUrl_LABEL);
            this.Controls.Add(this.tbSmsNotificationUrl);
            this.Controls.Add(this.tbDeliveryReceiptUrl_LABEL);
            this.Controls.Add(this.tbDeliveryReceiptUrl);
            this.Controls.Add(this.tbIncomingMessageUrl_LABEL);
            this.Controls.Add(this.tbIncomingMessageUrl);
            this.Controls.Add(this.RequestMethod_LABEL);
            this.Controls.Add(this.RequestMethod);
            this.Controls.Add(this.tbGetReceivedSmsInterval_LABEL);
            this.Controls.Add(this.tbGetReceivedSmsInterval);
            this.Controls.Add(this.tbSpId_LABEL);
            this.Controls.Add(this.tbSpId);
            this.Controls.Add(this.tbSpPassword_LABEL);
            this.Controls.Add(this.tbSpPassword);
            this.Controls.Add(this.tbServiceId_LABEL);
            this.Controls.Add(this.tbServiceId);
            this.Controls.Add(this.tbCorrelator_LABEL);
            this.Controls.Add(this.tbCorrelator);
            this.Controls.Add(this.cbAutoGenerateCorrelator);
            this.Controls.Add(this.tbSmsServiceActivationNumber_LABEL);
            this.Controls.Add(this.tbSmsServiceActivationNumber);
            this.Controls.Add(this.tbCriteria_LABEL);
            this.Controls.Add(this.tbCriteria);
            this.Controls.Add(this.tbRegistrationIdentifier_LABEL);
            this.Controls.Add(this.tbRegistrationIdentifier);
            this.Controls.Add(this.tbBundleId_LABEL);
            this.Controls.Add(this.tbBundleId);
            this.Controls.Add(this.tbOa_LABEL);
            this.Controls.Add(this.tbOa);
            this.Controls.Add(this.TbFa_LABEL);
            this.Controls.Add(this.TbFa);
            this.Controls.Add(this.tbLinkId_LABEL);
            this.Controls.Add(this.tbLinkId);
            this.Controls.Add(this.tbPresentId_LABEL);
            this.Controls.Add(this.tbPresentId);
            this.Controls.Add(this.tbOathToken_LABEL);
            this.Controls.Add(this.tbOathToken);
            this.Controls.Add(this.tbSenderName_LABEL);
            this.Controls.Add(this.tbSenderName);
            this.Controls.Add(this.cbUseUserSenderName);
            this.Controls.Add(this.tbCheckSmsGet_LABEL);
            this.Controls.Add(this.tbCheckSmsGet);
            this.Controls.Add(this.LOGCOMMUNICATION);
            this.Controls.Add(this.LOGMESSAGES);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "OzDrvMtn_ConfigForm";
            this.Text = "MTN connection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
