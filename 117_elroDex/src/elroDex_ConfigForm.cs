/*
 * Configuration window for the connection. It has labelled text boxes for credentials, local
 * endpoint, service name, phone number, polling period, operator and three per-service user IDs,
 * plus two logging check boxes, an auto-connect option, and OK and Cancel buttons. All controls
 * are private and are built in InitializeComponent.
 */
using System.Windows.Forms;

namespace elroDex
{
    public class elroDex_ConfigForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label Username_LABEL;
        private System.Windows.Forms.TextBox Username;
        private System.Windows.Forms.Label Password_LABEL;
        private System.Windows.Forms.TextBox Password;
        private System.Windows.Forms.Label LocalEndPoint_LABEL;
        private System.Windows.Forms.TextBox LocalEndPoint;
        private System.Windows.Forms.Label ServiceName_LABEL;
        private System.Windows.Forms.TextBox ServiceName;
        private System.Windows.Forms.Label Phonenumber_LABEL;
        private System.Windows.Forms.TextBox Phonenumber;
        private System.Windows.Forms.Label PollingPeriod_LABEL;
        private System.Windows.Forms.TextBox PollingPeriod;
        private System.Windows.Forms.Label Operator_LABEL;
        private System.Windows.Forms.TextBox Operator;
        private System.Windows.Forms.Label SmsNotificationUserID_LABEL;
        private System.Windows.Forms.TextBox SmsNotificationUserID;
        private System.Windows.Forms.Label SendSmsUserID_LABEL;
        private System.Windows.Forms.TextBox SendSmsUserID;
        private System.Windows.Forms.Label ReceiveSmsUserID_LABEL;
        private System.Windows.Forms.TextBox ReceiveSmsUserID;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public elroDex_ConfigForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the controls go with the form through
            // base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Lays the controls out in rows 28 pixels apart, with labels at x 12 and inputs at x 220.
        /// Layout is suspended while this runs. It also fills in a default endpoint, a default
        /// service name and a polling period of 1.
        /// </summary>
        private void InitializeComponent()
        {
            this.Username_LABEL = new System.Windows.Forms.Label();
            this.Username = new System.Windows.Forms.TextBox();
            this.Password_LABEL = new System.Windows.Forms.Label();
            this.Password = new System.Windows.Forms.TextBox();
            this.LocalEndPoint_LABEL = new System.Windows.Forms.Label();
            this.LocalEndPoint = new System.Windows.Forms.TextBox();
            this.ServiceName_LABEL = new System.Windows.Forms.Label();
            this.ServiceName = new System.Windows.Forms.TextBox();
            this.Phonenumber_LABEL = new System.Windows.Forms.Label();
            this.Phonenumber = new System.Windows.Forms.TextBox();
            this.PollingPeriod_LABEL = new System.Windows.Forms.Label();
            this.PollingPeriod = new System.Windows.Forms.TextBox();
            this.Operator_LABEL = new System.Windows.Forms.Label();
            this.Operator = new System.Windows.Forms.TextBox();
            this.SmsNotificationUserID_LABEL = new System.Windows.Forms.Label();
            this.SmsNotificationUserID = new System.Windows.Forms.TextBox();
            this.SendSmsUserID_LABEL = new System.Windows.Forms.Label();
            this.SendSmsUserID = new System.Windows.Forms.TextBox();
            this.ReceiveSmsUserID_LABEL = new System.Windows.Forms.Label();
            this.ReceiveSmsUserID = new System.Windows.Forms.TextBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Username_LABEL
            // 
            this.Username_LABEL.AutoSize = true;
            this.Username_LABEL.Location = new System.Drawing.Point(12, 15);
            this.Username_LABEL.Name = "Username_LABEL";
            this.Username_LABEL.TabIndex = 0;
            this.Username_LABEL.Text = "Username:";
            // 
            // Username
            // 
            this.Username.Location = new System.Drawing.Point(220, 12);
            this.Username.Name = "Username";
            this.Username.Size = new System.Drawing.Size(380, 20);
            this.Username.TabIndex = 1;
            // 
            // Password_LABEL
            // 
            this.Password_LABEL.AutoSize = true;
            this.Password_LABEL.Location = new System.Drawing.Point(12, 43);
            this.Password_LABEL.Name = "Password_LABEL";
            this.Password_LABEL.TabIndex = 2;
            this.Password_LABEL.Text = "Password:";
            // 
            // Password
            // 
            this.Password.Location = new System.Drawing.Point(220, 40);
            this.Password.Name = "Password";
            this.Password.Size = new System.Drawing.Size(380, 20);
            this.Password.TabIndex = 3;
            this.Password.PasswordChar = '*';
            // 
            // LocalEndPoint_LABEL
            // 
            this.LocalEndPoint_LABEL.AutoSize = true;
            this.LocalEndPoint_LABEL.Location = new System.Drawing.Point(12, 71);
            this.LocalEndPoint_LABEL.Name = "LocalEndPoint_LABEL";
            this.LocalEndPoint_LABEL.TabIndex = 4;
            this.LocalEndPoint_LABEL.Text = "Local end point:";
            // 
            // LocalEndPoint
            // 
            this.LocalEndPoint.Location = new System.Drawing.Point(220, 68);
            this.LocalEndPoint.Name = "LocalEndPoint";
            this.LocalEndPoint.Size = new System.Drawing.Size(380, 20);
            this.LocalEndPoint.TabIndex = 5;
            this.LocalEndPoint.Text = "http://localhost:8080";
            // 
            // ServiceName_LABEL
            // 
            this.ServiceName_LABEL.AutoSize = true;
            this.ServiceName_LABEL.Location = new System.Drawing.Point(12, 99);
            this.ServiceName_LABEL.Name = "ServiceName_LABEL";
            this.ServiceName_LABEL.TabIndex = 6;
            this.ServiceName_LABEL.Text = "Service name:";
            // 
            // ServiceName
            // 
            this.ServiceName.Location = new System.Drawing.Point(220, 96);
            this.ServiceName.Name = "ServiceName";
            this.ServiceName.Size = new System.Drawing.Size(380, 20);
            this.ServiceName.TabIndex = 7;
            this.ServiceName.Text = "SmsNotificationClient";
            // 
            // Phonenumber_LABEL
            // 
            this.Phonenumber_LABEL.AutoSize = true;
            this.Phonenumber_LABEL.Location = new System.Drawing.Point(12, 127);
            this.Phonenumber_LABEL.Name = "Phonenumber_LABEL";
            this.Phonenumber_LABEL.TabIndex = 8;
            this.Phonenumber_LABEL.Text = "Phone number:";
            // 
            // Phonenumber
            // 
            this.Phonenumber.Location = new System.Drawing.Point(220, 124);
            this.Phonenumber.Name = "Phonenumber";
            this.Phonenumber.Size = new System.Drawing.Size(380, 20);
            this.Phonenumber.TabIndex = 9;
            // 
            // PollingPeriod_LABEL
            // 
            this.PollingPeriod_LABEL.AutoSize = true;
            this.PollingPeriod_LABEL.Location = new System.Drawing.Point(12, 155);
            this.PollingPeriod_LABEL.Name = "PollingPeriod_LABEL";
            this.PollingPeriod_LABEL.TabIndex = 10;
            this.PollingPeriod_LABEL.Text = "Polling period:";
            // 
            // PollingPeriod
            // 
            this.PollingPeriod.Location = new System.Drawing.Point(220, 152);
            this.PollingPeriod.Name = "PollingPeriod";
            this.PollingPeriod.Size = new System.Drawing.Size(380, 20);
            this.PollingPeriod.TabIndex = 11;
            this.PollingPeriod.Text = "1";
            // 
            // Operator_LABEL
            // 
            this.Operator_LABEL.AutoSize = true;
            this.Operator_LABEL.Location = new System.Drawing.Point(12, 183);
            this.Operator_LABEL.Name = "Operator_LABEL";
            this.Operator_LABEL.TabIndex = 12;
            this.Operator_LABEL.Text = "Operator:";
            // 
            // Operator
            // 
            this.Operator.Location = new System.Drawing.Point(220, 180);
            this.Operator.Name = "Operator";
            this.Operator.Size = new System.Drawing.Size(380, 20);
            this.Operator.TabIndex = 13;
            // 
            // SmsNotificationUserID_LABEL
            // 
            this.SmsNotificationUserID_LABEL.AutoSize = true;
            this.SmsNotificationUserID_LABEL.Location = new System.Drawing.Point(12, 211);
            this.SmsNotificationUserID_LABEL.Name = "SmsNotificationUserID_LABEL";
            this.SmsNotificationUserID_LABEL.TabIndex = 14;
            this.SmsNotificationUserID_LABEL.Text = "SMS notification user ID:";
            // 
            // SmsNotificationUserID
            // 
            this.SmsNotificationUserID.Location = new System.Drawing.Point(220, 208);
            this.SmsNotificationUserID.Name = "SmsNotificationUserID";
            this.SmsNotificationUserID.Size = new System.Drawing.Size(380, 20);
            this.SmsNotificationUserID.TabIndex = 15;
            // 
            // SendSmsUserID_LABEL
            // 
            this.SendSmsUserID_LABEL.AutoSize = true;
            this.SendSmsUserID_LABEL.Location = new System.Drawing.Point(12, 239);
            this.SendSmsUserID_LABEL.Name = "SendSmsUserID_LABEL";
            this.SendSmsUserID_LABEL.TabIndex = 16;
            this.SendSmsUserID_LABEL.Text = "Send SMS user ID:";
            // 
            // SendSmsUserID
            // 
            this.SendSmsUserID.Location = new System.Drawing.Point(220, 236);
            this.SendSmsUserID.Name = "SendSmsUserID";
            this.SendSmsUserID.Size = new System.Drawing.Size(380, 20);
            this.SendSmsUserID.TabIndex = 17;
            // 
            // ReceiveSmsUserID_LABEL
            // 
            this.ReceiveSmsUserID_LABEL.AutoSize = true;
            this.ReceiveSmsUserID_LABEL.Location = new System.Drawing.Point(12, 267);
            this.ReceiveSmsUserID_LABEL.Name = "ReceiveSmsUserID_LABEL";
            this.ReceiveSmsUserID_LABEL.TabIndex = 18;
            this.ReceiveSmsUserID_LABEL.Text = "Receive SMS user ID:";
            // 
            // ReceiveSmsUserID
            // 
            this.ReceiveSmsUserID.Location = new System.Drawing.Point(220, 264);
            this.ReceiveSmsUserID.Name = "ReceiveSmsUserID";
            this.ReceiveSmsUserID.Size = new System.Drawing.Size(380, 20);
            this.ReceiveSmsUserID.TabIndex = 19;
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(220, 292);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.TabIndex = 20;
            this.LOGCOMMUNICATION.Text = "Log low level communication";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(220, 318);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.TabIndex = 21;
            this.LOGMESSAGES.Text = "Log message submission and reception";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 354);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 22;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 350);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 23;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 350);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 24;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // elroDex_ConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 390);
            this.Controls.Add(this.Username_LABEL);
            this.Controls.Add(this.Username);
            this.Controls.Add(this.Password_LABEL);
            this.Controls.Add(this.Password);
            this.Controls.Add(this.LocalEndPoint_LABEL);
            this.Controls.Add(this.LocalEndPoint);
            this.Controls.Add(this.ServiceName_LABEL);
            this.Controls.Add(this.ServiceName);
            this.Controls.Add(this.Phonenumber_LABEL);
            this.Controls.Add(this.Phonenumber);
            this.Controls.Add(this.PollingPeriod_LABEL);
            this.Controls.Add(this.PollingPeriod);
            this.Controls.Add(this.Operator_LABEL);
            this.Controls.Add(this.Operator);
            this.Controls.Add(this.SmsNotificationUserID_LABEL);
            this.Controls.Add(this.SmsNotificationUserID);
            this.Controls.Add(this.SendSmsUserID_LABEL);
            this.Controls.Add(this.SendSmsUserID);
            this.Controls.Add(this.ReceiveSmsUserID_LABEL);
            this.Controls.Add(this.ReceiveSmsUserID);
            this.Controls.Add(this.LOGCOMMUNICATION);
            this.Controls.Add(this.LOGMESSAGES);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "elroDex_ConfigForm";
            this.Text = "TDC CPS connection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
