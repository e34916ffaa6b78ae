/*
 * Shows a settings dialog for an MM4 connection: host, port (pre-filled with 25), MMS version,
 * acknowledgement request, originator system, two logging switches, automatic connect on startup,
 * and OK and Cancel buttons. All controls are built and placed in InitializeComponent, and the
 * version drop-down is filled from the items of a new ElreZo_MmsVersion.
 */
using System.Windows.Forms;

namespace dorlaNex
{
    public class DorlaNexConfigForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label Host_LABEL;
        private System.Windows.Forms.TextBox Host;
        private System.Windows.Forms.Label Port_LABEL;
        private System.Windows.Forms.TextBox Port;
        private System.Windows.Forms.Label MmsVersion_LABEL;
        private System.Windows.Forms.ComboBox MmsVersion;
        private System.Windows.Forms.CheckBox AckRequest;
        private System.Windows.Forms.Label OriginatorSystem_LABEL;
        private System.Windows.Forms.TextBox OriginatorSystem;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public DorlaNexConfigForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the components container only when called with disposing true and the container
        /// exists.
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
        /// Layout is suspended while the controls are set up, then resumed and run once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.Host_LABEL = new System.Windows.Forms.Label();
            this.Host = new System.Windows.Forms.TextBox();
            this.Port_LABEL = new System.Windows.Forms.Label();
            this.Port = new System.Windows.Forms.TextBox();
            this.MmsVersion_LABEL = new System.Windows.Forms.Label();
            this.MmsVersion = new System.Windows.Forms.ComboBox();
            this.AckRequest = new System.Windows.Forms.CheckBox();
            this.OriginatorSystem_LABEL = new System.Windows.Forms.Label();
            this.OriginatorSystem = new System.Windows.Forms.TextBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Host_LABEL
            // 
            this.Host_LABEL.AutoSize = true;
            this.Host_LABEL.Location = new System.Drawing.Point(12, 15);
            this.Host_LABEL.Name = "Host_LABEL";
            this.Host_LABEL.TabIndex = 0;
            this.Host_LABEL.Text = "Host:";
            // 
            // Host
            // 
            this.Host.Location = new System.Drawing.Point(220, 12);
            this.Host.Name = "Host";
            this.Host.Size = new System.Drawing.Size(380, 20);
            this.Host.TabIndex = 1;
            // 
            // Port_LABEL
            // 
            this.Port_LABEL.AutoSize = true;
            this.Port_LABEL.Location = new System.Drawing.Point(12, 43);
            this.Port_LABEL.Name = "Port_LABEL";
            this.Port_LABEL.TabIndex = 2;
            this.Port_LABEL.Text = "Port:";
            // 
            // Port
            // 
            this.Port.Location = new System.Drawing.Point(220, 40);
            this.Port.Name = "Port";
            this.Port.Size = new System.Drawing.Size(380, 20);
            this.Port.TabIndex = 3;
            this.Port.Text = "25";
            // 
            // MmsVersion_LABEL
            // 
            this.MmsVersion_LABEL.AutoSize = true;
            this.MmsVersion_LABEL.Location = new System.Drawing.Point(12, 71);
            this.MmsVersion_LABEL.Name = "MmsVersion_LABEL";
            this.MmsVersion_LABEL.TabIndex = 4;
            this.MmsVersion_LABEL.Text = "MMS version:";
            // 
            // MmsVersion
            // 
            this.MmsVersion.Location = new System.Drawing.Point(220, 68);
            this.MmsVersion.Name = "MmsVersion";
            this.MmsVersion.Size = new System.Drawing.Size(380, 20);
            this.MmsVersion.TabIndex = 5;
            this.MmsVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.MmsVersion.Items.AddRange(new ElreZo_MmsVersion().ToArray());
            // 
            // AckRequest
            // 
            this.AckRequest.AutoSize = true;
            this.AckRequest.Location = new System.Drawing.Point(220, 96);
            this.AckRequest.Name = "AckRequest";
            this.AckRequest.TabIndex = 6;
            this.AckRequest.Text = "Ask the carrier to acknowledge each message";
            this.AckRequest.UseVisualStyleBackColor = true;
            // 
            // OriginatorSystem_LABEL
            // 
            this.OriginatorSystem_LABEL.AutoSize = true;
            this.OriginatorSystem_LABEL.Location = new System.Drawing.Point(12, 125);
            this.OriginatorSystem_LABEL.Name = "OriginatorSystem_LABEL";
            this.OriginatorSystem_LABEL.TabIndex = 7;
            this.OriginatorSystem_LABEL.Text = "Originator system:";
            // 
            // OriginatorSystem
            // 
            this.OriginatorSystem.Location = new System.Drawing.Point(220, 122);
            this.OriginatorSystem.Name = "OriginatorSystem";
            this.OriginatorSystem.Size = new System.Drawing.Size(380, 20);
            this.OriginatorSystem.TabIndex = 8;
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(220, 150);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.TabIndex = 9;
            this.LOGCOMMUNICATION.Text = "Log low level communication";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(220, 176);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.TabIndex = 10;
            this.LOGMESSAGES.Text = "Log message submission and reception";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 212);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 11;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 208);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 12;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 208);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 13;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // DorlaNexConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 248);
            this.Controls.Add(this.Host_LABEL);
            this.Controls.Add(this.Host);
            this.Controls.Add(this.Port_LABEL);
            this.Controls.Add(this.Port);
            this.Controls.Add(this.MmsVersion_LABEL);
            this.Controls.Add(this.MmsVersion);
            this.Controls.Add(this.AckRequest);
            this.Controls.Add(this.OriginatorSystem_LABEL);
            this.Controls.Add(this.OriginatorSystem);
            this.Controls.Add(this.LOGCOMMUNICATION);
            this.Controls.Add(this.LOGMESSAGES);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "DorlaNexConfigForm";
            this.Text = "MM4 connection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
