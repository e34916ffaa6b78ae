/*
 * Builds the settings dialog for a connection: HTTP username and password, submit, WAP push and
 * receive URLs, a polling option with an interval and a maximum message age in seconds, two
 * logging check boxes, automatic connect, and OK and Cancel buttons. InitializeComponent creates
 * the controls at fixed positions, fills defaults into the receive URL, interval and age boxes,
 * and adds all controls in tab order.
 */
using System.Windows.Forms;

namespace prireFen
{
    public class PrireFenConfigForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label UsernameHTTP_LABEL;
        private System.Windows.Forms.TextBox UsernameHTTP;
        private System.Windows.Forms.Label PasswordHTTP_LABEL;
        /// <summary>
        /// PasswordChar '*' shows each typed character as an asterisk.
        /// </summary>
        private System.Windows.Forms.TextBox PasswordHTTP;
        private System.Windows.Forms.Label SubmitURL_LABEL;
        private System.Windows.Forms.TextBox SubmitURL;
        private System.Windows.Forms.Label SubmitWAPURL_LABEL;
        private System.Windows.Forms.TextBox SubmitWAPURL;
        private System.Windows.Forms.Label ReceiveURL_LABEL;
        private System.Windows.Forms.TextBox ReceiveURL;
        private System.Windows.Forms.CheckBox usePolling;
        private System.Windows.Forms.Label PollingInterval_LABEL;
        /// <summary>
        /// The default 120 is text, not a number; with maxMessageAge's 3600, the defaults read as
        /// two minutes and one hour.
        /// </summary>
        private System.Windows.Forms.TextBox PollingInterval;
        private System.Windows.Forms.Label maxMessageAge_LABEL;
        private System.Windows.Forms.TextBox maxMessageAge;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public PrireFenConfigForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.UsernameHTTP_LABEL = new System.Windows.Forms.Label();
            this.UsernameHTTP = new System.Windows.Forms.TextBox();
            this.PasswordHTTP_LABEL = new System.Windows.Forms.Label();
            this.PasswordHTTP = new System.Windows.Forms.TextBox();
            this.SubmitURL_LABEL = new System.Windows.Forms.Label();
            this.SubmitURL = new System.Windows.Forms.TextBox();
            this.SubmitWAPURL_LABEL = new System.Windows.Forms.Label();
            this.SubmitWAPURL = new System.Windows.Forms.TextBox();
            this.ReceiveURL_LABEL = new System.Windows.Forms.Label();
            this.ReceiveURL = new System.Windows.Forms.TextBox();
            this.usePolling = new System.Windows.Forms.CheckBox();
            this.PollingInterval_LABEL = new System.Windows.Forms.Label();
            this.PollingInterval = new System.Windows.Forms.TextBox();
            this.maxMessageAge_LABEL = new System.Windows.Forms.Label();
            this.maxMessageAge = new System.Windows.Forms.TextBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // UsernameHTTP_LABEL
            // 
            this.UsernameHTTP_LABEL.AutoSize = true;
            this.UsernameHTTP_LABEL.Location = new System.Drawing.Point(12, 15);
            this.UsernameHTTP_LABEL.Name = "UsernameHTTP_LABEL";
            this.UsernameHTTP_LABEL.TabIndex = 0;
            this.UsernameHTTP_LABEL.Text = "Username:";
            // 
            // UsernameHTTP
            // 
            this.UsernameHTTP.Location = new System.Drawing.Point(220, 12);
            this.UsernameHTTP.Name = "UsernameHTTP";
            this.UsernameHTTP.Size = new System.Drawing.Size(380, 20);
            this.UsernameHTTP.TabIndex = 1;
            // 
            // PasswordHTTP_LABEL
            // 
            this.PasswordHTTP_LABEL.AutoSize = true;
            this.PasswordHTTP_LABEL.Location = new System.Drawing.Point(12, 43);
            this.PasswordHTTP_LABEL.Name = "PasswordHTTP_LABEL";
            this.PasswordHTTP_LABEL.TabIndex = 2;
            this.PasswordHTTP_LABEL.Text = "Password:";
            // 
            // PasswordHTTP
            // 
            this.PasswordHTTP.Location = new System.Drawing.Point(220, 40);
            this.PasswordHTTP.Name = "PasswordHTTP";
            this.PasswordHTTP.Size = new System.Drawing.Size(380, 20);
            this.PasswordHTTP.TabIndex = 3;
            this.PasswordHTTP.PasswordChar = '*';
            // 
            // SubmitURL_LABEL
            // 
            this.SubmitURL_LABEL.AutoSize = true;
            this.SubmitURL_LABEL.Location = new System.Drawing.Point(12, 71);
            this.SubmitURL_LABEL.Name = "SubmitURL_LABEL";
            this.SubmitURL_LABEL.TabIndex = 4;
            this.SubmitURL_LABEL.Text = "Submit URL:";
            // 
            // SubmitURL
            // 
            this.SubmitURL.Location = new System.Drawing.Point(220, 68);
            this.SubmitURL.Name = "SubmitURL";
            this.SubmitURL.Size = new System.Drawing.Size(380, 20);
            this.SubmitURL.TabIndex = 5;
            // 
            // SubmitWAPURL_LABEL
            // 
            this.SubmitWAPURL_LABEL.AutoSize = true;
            this.SubmitWAPURL_LABEL.Location = new System.Drawing.Point(12, 99);
            this.SubmitWAPURL_LABEL.Name = "SubmitWAPURL_LABEL";
            this.SubmitWAPURL_LABEL.TabIndex = 6;
            this.SubmitWAPURL_LABEL.Text = "WAP push URL:";
            // 
            // SubmitWAPURL
            // 
            this.SubmitWAPURL.Location = new System.Drawing.Point(220, 96);
            this.SubmitWAPURL.Name = "SubmitWAPURL";
            this.SubmitWAPURL.Size = new System.Drawing.Size(380, 20);
            this.SubmitWAPURL.TabIndex = 7;
            // 
            // ReceiveURL_LABEL
            // 
            this.ReceiveURL_LABEL.AutoSize = true;
            this.ReceiveURL_LABEL.Location = new System.Drawing.Point(12, 127);
            this.ReceiveURL_LABEL.Name = "ReceiveURL_LABEL";
            this.ReceiveURL_LABEL.TabIndex = 8;
            this.ReceiveURL_LABEL.Text = "Receive URL:";
            // 
            // ReceiveURL
            // 
            this.ReceiveURL.Location = new System.Drawing.Point(220, 124);
            this.ReceiveURL.Name = "ReceiveURL";
            this.ReceiveURL.Size = new System.Drawing.Size(380, 20);
            this.ReceiveURL.TabIndex = 9;
            this.ReceiveURL.Text = "http://0.0.0.0:8081/SmsNotificationPort";
            // 
            // usePolling
            // 
            this.usePolling.AutoSize = true;
            this.usePolling.Location = new System.Drawing.Point(220, 152);
            this.usePolling.Name = "usePolling";
            this.usePolling.TabIndex = 10;
            this.usePolling.Text = "Poll for incoming messages";
            this.usePolling.UseVisualStyleBackColor = true;
            // 
            // PollingInterval_LABEL
            // 
            this.PollingInterval_LABEL.AutoSize = true;
            this.PollingInterval_LABEL.Location = new System.Drawing.Point(12, 181);
            this.PollingInterval_LABEL.Name = "PollingInterval_LABEL";
            this.PollingInterval_LABEL.TabIndex = 11;
            this.PollingInterval_LABEL.Text = "Polling interval (s):";
            // 
            // PollingInterval
            // 
            this.PollingInterval.Location = new System.Drawing.Point(220, 178);
            this.PollingInterval.Name = "PollingInterval";
            this.PollingInterval.Size = new System.Drawing.Size(380, 20);
            this.PollingInterval.TabIndex = 12;
            this.PollingInterval.Text = "120";
            // 
            // maxMessageAge_LABEL
            // 
            this.maxMessageAge_LABEL.AutoSize = true;
            this.maxMessageAge_LABEL.Location = new System.Drawing.Point(12, 209);
            this.maxMessageAge_LABEL.Name = "maxMessageAge_LABEL";
            this.maxMessageAge_LABEL.TabIndex = 13;
            this.maxMessageAge_LABEL.Text = "Maximum message age (s):";
            // 
            // maxMessageAge
            // 
            this.maxMessageAge.Location = new System.Drawing.Point(220, 206);
            this.maxMessageAge.Name = "maxMessageAge";
            this.maxMessageAge.Size = new System.Drawing.Size(380, 20);
            this.maxMessageAge.TabIndex = 14;
            this.maxMessageAge.Text = "3600";
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(220, 234);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.TabIndex = 15;
            this.LOGCOMMUNICATION.Text = "Log low level communication";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(220, 260);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.TabIndex = 16;
            this.LOGMESSAGES.Text = "Log message submission and reception";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 296);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 17;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 292);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 18;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 292);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 19;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // PrireFenConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 332);
            this.Controls.Add(this.UsernameHTTP_LABEL);
            this.Controls.Add(this.UsernameHTTP);
            this.Controls.Add(this.PasswordHTTP_LABEL);
            this.Controls.Add(this.PasswordHTTP);
            this.Controls.Add(this.SubmitURL_LABEL);
            this.Controls.Add(this.SubmitURL);
            this.Controls.Add(this.SubmitWAPURL_LABEL);
            this.Controls.Add(this.SubmitWAPURL);
            this.Controls.Add(this.ReceiveURL_LABEL);
            this.Controls.Add(this.ReceiveURL);
            this.Controls.Add(this.usePolling);
            this.Controls.Add(this.PollingInterval_LABEL);
            this.Controls.Add(this.PollingInterval);
            this.Controls.Add(this.maxMessageAge_LABEL);
            this.Controls.Add(this.maxMessageAge);
            this.Controls.Add(this.LOGCOMMUNICATION);
            this.Controls.Add(this.LOGMESSAGES);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "PrireFenConfigForm";
            this.Text = "Parlay X connection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
