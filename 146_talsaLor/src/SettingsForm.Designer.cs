using System.Windows.Forms;

namespace talsaLor
{
    public class SettingsForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        private Button btnCancel;
        private Button btnOK;
        private TabControl tabControl1;
        private TabPage tabPage2;
        private TextBox textBHost;
        private Label textBHost_LABEL;
        private Label label5;
        private Label label1;

        public SettingsForm()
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
            btnCancel = new Button();
            btnOK = new Button();
            tabControl1 = new TabControl();
            tabPage2 = new TabPage();
            label1 = new Label();
            textBHost = new TextBox();
            textBHost_LABEL = new Label();
            label5 = new Label();
            tabControl1.SuspendLayout();
            tabPage2.SuspendLayout();
            SuspendLayout();
            // 
            // btnCancel
            // 
            btnCancel.Location = new System.Drawing.Point(436, 302);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(90, 26);
            btnCancel.TabIndex = 12;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            btnOK.Location = new System.Drawing.Point(337, 302);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(93, 26);
            btnOK.TabIndex = 11;
            btnOK.Text = "Ok";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Location = new System.Drawing.Point(4, 3);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(542, 288);
            tabControl1.TabIndex = 13;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(label1);
            tabPage2.Controls.Add(textBHost);
            tabPage2.Controls.Add(textBHost_LABEL);
            tabPage2.Controls.Add(label5);
            tabPage2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            tabPage2.Location = new System.Drawing.Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new System.Drawing.Size(534, 262);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "General";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(51, 157);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(328, 16);
            label1.TabIndex = 20;
            label1.Text = "Example: http://localhost:1165/WCFServiceForNG.svc";
            // 
            // textBHost
            // 
            textBHost.Location = new System.Drawing.Point(109, 121);
            textBHost.Name = "textBHost";
            textBHost.Size = new System.Drawing.Size(368, 22);
            textBHost.TabIndex = 19;
            textBHost.Text = "http://";
            // 
            // textBHost_LABEL
            // 
            textBHost_LABEL.AutoSize = true;
            textBHost_LABEL.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F,
                                                           System.Drawing.FontStyle.Regular,
                                                           System.Drawing.GraphicsUnit.Point,
                                                           ((byte) (0)));
            textBHost_LABEL.Location = new System.Drawing.Point(16, 124);
            textBHost_LABEL.Name = "textBHost_LABEL";
            textBHost_LABEL.RightToLeft = RightToLeft.No;
            textBHost_LABEL.Size = new System.Drawing.Size(87, 16);
            textBHost_LABEL.TabIndex = 17;
            textBHost_LABEL.Text = "Service URL:";
            textBHost_LABEL.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F,
                                                  System.Drawing.FontStyle.Regular,
                                                  System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            label5.Location = new System.Drawing.Point(18, 24);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(459, 32);
            label5.TabIndex = 14;
            label5.Text =
                "Please specify your WCF service setting that will accept the SMS sent by this\r\napplication. ";
            // 
            // SettingsForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(554, 340);
            Controls.Add(tabControl1);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Name = "SettingsForm";
            Text = "SettingsForm";
            tabControl1.ResumeLayout(false);
            tabPage2.ResumeLayout(false);
            tabPage2.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
