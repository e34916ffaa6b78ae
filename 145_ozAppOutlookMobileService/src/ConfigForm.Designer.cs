using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ozAppOutlookMobileService
{
	public class ConfigForm : Form
	{	
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.Button bOk;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabGeneral;
		private System.Windows.Forms.TextBox tbUsername;
		private System.Windows.Forms.Label tbUsername_LABEL;
		private System.Windows.Forms.TextBox tbPassword;
		private System.Windows.Forms.Label tbPassword_LABEL;
		private System.Windows.Forms.TextBox tbServiceName;
		private System.Windows.Forms.Label tbServiceName_LABEL;
		private System.Windows.Forms.TextBox tbMaxRecipients;
		private System.Windows.Forms.TextBox tbServiceAddress;
		private System.Windows.Forms.Label tbMaxRecipients_LABEL;
		private System.Windows.Forms.Label tbServiceAddress_LABEL;
		private System.Windows.Forms.TextBox tbMaxMessages;
		private System.Windows.Forms.Label tbMaxMessages_LABEL;
		private System.Windows.Forms.TextBox tbMaxLength;
		private System.Windows.Forms.Label tbMaxLength_LABEL;

		public ConfigForm()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null ) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.bCancel = new System.Windows.Forms.Button();
            this.bOk = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabGeneral = new System.Windows.Forms.TabPage();
            this.tbMaxLength_LABEL = new System.Windows.Forms.Label();
            this.tbMaxLength = new System.Windows.Forms.TextBox();
            this.tbUsername = new System.Windows.Forms.TextBox();
            this.tbUsername_LABEL = new System.Windows.Forms.Label();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.tbPassword_LABEL = new System.Windows.Forms.Label();
            this.tbServiceName = new System.Windows.Forms.TextBox();
            this.tbServiceName_LABEL = new System.Windows.Forms.Label();
            this.tbMaxRecipients = new System.Windows.Forms.TextBox();
            this.tbServiceAddress = new System.Windows.Forms.TextBox();
            this.tbMaxRecipients_LABEL = new System.Windows.Forms.Label();
            this.tbServiceAddress_LABEL = new System.Windows.Forms.Label();
            this.tbMaxMessages = new System.Windows.Forms.TextBox();
            this.tbMaxMessages_LABEL = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabGeneral.SuspendLayout();
            this.SuspendLayout();
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(500, 273);
            this.bCancel.Margin = new System.Windows.Forms.Padding(5);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(101, 30);
            this.bCancel.TabIndex = 7;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(389, 273);
            this.bOk.Margin = new System.Windows.Forms.Padding(5);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(101, 30);
            this.bOk.TabIndex = 6;
            this.bOk.Text = "Ok";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabGeneral);
            this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(238)));
            this.tabControl1.Location = new System.Drawing.Point(9, 7);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(596, 260);
            this.tabControl1.TabIndex = 5;
            // 
            // tabGeneral
            // 
            this.tabGeneral.Controls.Add(this.tbMaxLength_LABEL);
            this.tabGeneral.Controls.Add(this.tbMaxLength);
            this.tabGeneral.Controls.Add(this.tbUsername);
            this.tabGeneral.Controls.Add(this.tbUsername_LABEL);
            this.tabGeneral.Controls.Add(this.tbPassword);
            this.tabGeneral.Controls.Add(this.tbPassword_LABEL);
            this.tabGeneral.Controls.Add(this.tbServiceName);
            this.tabGeneral.Controls.Add(this.tbServiceName_LABEL);
            this.tabGeneral.Controls.Add(this.tbMaxRecipients);
            this.tabGeneral.Controls.Add(this.tbServiceAddress);
            this.tabGeneral.Controls.Add(this.tbMaxRecipients_LABEL);
            this.tabGeneral.Controls.Add(this.tbServiceAddress_LABEL);
            this.tabGeneral.Controls.Add(this.tbMaxMessages);
            this.tabGeneral.Controls.Add(this.tbMaxMessages_LABEL);
            this.tabGeneral.Location = new System.Drawing.Point(4, 25);
            this.tabGeneral.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tabGeneral.Name = "tabGeneral";
            this.tabGeneral.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tabGeneral.Size = new System.Drawing.Size(588, 231);
            this.tabGeneral.TabIndex = 0;
            this.tabGeneral.Text = "General";
            this.tabGeneral.UseVisualStyleBackColor = true;
            // 
            // tbMaxLength_LABEL
            // 
            this.tbMaxLength_LABEL.AutoSize = true;
            this.tbMaxLength_LABEL.Location = new System.Drawing.Point(9, 141);
            this.tbMaxLength_LABEL.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.tbMaxLength_LABEL.Name = "tbMaxLength_LABEL";
            this.tbMaxLength_LABEL.Size = new System.Drawing.Size(135, 16);
            this.tbMaxLength_LABEL.TabIndex = 27;
            this.tbMaxLength_LABEL.Text = "Max. message length";
            // 
            // tbMaxLength
            // 
            this.tbMaxLength.Location = new System.Drawing.Point(207, 138);
            this.tbMaxLength.Margin = new System.Windows.Forms.Padding(5);
            this.tbMaxLength.Name = "tbMaxLength";
            this.tbMaxLength.Size = new System.Drawing.Size(100, 22);
            this.tbMaxLength.TabIndex = 4;
            this.tbMaxLength.Text = "140";
            // 
            // tbUsername
            // 
            this.tbUsername.Location = new System.Drawing.Point(207, 170);
            this.tbUsername.Margin = new System.Windows.Forms.Padding(5);
            this.tbUsername.Name = "tbUsername";
            this.tbUsername.Size = new System.Drawing.Size(231, 22);
            this.tbUsername.TabIndex = 5;
            this.tbUsername.Text = "omsuser";
            // 
            // tbUsername_LABEL
            // 
            this.tbUsername_LABEL.AutoSize = true;
            this.tbUsername_LABEL.Location = new System.Drawing.Point(9, 173);
            this.tbUsername_LABEL.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.tbUsername_LABEL.Name = "tbUsername_LABEL";
            this.tbUsername_LABEL.Size = new System.Drawing.Size(74, 16);
            this.tbUsername_LABEL.TabIndex = 25;
            this.tbUsername_LABEL.Text = "Username:";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(207, 202);
            this.tbPassword.Margin = new System.Windows.Forms.Padding(5);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(231, 22);
            this.tbPassword.TabIndex = 6;
            this.tbPassword.Text = "omspass";
            // 
            // tbPassword_LABEL
            // 
            this.tbPassword_LABEL.AutoSize = true;
            this.tbPassword_LABEL.Location = new System.Drawing.Point(9, 205);
            this.tbPassword_LABEL.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.tbPassword_LABEL.Name = "tbPassword_LABEL";
            this.tbPassword_LABEL.Size = new System.Drawing.Size(71, 16);
            this.tbPassword_LABEL.TabIndex = 22;
            this.tbPassword_LABEL.Text = "Password:";
            // 
            // tbServiceName
            // 
            this.tbServiceName.Location = new System.Drawing.Point(207, 10);
            this.tbServiceName.Margin = new System.Windows.Forms.Padding(5);
            this.tbServiceName.Name = "tbServiceName";
            this.tbServiceName.Size = new System.Drawing.Size(364, 22);
            this.tbServiceName.TabIndex = 0;
            this.tbServiceName.Text = "Ozeki OMS";
            // 
            // tbServiceName_LABEL
            // 
            this.tbServiceName_LABEL.AutoSize = true;
            this.tbServiceName_LABEL.Location = new System.Drawing.Point(9, 13);
            this.tbServiceName_LABEL.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.tbServiceName_LABEL.Name = "tbServiceName_LABEL";
            this.tbServiceName_LABEL.Size = new System.Drawing.Size(94, 16);
            this.tbServiceName_LABEL.TabIndex = 21;
            this.tbServiceName_LABEL.Text = "Service name:";
            // 
            // tbMaxRecipients
            // 
            this.tbMaxRecipients.Location = new System.Drawing.Point(207, 74);
            this.tbMaxRecipients.Margin = new System.Windows.Forms.Padding(5);
            this.tbMaxRecipients.Name = "tbMaxRecipients";
            this.tbMaxRecipients.Size = new System.Drawing.Size(100, 22);
            this.tbMaxRecipients.TabIndex = 2;
            this.tbMaxRecipients.Text = "100";
            // 
            // tbServiceAddress
            // 
            this.tbServiceAddress.Location = new System.Drawing.Point(207, 42);
            this.tbServiceAddress.Margin = new System.Windows.Forms.Padding(5);
            this.tbServiceAddress.Name = "tbServiceAddress";
            this.tbServiceAddress.Size = new System.Drawing.Size(364, 22);
            this.tbServiceAddress.TabIndex = 1;
            this.tbServiceAddress.Text = "https://";
            // 
            // tbMaxRecipients_LABEL
            // 
            this.tbMaxRecipients_LABEL.AutoSize = true;
            this.tbMaxRecipients_LABEL.Location = new System.Drawing.Point(9, 77);
            this.tbMaxRecipients_LABEL.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.tbMaxRecipients_LABEL.Name = "tbMaxRecipients_LABEL";
            this.tbMaxRecipients_LABEL.Size = new System.Drawing.Size(183, 16);
            this.tbMaxRecipients_LABEL.TabIndex = 20;
            this.tbMaxRecipients_LABEL.Text = "Max. recipients per message:";
            // 
            // tbServiceAddress_LABEL
            // 
            this.tbServiceAddress_LABEL.AutoSize = true;
            this.tbServiceAddress_LABEL.Location = new System.Drawing.Point(9, 45);
            this.tbServiceAddress_LABEL.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.tbServiceAddress_LABEL.Name = "tbServiceAddress_LABEL";
            this.tbServiceAddress_LABEL.Size = new System.Drawing.Size(117, 16);
            this.tbServiceAddress_LABEL.TabIndex = 19;
            this.tbServiceAddress_LABEL.Text = "Listening address:";
            // 
            // tbMaxMessages
            // 
            this.tbMaxMessages.Location = new System.Drawing.Point(207, 106);
            this.tbMaxMessages.Margin = new System.Windows.Forms.Padding(5);
            this.tbMaxMessages.Name = "tbMaxMessages";
            this.tbMaxMessages.Size = new System.Drawing.Size(100, 22);
            this.tbMaxMessages.TabIndex = 3;
            this.tbMaxMessages.Text = "20";
            // 
            // tbMaxMessages_LABEL
            // 
            this.tbMaxMessages_LABEL.AutoSize = true;
            this.tbMaxMessages_LABEL.Location = new System.Drawing.Point(9, 109);
            this.tbMaxMessages_LABEL.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.tbMaxMessages_LABEL.Name = "tbMaxMessages_LABEL";
            this.tbMaxMessages_LABEL.Size = new System.Drawing.Size(162, 16);
            this.tbMaxMessages_LABEL.TabIndex = 16;
            this.tbMaxMessages_LABEL.Text = "Max. messages per send:";
            // 
            // ConfigForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(615, 312);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.tabControl1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ConfigForm";
            this.Text = "ConfigForm";
            this.tabControl1.ResumeLayout(false);
            this.tabGeneral.ResumeLayout(false);
            this.tabGeneral.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
