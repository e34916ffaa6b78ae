/*
 * Defines the driver's Windows Forms configuration dialog. The General tab holds the listener URL,
 * the messaging token and the sender number, and the Logging tab holds the log options; an
 * auto-connect box and OK and Cancel buttons sit below the tabs. Main creates the dialog once and
 * hands it out through OnGetConfigformControl. The text box names tWebServerUrl, tMessagingToken
 * and tPhoneNumber are the same keys that TropoConfig.Configure reads.
 */
using System.Linq;
using System.Windows.Forms;

namespace ozDrvTropo
{
    public class ozDriverTropoConfigForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.CheckBox ZipRotatedFiles;
        /// <summary>
        /// Set read-only below, so the log directory is shown but cannot be typed into.
        /// </summary>
        private System.Windows.Forms.TextBox LOGDIRECTORY;
        private System.Windows.Forms.Label LOGDIRECTORY_LABEL;
        private System.Windows.Forms.TextBox LOGHISTORYCOUNT;
        private System.Windows.Forms.Label LOGMAXFILESIZE_LABEL;
        private System.Windows.Forms.Label LOGHISTORYCOUNT_LABEL;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox LOGMAXFILESIZE;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.GroupBox groupBox2;
        /// <summary>
        /// Its name is the tPhoneNumber key, which becomes SendFromNumber, the originator of every
        /// outbound message.
        /// </summary>
        private System.Windows.Forms.TextBox tPhoneNumber;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox tMessagingToken;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tWebServerUrl;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;

        public ozDriverTropoConfigForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the components container only when disposing is true, then lets the base Form
        /// release its controls.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            bOk = new Button();
            AUTOCONNECT = new CheckBox();
            bCancel = new Button();
            tabPage3 = new TabPage();
            groupBox4 = new GroupBox();
            ZipRotatedFiles = new CheckBox();
            LOGDIRECTORY = new TextBox();
            LOGDIRECTORY_LABEL = new Label();
            LOGHISTORYCOUNT = new TextBox();
            LOGMAXFILESIZE_LABEL = new Label();
            LOGHISTORYCOUNT_LABEL = new Label();
            label11 = new Label();
            LOGMAXFILESIZE = new TextBox();
            groupBox3 = new GroupBox();
            label9 = new Label();
            LOGMESSAGES = new CheckBox();
            LOGCOMMUNICATION = new CheckBox();
            tabPage1 = new TabPage();
            groupBox2 = new GroupBox();
            tPhoneNumber = new TextBox();
            label6 = new Label();
            label5 = new Label();
            groupBox1 = new GroupBox();
            tMessagingToken = new TextBox();
            label4 = new Label();
            label3 = new Label();
            tWebServerUrl = new TextBox();
            label2 = new Label();
            label1 = new Label();
            tabControl1 = new TabControl();
            tabPage3.SuspendLayout();
            groupBox4.SuspendLayout();
            groupBox3.SuspendLayout();
            tabPage1.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox1.SuspendLayout();
            tabControl1.SuspendLayout();
            SuspendLayout();
            // 
            // bOk
            // 
            bOk.Location = new System.Drawing.Point(436, 308);
            bOk.Margin = new Padding(3, 2, 3, 2);
            bOk.Name = "bOk";
            bOk.Size = new System.Drawing.Size(69, 27);
            bOk.TabIndex = 47;
            bOk.Text = "OK";
            bOk.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            AUTOCONNECT.AutoSize = true;
            AUTOCONNECT.Location = new System.Drawing.Point(19, 312);
            AUTOCONNECT.Margin = new Padding(3, 2, 3, 2);
            AUTOCONNECT.Name = "AUTOCONNECT";
            AUTOCONNECT.Size = new System.Drawing.Size(183, 17);
            AUTOCONNECT.TabIndex = 46;
            AUTOCONNECT.Text = "Connect automatically on startup.";
            AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            bCancel.Location = new System.Drawing.Point(511, 308);
            bCancel.Margin = new Padding(3, 2, 3, 2);
            bCancel.Name = "bCancel";
            bCancel.Size = new System.Drawing.Size(73, 27);
            bCancel.TabIndex = 48;
            bCancel.Text = "Cancel";
            bCancel.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            tabPage3.Controls.Add(groupBox4);
            tabPage3.Controls.Add(groupBox3);
            tabPage3.Location = new System.Drawing.Point(4, 22);
            tabPage3.Name = "tabPage3";
            tabPage3.Padding = new Padding(3);
            tabPage3.Size = new System.Drawing.Size(597, 272);
            tabPage3.TabIndex = 2;
            tabPage3.Text = "Logging";
            tabPage3.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(ZipRotatedFiles);
            groupBox4.Controls.Add(LOGDIRECTORY);
            groupBox4.Controls.Add(LOGDIRECTORY_LABEL);
            groupBox4.Controls.Add(LOGHISTORYCOUNT);
            groupBox4.Controls.Add(LOGMAXFILESIZE_LABEL);
            groupBox4.Controls.Add(LOGHISTORYCOUNT_LABEL);
            groupBox4.Controls.Add(label11);
            groupBox4.Controls.Add(LOGMAXFILESIZE);
            groupBox4.Location = new System.Drawing.Point(11, 134);
            groupBox4.Margin = new Padding(3, 2, 3, 2);
            groupBox4.Name = "groupBox4";
            groupBox4.Padding = new Padding(3, 2, 3, 2);
            groupBox4.Size = new System.Drawing.Size(565, 122);
            groupBox4.TabIndex = 3;
            groupBox4.TabStop = false;
            groupBox4.Text = "Log file settings";
            // 
            // ZipRotatedFiles
            // 
            ZipRotatedFiles.AutoSize = true;
            ZipRotatedFiles.Location = new System.Drawing.Point(207, 84);
            ZipRotatedFiles.Name = "ZipRotatedFiles";
            ZipRotatedFiles.Size = new System.Drawing.Size(167, 17);
            ZipRotatedFiles.TabIndex = 34;
            ZipRotatedFiles.Text = "Compress rotated files with zip";
            ZipRotatedFiles.UseVisualStyleBackColor = true;
            // 
            // LOGDIRECTORY
            // 
            LOGDIRECTORY.Location = new System.Drawing.Point(115, 26);
            LOGDIRECTORY.Margin = new Padding(3, 2, 3, 2);
            LOGDIRECTORY.Name = "LOGDIRECTORY";
            LOGDIRECTORY.ReadOnly = true;
            LOGDIRECTORY.Size = new System.Drawing.Size(435, 20);
            LOGDIRECTORY.TabIndex = 25;
            // 
            // LOGDIRECTORY_LABEL
            // 
            LOGDIRECTORY_LABEL.AutoSize = true;
            LOGDIRECTORY_LABEL.Location = new System.Drawing.Point(15, 29);
            LOGDIRECTORY_LABEL.Name = "LOGDIRECTORY_LABEL";
            LOGDIRECTORY_LABEL.Size = new System.Drawing.Size(71, 13);
            LOGDIRECTORY_LABEL.TabIndex = 6;
            LOGDIRECTORY_LABEL.Text = "Log directory:";
            // 
            // LOGHISTORYCOUNT
            // 
            LOGHISTORYCOUNT.Location = new System.Drawing.Point(138, 82);
            LOGHISTORYCOUNT.Margin = new Padding(3, 2, 3, 2);
            LOGHISTORYCOUNT.Name = "LOGHISTORYCOUNT";
            LOGHISTORYCOUNT.Size = new System.Drawing.Size(33, 20);
            LOGHISTORYCOUNT.TabIndex = 4;
            // 
            // LOGMAXFILESIZE_LABEL
            // 
            LOGMAXFILESIZE_LABEL.AutoSize = true;
            LOGMAXFILESIZE_LABEL.Location = new System.Drawing.Point(15, 59);
            LOGMAXFILESIZE_LABEL.Name = "LOGMAXFILESIZE_LABEL";
            LOGMAXFILESIZE_LABEL.Size = new System.Drawing.Size(108, 13);
            LOGMAXFILESIZE_LABEL.TabIndex = 4;
            LOGMAXFILESIZE_LABEL.Text = "Maximum log file size:";
            // 
            // LOGHISTORYCOUNT_LABEL
            // 
            LOGHISTORYCOUNT_LABEL.AutoSize = true;
            LOGHISTORYCOUNT_LABEL.Location = new System.Drawing.Point(15, 85);
            LOGHISTORYCOUNT_LABEL.Name = "LOGHISTORYCOUNT_LABEL";
            LOGHISTORYCOUNT_LABEL.Size = new System.Drawing.Size(116, 13);
            LOGHISTORYCOUNT_LABEL.TabIndex = 3;
            LOGHISTORYCOUNT_LABEL.Text = "Number of rotated files:";
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new System.Drawing.Point(204, 59);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(20, 13);
            label11.TabIndex = 2;
            label11.Text = "kB";
            // 
            // LOGMAXFILESIZE
            // 
            LOGMAXFILESIZE.Location = new System.Drawing.Point(138, 56);
            LOGMAXFILESIZE.Margin = new Padding(3, 2, 3, 2);
            LOGMAXFILESIZE.Name = "LOGMAXFILESIZE";
            LOGMAXFILESIZE.Size = new System.Drawing.Size(63, 20);
            LOGMAXFILESIZE.TabIndex = 3;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(label9);
            groupBox3.Controls.Add(LOGMESSAGES);
            groupBox3.Controls.Add(LOGCOMMUNICATION);
            groupBox3.Location = new System.Drawing.Point(11, 1);
            groupBox3.Margin = new Padding(3, 2, 3, 2);
            groupBox3.Name = "groupBox3";
            groupBox3.Padding = new Padding(3, 2, 3, 2);
            groupBox3.Size = new System.Drawing.Size(565, 131);
            groupBox3.TabIndex = 2;
            groupBox3.TabStop = false;
            groupBox3.Text = "Logging";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new System.Drawing.Point(12, 28);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(402, 26);
            label9.TabIndex = 2;
            label9.Text = "A detailed communication log can be maintained for this connection. Please specify \r\nthe logging options. Enabling this feature helps in resolving problems.\r\n";
            // 
            // LOGMESSAGES
            // 
            LOGMESSAGES.AutoSize = true;
            LOGMESSAGES.Location = new System.Drawing.Point(15, 68);
            LOGMESSAGES.Margin = new Padding(3, 2, 3, 2);
            LOGMESSAGES.Name = "LOGMESSAGES";
            LOGMESSAGES.Size = new System.Drawing.Size(307, 17);
            LOGMESSAGES.TabIndex = 1;
            LOGMESSAGES.Text = "Log sent and received messages in human readable format.";
            LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // LOGCOMMUNICATION
            // 
            LOGCOMMUNICATION.AutoSize = true;
            LOGCOMMUNICATION.Location = new System.Drawing.Point(15, 95);
            LOGCOMMUNICATION.Margin = new Padding(3, 2, 3, 2);
            LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            LOGCOMMUNICATION.Size = new System.Drawing.Size(165, 17);
            LOGCOMMUNICATION.TabIndex = 2;
            LOGCOMMUNICATION.Text = "Log low level communication.";
            LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(groupBox2);
            tabPage1.Controls.Add(groupBox1);
            tabPage1.Location = new System.Drawing.Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new System.Drawing.Size(597, 272);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "General";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(tPhoneNumber);
            groupBox2.Controls.Add(label6);
            groupBox2.Controls.Add(label5);
            groupBox2.Location = new System.Drawing.Point(7, 169);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(584, 97);
            groupBox2.TabIndex = 1;
            groupBox2.TabStop = false;
            groupBox2.Text = "Phone number";
            // 
            // tPhoneNumber
            // 
            tPhoneNumber.Location = new System.Drawing.Point(109, 54);
            tPhoneNumber.Name = "tPhoneNumber";
            tPhoneNumber.Size = new System.Drawing.Size(115, 20);
            tPhoneNumber.TabIndex = 6;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(13, 57);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(79, 13);
            label6.TabIndex = 1;
            label6.Text = "Phone number:";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(10, 18);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(547, 26);
            label5.TabIndex = 0;
            label5.Text = "Please specify your phone number associated with Tropo. This phone number will be the originator of the outbound\r\nmessages.";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(tMessagingToken);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(tWebServerUrl);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(label1);
            groupBox1.Location = new System.Drawing.Point(7, 7);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(584, 155);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "General";
            // 
            // tMessagingToken
            // 
            tMessagingToken.Location = new System.Drawing.Point(109, 117);
            tMessagingToken.Name = "tMessagingToken";
            tMessagingToken.Size = new System.Drawing.Size(281, 20);
            tMessagingToken.TabIndex = 5;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(13, 120);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(91, 13);
            label4.TabIndex = 4;
            label4.Text = "Messaging token:";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(10, 92);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(328, 13);
            label3.TabIndex = 3;
            label3.Text = "Please specify the messaging token which you received from Tropo.";
            // 
            // tWebServerUrl
            // 
            tWebServerUrl.Location = new System.Drawing.Point(109, 58);
            tWebServerUrl.Name = "tWebServerUrl";
            tWebServerUrl.Size = new System.Drawing.Size(281, 20);
            tWebServerUrl.TabIndex = 2;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(13, 61);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(87, 13);
            label2.TabIndex = 1;
            label2.Text = "Webserver URL:";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(10, 20);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(552, 26);
            label1.TabIndex = 0;
            label1.Text = "The built-in webserver of this provider will listen on this specified URL. You have to configure your Tropo connection\r\nto send the HTTP requests to this URL.";
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage3);
            tabControl1.Location = new System.Drawing.Point(4, 5);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(605, 298);
            tabControl1.TabIndex = 49;
            // 
            // ozDriverTropoConfigForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(612, 340);
            Controls.Add(bOk);
            Controls.Add(AUTOCONNECT);
            Controls.Add(bCancel);
            Controls.Add(tabControl1);
            Name = "ozDriverTropoConfigForm";
            Text = "ozDriverTropoConfigForm";
            tabPage3.ResumeLayout(false);
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            tabPage1.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            tabControl1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion

    }
}
