/*
 * Lays out a fixed-size Windows Forms dialog for a Twilio connection: account SID, a masked auth
 * token, a web server URL prefilled with a default, three option checkboxes and OK and Cancel
 * buttons, with tab order running top to bottom.
 */
using System.Windows.Forms;

namespace ozDrvTwilio
{
    public class ozDriverTwilioConfigForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label AccountSID_LABEL;
        private System.Windows.Forms.TextBox AccountSID;
        private System.Windows.Forms.Label AuthToken_LABEL;
        private System.Windows.Forms.TextBox AuthToken;
        private System.Windows.Forms.Label WSURL_LABEL;
        private System.Windows.Forms.TextBox WSURL;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public ozDriverTwilioConfigForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this class, so only the base disposal runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Labels sit at x 12 and inputs at x 220, 380 wide, so inputs end 20 pixels inside the
        /// 620-pixel client area.
        /// </summary>
        private void InitializeComponent()
        {
            this.AccountSID_LABEL = new System.Windows.Forms.Label();
            this.AccountSID = new System.Windows.Forms.TextBox();
            this.AuthToken_LABEL = new System.Windows.Forms.Label();
            this.AuthToken = new System.Windows.Forms.TextBox();
            this.WSURL_LABEL = new System.Windows.Forms.Label();
            this.WSURL = new System.Windows.Forms.TextBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // AccountSID_LABEL
            // 
            this.AccountSID_LABEL.AutoSize = true;
            this.AccountSID_LABEL.Location = new System.Drawing.Point(12, 15);
            this.AccountSID_LABEL.Name = "AccountSID_LABEL";
            this.AccountSID_LABEL.TabIndex = 0;
            this.AccountSID_LABEL.Text = "Account SID:";
            // 
            // AccountSID
            // 
            this.AccountSID.Location = new System.Drawing.Point(220, 12);
            this.AccountSID.Name = "AccountSID";
            this.AccountSID.Size = new System.Drawing.Size(380, 20);
            this.AccountSID.TabIndex = 1;
            // 
            // AuthToken_LABEL
            // 
            this.AuthToken_LABEL.AutoSize = true;
            this.AuthToken_LABEL.Location = new System.Drawing.Point(12, 43);
            this.AuthToken_LABEL.Name = "AuthToken_LABEL";
            this.AuthToken_LABEL.TabIndex = 2;
            this.AuthToken_LABEL.Text = "Auth token:";
            // 
            // AuthToken
            // 
            this.AuthToken.Location = new System.Drawing.Point(220, 40);
            this.AuthToken.Name = "AuthToken";
            this.AuthToken.Size = new System.Drawing.Size(380, 20);
            this.AuthToken.TabIndex = 3;
            this.AuthToken.PasswordChar = '*';
            // 
            // WSURL_LABEL
            // 
            this.WSURL_LABEL.AutoSize = true;
            this.WSURL_LABEL.Location = new System.Drawing.Point(12, 71);
            this.WSURL_LABEL.Name = "WSURL_LABEL";
            this.WSURL_LABEL.TabIndex = 4;
            this.WSURL_LABEL.Text = "Webserver URL:";
            // 
            // WSURL
            // 
            this.WSURL.Location = new System.Drawing.Point(220, 68);
            this.WSURL.Name = "WSURL";
            this.WSURL.Size = new System.Drawing.Size(380, 20);
            this.WSURL.TabIndex = 5;
            this.WSURL.Text = "http://+:8089/";
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(220, 96);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.TabIndex = 6;
            this.LOGCOMMUNICATION.Text = "Log low level communication";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(220, 122);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.TabIndex = 7;
            this.LOGMESSAGES.Text = "Log message submission and reception";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 158);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 8;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 154);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 9;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 154);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 10;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // ozDriverTwilioConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 194);
            this.Controls.Add(this.AccountSID_LABEL);
            this.Controls.Add(this.AccountSID);
            this.Controls.Add(this.AuthToken_LABEL);
            this.Controls.Add(this.AuthToken);
            this.Controls.Add(this.WSURL_LABEL);
            this.Controls.Add(this.WSURL);
            this.Controls.Add(this.LOGCOMMUNICATION);
            this.Controls.Add(this.LOGMESSAGES);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "ozDriverTwilioConfigForm";
            this.Text = "Twilio connection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
