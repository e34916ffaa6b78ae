/*
 * A Windows Forms dialog that holds the module's settings: an SQL Server connection string, a
 * batch size and two switches. Main returns the form to the host as a settings page and saves it
 * to or loads it from a file. The getters below only read the current control values, so the send
 * engine sees changes only when Main copies them over on enable.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace fenriBex
{
    public class ConfigForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.TextBox ConnectionString;
        private System.Windows.Forms.Label ConnectionString_LABEL;
        private System.Windows.Forms.Button bCancel;
        private CheckBox UPDATEAFTERSELECT;
        private CheckBox STOREREFINFO;
        private TextBox BATCHSIZE;
        private Label BATCHSIZE_LABEL;

        public ConfigForm()
        {
            InitializeComponent();

        }

       public string GetConnectionString()
        {
            return this.ConnectionString.Text;
        }

       public bool UpdateAfterSelect()
        {
            return UPDATEAFTERSELECT.Checked;
        }

        /// <summary>
        /// Falls back to 5000 when the text is not a whole number, overflows int or is below 1. For
        /// example, "abc", "0" and "99999999999" all give 5000, while "200" gives 200.
        /// </summary>
        public int GetBatchSize()
        {
            int lsize = 5000;
            try
            {
                lsize = int.Parse(BATCHSIZE.Text);
                if (lsize < 1) lsize = 5000;
            }
            catch (Exception)
            {
                return lsize;
            }
            
            return lsize;
        }

        public bool StoreMessageReferences()
        {
            return STOREREFINFO.Checked;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls. The initial texts set here, the connection string and
        /// 5000, stay in effect when OnInit finds no saved settings file to load.
        /// </summary>
        private void InitializeComponent()
        {
            this.bOk = new System.Windows.Forms.Button();
            this.ConnectionString = new System.Windows.Forms.TextBox();
            this.ConnectionString_LABEL = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.UPDATEAFTERSELECT = new System.Windows.Forms.CheckBox();
            this.STOREREFINFO = new System.Windows.Forms.CheckBox();
            this.BATCHSIZE = new System.Windows.Forms.TextBox();
            this.BATCHSIZE_LABEL = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(281, 214);
            this.bOk.Margin = new System.Windows.Forms.Padding(5);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(101, 30);
            this.bOk.TabIndex = 22;
            this.bOk.Text = "Ok";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // ConnectionString
            // 
            this.ConnectionString.Location = new System.Drawing.Point(17, 36);
            this.ConnectionString.Margin = new System.Windows.Forms.Padding(5);
            this.ConnectionString.Multiline = true;
            this.ConnectionString.Name = "ConnectionString";
            this.ConnectionString.Size = new System.Drawing.Size(484, 87);
            this.ConnectionString.TabIndex = 24;
            this.ConnectionString.Text = "Server=.\\SQLEXPRESS;User ID=ozekiuser;password=ozekipass;Database=ozeki;Persist S" +
    "ecurity Info=True";
            // 
            // ConnectionString_LABEL
            // 
            this.ConnectionString_LABEL.AutoSize = true;
            this.ConnectionString_LABEL.Location = new System.Drawing.Point(14, 14);
            this.ConnectionString_LABEL.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.ConnectionString_LABEL.Name = "ConnectionString_LABEL";
            this.ConnectionString_LABEL.Size = new System.Drawing.Size(206, 16);
            this.ConnectionString_LABEL.TabIndex = 25;
            this.ConnectionString_LABEL.Text = "MS SQL Server connection string:";
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(392, 214);
            this.bCancel.Margin = new System.Windows.Forms.Padding(5);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(107, 30);
            this.bCancel.TabIndex = 23;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // UPDATEAFTERSELECT
            // 
            this.UPDATEAFTERSELECT.AutoSize = true;
            this.UPDATEAFTERSELECT.Location = new System.Drawing.Point(17, 168);
            this.UPDATEAFTERSELECT.Name = "UPDATEAFTERSELECT";
            this.UPDATEAFTERSELECT.Size = new System.Drawing.Size(322, 20);
            this.UPDATEAFTERSELECT.TabIndex = 26;
            this.UPDATEAFTERSELECT.Text = "Update message state to 2 after successful select";
            this.UPDATEAFTERSELECT.UseVisualStyleBackColor = true;
            // 
            // STOREREFINFO
            // 
            this.STOREREFINFO.AutoSize = true;
            this.STOREREFINFO.Location = new System.Drawing.Point(17, 191);
            this.STOREREFINFO.Name = "STOREREFINFO";
            this.STOREREFINFO.Size = new System.Drawing.Size(332, 20);
            this.STOREREFINFO.TabIndex = 27;
            this.STOREREFINFO.Text = "Save message reference information into database";
            this.STOREREFINFO.UseVisualStyleBackColor = true;
            // 
            // BATCHSIZE
            // 
            this.BATCHSIZE.Location = new System.Drawing.Point(300, 137);
            this.BATCHSIZE.Name = "BATCHSIZE";
            this.BATCHSIZE.Size = new System.Drawing.Size(82, 22);
            this.BATCHSIZE.TabIndex = 28;
            this.BATCHSIZE.Text = "5000";
            // 
            // BATCHSIZE_LABEL
            // 
            this.BATCHSIZE_LABEL.AutoSize = true;
            this.BATCHSIZE_LABEL.Location = new System.Drawing.Point(14, 140);
            this.BATCHSIZE_LABEL.Name = "BATCHSIZE_LABEL";
            this.BATCHSIZE_LABEL.Size = new System.Drawing.Size(287, 16);
            this.BATCHSIZE_LABEL.TabIndex = 29;
            this.BATCHSIZE_LABEL.Text = "The number of messages to send in one round:";
            // 
            // ConfigForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(513, 253);
            this.Controls.Add(this.BATCHSIZE_LABEL);
            this.Controls.Add(this.BATCHSIZE);
            this.Controls.Add(this.STOREREFINFO);
            this.Controls.Add(this.UPDATEAFTERSELECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.ConnectionString);
            this.Controls.Add(this.ConnectionString_LABEL);
            this.Controls.Add(this.bCancel);
            this.Name = "ConfigForm";
            this.Text = "ConfigForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
