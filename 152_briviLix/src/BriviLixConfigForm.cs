/*
 * Lays out a fixed Windows Forms dialog for the EAIF connection: labelled text boxes for the
 * listening and terminating addresses and the HTTP credentials, three logging and startup check
 * boxes, and OK and Cancel buttons.
 */
using System.Windows.Forms;

namespace briviLix
{
    public class BriviLixConfigForm : Form
    {
        /// <summary>
        /// Stays null here, so Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label tbListeningAddress_LABEL;
        private System.Windows.Forms.TextBox tbListeningAddress;
        private System.Windows.Forms.Label TbTerminatingAA_LABEL;
        private System.Windows.Forms.TextBox TbTerminatingAA;
        private System.Windows.Forms.Label HTTPUserName_LABEL;
        private System.Windows.Forms.TextBox HTTPUserName;
        private System.Windows.Forms.Label PasswordHTTP_LABEL;
        private System.Windows.Forms.TextBox PasswordHTTP;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public BriviLixConfigForm()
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
        /// Labels sit at x 12 and inputs at x 220, rows 28 pixels apart; the two address boxes
        /// start with default values and the password box masks input with asterisks.
        /// </summary>
        private void InitializeComponent()
        {
            this.tbListeningAddress_LABEL = new System.Windows.Forms.Label();
            this.tbListeningAddress = new System.Windows.Forms.TextBox();
            this.TbTerminatingAA_LABEL = new System.Windows.Forms.Label();
            this.TbTerminatingAA = new System.Windows.Forms.TextBox();
            this.HTTPUserName_LABEL = new System.Windows.Forms.Label();
            this.HTTPUserName = new System.Windows.Forms.TextBox();
            this.PasswordHTTP_LABEL = new System.Windows.Forms.Label();
            this.PasswordHTTP = new System.Windows.Forms.TextBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tbListeningAddress_LABEL
            // 
            this.tbListeningAddress_LABEL.AutoSize = true;
            this.tbListeningAddress_LABEL.Location = new System.Drawing.Point(12, 15);
            this.tbListeningAddress_LABEL.Name = "tbListeningAddress_LABEL";
            this.tbListeningAddress_LABEL.TabIndex = 0;
            this.tbListeningAddress_LABEL.Text = "Listening address:";
            // 
            // tbListeningAddress
            // 
            this.tbListeningAddress.Location = new System.Drawing.Point(220, 12);
            this.tbListeningAddress.Name = "tbListeningAddress";
            this.tbListeningAddress.Size = new System.Drawing.Size(380, 20);
            this.tbListeningAddress.TabIndex = 1;
            this.tbListeningAddress.Text = "http://+:8189/";
            // 
            // TbTerminatingAA_LABEL
            // 
            this.TbTerminatingAA_LABEL.AutoSize = true;
            this.TbTerminatingAA_LABEL.Location = new System.Drawing.Point(12, 43);
            this.TbTerminatingAA_LABEL.Name = "TbTerminatingAA_LABEL";
            this.TbTerminatingAA_LABEL.TabIndex = 2;
            this.TbTerminatingAA_LABEL.Text = "Terminating address:";
            // 
            // TbTerminatingAA
            // 
            this.TbTerminatingAA.Location = new System.Drawing.Point(220, 40);
            this.TbTerminatingAA.Name = "TbTerminatingAA";
            this.TbTerminatingAA.Size = new System.Drawing.Size(380, 20);
            this.TbTerminatingAA.TabIndex = 3;
            this.TbTerminatingAA.Text = "http://127.0.0.1:8189/";
            // 
            // HTTPUserName_LABEL
            // 
            this.HTTPUserName_LABEL.AutoSize = true;
            this.HTTPUserName_LABEL.Location = new System.Drawing.Point(12, 71);
            this.HTTPUserName_LABEL.Name = "HTTPUserName_LABEL";
            this.HTTPUserName_LABEL.TabIndex = 4;
            this.HTTPUserName_LABEL.Text = "HTTP username:";
            // 
            // HTTPUserName
            // 
            this.HTTPUserName.Location = new System.Drawing.Point(220, 68);
            this.HTTPUserName.Name = "HTTPUserName";
            this.HTTPUserName.Size = new System.Drawing.Size(380, 20);
            this.HTTPUserName.TabIndex = 5;
            // 
            // PasswordHTTP_LABEL
            // 
            this.PasswordHTTP_LABEL.AutoSize = true;
            this.PasswordHTTP_LABEL.Location = new System.Drawing.Point(12, 99);
            this.PasswordHTTP_LABEL.Name = "PasswordHTTP_LABEL";
            this.PasswordHTTP_LABEL.TabIndex = 6;
            this.PasswordHTTP_LABEL.Text = "HTTP password:";
            // 
            // PasswordHTTP
            // 
            this.PasswordHTTP.Location = new System.Drawing.Point(220, 96);
            this.PasswordHTTP.Name = "PasswordHTTP";
            this.PasswordHTTP.Size = new System.Drawing.Size(380, 20);
            this.PasswordHTTP.TabIndex = 7;
            this.PasswordHTTP.PasswordChar = '*';
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(220, 124);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.TabIndex = 8;
            this.LOGCOMMUNICATION.Text = "Log low level communication";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(220, 150);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.TabIndex = 9;
            this.LOGMESSAGES.Text = "Log message submission and reception";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 186);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 10;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 182);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 11;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 182);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 12;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // BriviLixConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 222);
            this.Controls.Add(this.tbListeningAddress_LABEL);
            this.Controls.Add(this.tbListeningAddress);
            this.Controls.Add(this.TbTerminatingAA_LABEL);
            this.Controls.Add(this.TbTerminatingAA);
            this.Controls.Add(this.HTTPUserName_LABEL);
            this.Controls.Add(this.HTTPUserName);
            this.Controls.Add(this.PasswordHTTP_LABEL);
            this.Controls.Add(this.PasswordHTTP);
            this.Controls.Add(this.LOGCOMMUNICATION);
            this.Controls.Add(this.LOGMESSAGES);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "BriviLixConfigForm";
            this.Text = "EAIF connection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
