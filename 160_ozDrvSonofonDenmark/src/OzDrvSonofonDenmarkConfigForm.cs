/*
 * Builds a fixed-size settings dialog of six labelled text boxes (submit, receive and delivery
 * report URLs, push username, IP and port), three check boxes and OK and Cancel buttons. The
 * constructor calls InitializeComponent, which creates every control, places it at fixed pixel
 * coordinates and adds it to Controls between SuspendLayout and ResumeLayout.
 */
using System.Windows.Forms;

namespace ozDrvSonofonDenmark
{
    public class OzDrvSonofonDenmarkConfigForm : Form
    {
        /// <summary>
        /// Never assigned in this class, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label SubmitURL_LABEL;
        private System.Windows.Forms.TextBox SubmitURL;
        private System.Windows.Forms.Label ReceiveURL_LABEL;
        private System.Windows.Forms.TextBox ReceiveURL;
        private System.Windows.Forms.Label deliveryPostURL_LABEL;
        private System.Windows.Forms.TextBox deliveryPostURL;
        private System.Windows.Forms.Label PushUsername_LABEL;
        private System.Windows.Forms.TextBox PushUsername;
        private System.Windows.Forms.Label PushIP_LABEL;
        private System.Windows.Forms.TextBox PushIP;
        private System.Windows.Forms.Label PushPort_LABEL;
        private System.Windows.Forms.TextBox PushPort;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public OzDrvSonofonDenmarkConfigForm()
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

        /// <summary>
        /// Rows step 28 pixels: labels sit at x 12, y 15, 43, 71 and so on, and each text box sits
        /// at x 220, three pixels higher than its label.
        /// </summary>
        private void InitializeComponent()
        {
            this.SubmitURL_LABEL = new System.Windows.Forms.Label();
            this.SubmitURL = new System.Windows.Forms.TextBox();
            this.ReceiveURL_LABEL = new System.Windows.Forms.Label();
            this.ReceiveURL = new System.Windows.Forms.TextBox();
            this.deliveryPostURL_LABEL = new System.Windows.Forms.Label();
            this.deliveryPostURL = new System.Windows.Forms.TextBox();
            this.PushUsername_LABEL = new System.Windows.Forms.Label();
            this.PushUsername = new System.Windows.Forms.TextBox();
            this.PushIP_LABEL = new System.Windows.Forms.Label();
            this.PushIP = new System.Windows.Forms.TextBox();
            this.PushPort_LABEL = new System.Windows.Forms.Label();
            this.PushPort = new System.Windows.Forms.TextBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // SubmitURL_LABEL
            // 
            this.SubmitURL_LABEL.AutoSize = true;
            this.SubmitURL_LABEL.Location = new System.Drawing.Point(12, 15);
            this.SubmitURL_LABEL.Name = "SubmitURL_LABEL";
            this.SubmitURL_LABEL.TabIndex = 0;
            this.SubmitURL_LABEL.Text = "Submit URL:";
            // 
            // SubmitURL
            // 
            this.SubmitURL.Location = new System.Drawing.Point(220, 12);
            this.SubmitURL.Name = "SubmitURL";
            this.SubmitURL.Size = new System.Drawing.Size(380, 20);
            this.SubmitURL.TabIndex = 1;
            // 
            // ReceiveURL_LABEL
            // 
            this.ReceiveURL_LABEL.AutoSize = true;
            this.ReceiveURL_LABEL.Location = new System.Drawing.Point(12, 43);
            this.ReceiveURL_LABEL.Name = "ReceiveURL_LABEL";
            this.ReceiveURL_LABEL.TabIndex = 2;
            this.ReceiveURL_LABEL.Text = "Receive URL:";
            // 
            // ReceiveURL
            // 
            this.ReceiveURL.Location = new System.Drawing.Point(220, 40);
            this.ReceiveURL.Name = "ReceiveURL";
            this.ReceiveURL.Size = new System.Drawing.Size(380, 20);
            this.ReceiveURL.TabIndex = 3;
            this.ReceiveURL.Text = "http://+:40001/";
            // 
            // deliveryPostURL_LABEL
            // 
            this.deliveryPostURL_LABEL.AutoSize = true;
            this.deliveryPostURL_LABEL.Location = new System.Drawing.Point(12, 71);
            this.deliveryPostURL_LABEL.Name = "deliveryPostURL_LABEL";
            this.deliveryPostURL_LABEL.TabIndex = 4;
            this.deliveryPostURL_LABEL.Text = "Delivery report URL:";
            // 
            // deliveryPostURL
            // 
            this.deliveryPostURL.Location = new System.Drawing.Point(220, 68);
            this.deliveryPostURL.Name = "deliveryPostURL";
            this.deliveryPostURL.Size = new System.Drawing.Size(380, 20);
            this.deliveryPostURL.TabIndex = 5;
            // 
            // PushUsername_LABEL
            // 
            this.PushUsername_LABEL.AutoSize = true;
            this.PushUsername_LABEL.Location = new System.Drawing.Point(12, 99);
            this.PushUsername_LABEL.Name = "PushUsername_LABEL";
            this.PushUsername_LABEL.TabIndex = 6;
            this.PushUsername_LABEL.Text = "Push username:";
            // 
            // PushUsername
            // 
            this.PushUsername.Location = new System.Drawing.Point(220, 96);
            this.PushUsername.Name = "PushUsername";
            this.PushUsername.Size = new System.Drawing.Size(380, 20);
            this.PushUsername.TabIndex = 7;
            // 
            // PushIP_LABEL
            // 
            this.PushIP_LABEL.AutoSize = true;
            this.PushIP_LABEL.Location = new System.Drawing.Point(12, 127);
            this.PushIP_LABEL.Name = "PushIP_LABEL";
            this.PushIP_LABEL.TabIndex = 8;
            this.PushIP_LABEL.Text = "Push IP:";
            // 
            // PushIP
            // 
            this.PushIP.Location = new System.Drawing.Point(220, 124);
            this.PushIP.Name = "PushIP";
            this.PushIP.Size = new System.Drawing.Size(380, 20);
            this.PushIP.TabIndex = 9;
            // 
            // PushPort_LABEL
            // 
            this.PushPort_LABEL.AutoSize = true;
            this.PushPort_LABEL.Location = new System.Drawing.Point(12, 155);
            this.PushPort_LABEL.Name = "PushPort_LABEL";
            this.PushPort_LABEL.TabIndex = 10;
            this.PushPort_LABEL.Text = "Push port:";
            // 
            // PushPort
            // 
            this.PushPort.Location = new System.Drawing.Point(220, 152);
            this.PushPort.Name = "PushPort";
            this.PushPort.Size = new System.Drawing.Size(380, 20);
            this.PushPort.TabIndex = 11;
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(220, 180);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.TabIndex = 12;
            this.LOGCOMMUNICATION.Text = "Log low level communication";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(220, 206);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.TabIndex = 13;
            this.LOGMESSAGES.Text = "Log message submission and reception";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 242);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 14;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 238);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 15;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 238);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 16;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // OzDrvSonofonDenmarkConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 278);
            this.Controls.Add(this.SubmitURL_LABEL);
            this.Controls.Add(this.SubmitURL);
            this.Controls.Add(this.ReceiveURL_LABEL);
            this.Controls.Add(this.ReceiveURL);
            this.Controls.Add(this.deliveryPostURL_LABEL);
            this.Controls.Add(this.deliveryPostURL);
            this.Controls.Add(this.PushUsername_LABEL);
            this.Controls.Add(this.PushUsername);
            this.Controls.Add(this.PushIP_LABEL);
            this.Controls.Add(this.PushIP);
            this.Controls.Add(this.PushPort_LABEL);
            this.Controls.Add(this.PushPort);
            this.Controls.Add(this.LOGCOMMUNICATION);
            this.Controls.Add(this.LOGMESSAGES);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "OzDrvSonofonDenmarkConfigForm";
            this.Text = "Sonofon Denmark connection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
