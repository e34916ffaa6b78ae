/*
 * Lays out a scrollable settings dialog for an SQL address book. It holds the database type,
 * connection string and date format, one multiline box for each load, create, delete, update, add
 * or remove statement, an auto-connect checkbox, and OK and Cancel buttons.
 */
using System.Windows.Forms;

namespace zennoZa
{
    public class ConfigForm : Form
    {
        /// <summary>
        /// Stays null because InitializeComponent creates no components, so Dispose only passes
        /// disposing on to the base Form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label ConnectionType_LABEL;
        /// <summary>
        /// InitializeComponent sets this to DropDownList, so only Odbc, OleDb, Oracle or SQLServer
        /// can be picked and nothing can be typed.
        /// </summary>
        private System.Windows.Forms.ComboBox ConnectionType;
        private System.Windows.Forms.Label ConnectionString_LABEL;
        private System.Windows.Forms.TextBox ConnectionString;
        private System.Windows.Forms.Label DateFormatString_LABEL;
        private System.Windows.Forms.TextBox DateFormatString;
        private System.Windows.Forms.Label SQLCLoad_LABEL;
        private System.Windows.Forms.TextBox SQLCLoad;
        private System.Windows.Forms.Label SQLCCreate_LABEL;
        private System.Windows.Forms.TextBox SQLCCreate;
        private System.Windows.Forms.Label SQLCDelete_LABEL;
        private System.Windows.Forms.TextBox SQLCDelete;
        private System.Windows.Forms.Label SQLCUpdate_LABEL;
        private System.Windows.Forms.TextBox SQLCUpdate;
        private System.Windows.Forms.Label SQLGLoad_LABEL;
        private System.Windows.Forms.TextBox SQLGLoad;
        private System.Windows.Forms.Label SQLGCreate_LABEL;
        private System.Windows.Forms.TextBox SQLGCreate;
        private System.Windows.Forms.Label SQLGDelete_LABEL;
        private System.Windows.Forms.TextBox SQLGDelete;
        private System.Windows.Forms.Label SQLGUpdate_LABEL;
        private System.Windows.Forms.TextBox SQLGUpdate;
        private System.Windows.Forms.Label SQLMLoad_LABEL;
        private System.Windows.Forms.TextBox SQLMLoad;
        private System.Windows.Forms.Label SQLMAdd_LABEL;
        private System.Windows.Forms.TextBox SQLMAdd;
        private System.Windows.Forms.Label SQLMRemove_LABEL;
        private System.Windows.Forms.TextBox SQLMRemove;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public ConfigForm()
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
        /// Labels sit at x=12 and editors at x=220; each 60-pixel multiline box starts 68 pixels
        /// below the one before, e.g. 136+68=204. The last row ends at 890+27=917, beyond the
        /// 640-pixel client height, and AutoScroll covers that with a scroll bar. SuspendLayout and
        /// ResumeLayout bracket the setup so that layout runs once, at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.ConnectionType_LABEL = new System.Windows.Forms.Label();
            this.ConnectionType = new System.Windows.Forms.ComboBox();
            this.ConnectionString_LABEL = new System.Windows.Forms.Label();
            this.ConnectionString = new System.Windows.Forms.TextBox();
            this.DateFormatString_LABEL = new System.Windows.Forms.Label();
            this.DateFormatString = new System.Windows.Forms.TextBox();
            this.SQLCLoad_LABEL = new System.Windows.Forms.Label();
            this.SQLCLoad = new System.Windows.Forms.TextBox();
            this.SQLCCreate_LABEL = new System.Windows.Forms.Label();
            this.SQLCCreate = new System.Windows.Forms.TextBox();
            this.SQLCDelete_LABEL = new System.Windows.Forms.Label();
            this.SQLCDelete = new System.Windows.Forms.TextBox();
            this.SQLCUpdate_LABEL = new System.Windows.Forms.Label();
            this.SQLCUpdate = new System.Windows.Forms.TextBox();
            this.SQLGLoad_LABEL = new System.Windows.Forms.Label();
            this.SQLGLoad = new System.Windows.Forms.TextBox();
            this.SQLGCreate_LABEL = new System.Windows.Forms.Label();
            this.SQLGCreate = new System.Windows.Forms.TextBox();
            this.SQLGDelete_LABEL = new System.Windows.Forms.Label();
            this.SQLGDelete = new System.Windows.Forms.TextBox();
            this.SQLGUpdate_LABEL = new System.Windows.Forms.Label();
            this.SQLGUpdate = new System.Windows.Forms.TextBox();
            this.SQLMLoad_LABEL = new System.Windows.Forms.Label();
            this.SQLMLoad = new System.Windows.Forms.TextBox();
            this.SQLMAdd_LABEL = new System.Windows.Forms.Label();
            this.SQLMAdd = new System.Windows.Forms.TextBox();
            this.SQLMRemove_LABEL = new System.Windows.Forms.Label();
            this.SQLMRemove = new System.Windows.Forms.TextBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ConnectionType_LABEL
            // 
            this.ConnectionType_LABEL.AutoSize = true;
            this.ConnectionType_LABEL.Location = new System.Drawing.Point(12, 15);
            this.ConnectionType_LABEL.Name = "ConnectionType_LABEL";
            this.ConnectionType_LABEL.TabIndex = 0;
            this.ConnectionType_LABEL.Text = "Connection type:";
            // 
            // ConnectionType
            // 
            this.ConnectionType.Location = new System.Drawing.Point(220, 12);
            this.ConnectionType.Name = "ConnectionType";
            this.ConnectionType.Size = new System.Drawing.Size(380, 20);
            this.ConnectionType.TabIndex = 1;
            this.ConnectionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ConnectionType.Items.AddRange(new object[] { "Odbc", "OleDb", "Oracle", "SQLServer" });
            // 
            // ConnectionString_LABEL
            // 
            this.ConnectionString_LABEL.AutoSize = true;
            this.ConnectionString_LABEL.Location = new System.Drawing.Point(12, 43);
            this.ConnectionString_LABEL.Name = "ConnectionString_LABEL";
            this.ConnectionString_LABEL.TabIndex = 2;
            this.ConnectionString_LABEL.Text = "Connection string:";
            // 
            // ConnectionString
            // 
            this.ConnectionString.Location = new System.Drawing.Point(220, 40);
            this.ConnectionString.Name = "ConnectionString";
            this.ConnectionString.Size = new System.Drawing.Size(380, 60);
            this.ConnectionString.TabIndex = 3;
            this.ConnectionString.Multiline = true;
            this.ConnectionString.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // DateFormatString_LABEL
            // 
            this.DateFormatString_LABEL.AutoSize = true;
            this.DateFormatString_LABEL.Location = new System.Drawing.Point(12, 111);
            this.DateFormatString_LABEL.Name = "DateFormatString_LABEL";
            this.DateFormatString_LABEL.TabIndex = 4;
            this.DateFormatString_LABEL.Text = "Date format:";
            // 
            // DateFormatString
            // 
            this.DateFormatString.Location = new System.Drawing.Point(220, 108);
            this.DateFormatString.Name = "DateFormatString";
            this.DateFormatString.Size = new System.Drawing.Size(380, 20);
            this.DateFormatString.TabIndex = 5;
            // 
            // SQLCLoad_LABEL
            // 
            this.SQLCLoad_LABEL.AutoSize = true;
            this.SQLCLoad_LABEL.Location = new System.Drawing.Point(12, 139);
            this.SQLCLoad_LABEL.Name = "SQLCLoad_LABEL";
            this.SQLCLoad_LABEL.TabIndex = 6;
            this.SQLCLoad_LABEL.Text = "Load contacts:";
            // 
            // SQLCLoad
            // 
            this.SQLCLoad.Location = new System.Drawing.Point(220, 136);
            this.SQLCLoad.Name = "SQLCLoad";
            this.SQLCLoad.Size = new System.Drawing.Size(380, 60);
            this.SQLCLoad.TabIndex = 7;
            this.SQLCLoad.Multiline = true;
            this.SQLCLoad.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // SQLCCreate_LABEL
            // 
            this.SQLCCreate_LABEL.AutoSize = true;
            this.SQLCCreate_LABEL.Location = new System.Drawing.Point(12, 207);
            this.SQLCCreate_LABEL.Name = "SQLCCreate_LABEL";
            this.SQLCCreate_LABEL.TabIndex = 8;
            this.SQLCCreate_LABEL.Text = "Create contact:";
            // 
            // SQLCCreate
            // 
            this.SQLCCreate.Location = new System.Drawing.Point(220, 204);
            this.SQLCCreate.Name = "SQLCCreate";
            this.SQLCCreate.Size = new System.Drawing.Size(380, 60);
            this.SQLCCreate.TabIndex = 9;
            this.SQLCCreate.Multiline = true;
            this.SQLCCreate.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // SQLCDelete_LABEL
            // 
            this.SQLCDelete_LABEL.AutoSize = true;
            this.SQLCDelete_LABEL.Location = new System.Drawing.Point(12, 275);
            this.SQLCDelete_LABEL.Name = "SQLCDelete_LABEL";
            this.SQLCDelete_LABEL.TabIndex = 10;
            this.SQLCDelete_LABEL.Text = "Delete contact:";
            // 
            // SQLCDelete
            // 
            this.SQLCDelete.Location = new System.Drawing.Point(220, 272);
            this.SQLCDelete.Name = "SQLCDelete";
            this.SQLCDelete.Size = new System.Drawing.Size(380, 60);
            this.SQLCDelete.TabIndex = 11;
            this.SQLCDelete.Multiline = true;
            this.SQLCDelete.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // SQLCUpdate_LABEL
            // 
            this.SQLCUpdate_LABEL.AutoSize = true;
            this.SQLCUpdate_LABEL.Location = new System.Drawing.Point(12, 343);
            this.SQLCUpdate_LABEL.Name = "SQLCUpdate_LABEL";
            this.SQLCUpdate_LABEL.TabIndex = 12;
            this.SQLCUpdate_LABEL.Text = "Update contact:";
            // 
            // SQLCUpdate
            // 
            this.SQLCUpdate.Location = new System.Drawing.Point(220, 340);
            this.SQLCUpdate.Name = "SQLCUpdate";
            this.SQLCUpdate.Size = new System.Drawing.Size(380, 60);
            this.SQLCUpdate.TabIndex = 13;
            this.SQLCUpdate.Multiline = true;
            this.SQLCUpdate.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // SQLGLoad_LABEL
            // 
            this.SQLGLoad_LABEL.AutoSize = true;
            this.SQLGLoad_LABEL.Location = new System.Drawing.Point(12, 411);
            this.SQLGLoad_LABEL.Name = "SQLGLoad_LABEL";
            this.SQLGLoad_LABEL.TabIndex = 14;
            this.SQLGLoad_LABEL.Text = "Load groups:";
            // 
            // SQLGLoad
            // 
            this.SQLGLoad.Location = new System.Drawing.Point(220, 408);
            this.SQLGLoad.Name = "SQLGLoad";
            this.SQLGLoad.Size = new System.Drawing.Size(380, 60);
            this.SQLGLoad.TabIndex = 15;
            this.SQLGLoad.Multiline = true;
            this.SQLGLoad.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // SQLGCreate_LABEL
            // 
            this.SQLGCreate_LABEL.AutoSize = true;
            this.SQLGCreate_LABEL.Location = new System.Drawing.Point(12, 479);
            this.SQLGCreate_LABEL.Name = "SQLGCreate_LABEL";
            this.SQLGCreate_LABEL.TabIndex = 16;
            this.SQLGCreate_LABEL.Text = "Create group:";
            // 
            // SQLGCreate
            // 
            this.SQLGCreate.Location = new System.Drawing.Point(220, 476);
            this.SQLGCreate.Name = "SQLGCreate";
            this.SQLGCreate.Size = new System.Drawing.Size(380, 60);
            this.SQLGCreate.TabIndex = 17;
            this.SQLGCreate.Multiline = true;
            this.SQLGCreate.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // SQLGDelete_LABEL
            // 
            this.SQLGDelete_LABEL.AutoSize = true;
            this.SQLGDelete_LABEL.Location = new System.Drawing.Point(12, 547);
            this.SQLGDelete_LABEL.Name = "SQLGDelete_LABEL";
            this.SQLGDelete_LABEL.TabIndex = 18;
            this.SQLGDelete_LABEL.Text = "Delete group:";
            // 
            // SQLGDelete
            // 
            this.SQLGDelete.Location = new System.Drawing.Point(220, 544);
            this.SQLGDelete.Name = "SQLGDelete";
            this.SQLGDelete.Size = new System.Drawing.Size(380, 60);
            this.SQLGDelete.TabIndex = 19;
            this.SQLGDelete.Multiline = true;
            this.SQLGDelete.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // SQLGUpdate_LABEL
            // 
            this.SQLGUpdate_LABEL.AutoSize = true;
            this.SQLGUpdate_LABEL.Location = new System.Drawing.Point(12, 615);
            this.SQLGUpdate_LABEL.Name = "SQLGUpdate_LABEL";
            this.SQLGUpdate_LABEL.TabIndex = 20;
            this.SQLGUpdate_LABEL.Text = "Update group:";
            // 
            // SQLGUpdate
            // 
            this.SQLGUpdate.Location = new System.Drawing.Point(220, 612);
            this.SQLGUpdate.Name = "SQLGUpdate";
            this.SQLGUpdate.Size = new System.Drawing.Size(380, 60);
            this.SQLGUpdate.TabIndex = 21;
            this.SQLGUpdate.Multiline = true;
            this.SQLGUpdate.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // SQLMLoad_LABEL
            // 
            this.SQLMLoad_LABEL.AutoSize = true;
            this.SQLMLoad_LABEL.Location = new System.Drawing.Point(12, 683);
            this.SQLMLoad_LABEL.Name = "SQLMLoad_LABEL";
            this.SQLMLoad_LABEL.TabIndex = 22;
            this.SQLMLoad_LABEL.Text = "Load members:";
            // 
            // SQLMLoad
            // 
            this.SQLMLoad.Location = new System.Drawing.Point(220, 680);
            this.SQLMLoad.Name = "SQLMLoad";
            this.SQLMLoad.Size = new System.Drawing.Size(380, 60);
            this.SQLMLoad.TabIndex = 23;
            this.SQLMLoad.Multiline = true;
            this.SQLMLoad.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // SQLMAdd_LABEL
            // 
            this.SQLMAdd_LABEL.AutoSize = true;
            this.SQLMAdd_LABEL.Location = new System.Drawing.Point(12, 751);
            this.SQLMAdd_LABEL.Name = "SQLMAdd_LABEL";
            this.SQLMAdd_LABEL.TabIndex = 24;
            this.SQLMAdd_LABEL.Text = "Add member:";
            // 
            // SQLMAdd
            // 
            this.SQLMAdd.Location = new System.Drawing.Point(220, 748);
            this.SQLMAdd.Name = "SQLMAdd";
            this.SQLMAdd.Size = new System.Drawing.Size(380, 60);
            this.SQLMAdd.TabIndex = 25;
            this.SQLMAdd.Multiline = true;
            this.SQLMAdd.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // SQLMRemove_LABEL
            // 
            this.SQLMRemove_LABEL.AutoSize = true;
            this.SQLMRemove_LABEL.Location = new System.Drawing.Point(12, 819);
            this.SQLMRemove_LABEL.Name = "SQLMRemove_LABEL";
            this.SQLMRemove_LABEL.TabIndex = 26;
            this.SQLMRemove_LABEL.Text = "Remove member:";
            // 
            // SQLMRemove
            // 
            this.SQLMRemove.Location = new System.Drawing.Point(220, 816);
            this.SQLMRemove.Name = "SQLMRemove";
            this.SQLMRemove.Size = new System.Drawing.Size(380, 60);
            this.SQLMRemove.TabIndex = 27;
            this.SQLMRemove.Multiline = true;
            this.SQLMRemove.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 894);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 28;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 890);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 29;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 890);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 30;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // ConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 640);
            this.Controls.Add(this.ConnectionType_LABEL);
            this.Controls.Add(this.ConnectionType);
            this.Controls.Add(this.ConnectionString_LABEL);
            this.Controls.Add(this.ConnectionString);
            this.Controls.Add(this.DateFormatString_LABEL);
            this.Controls.Add(this.DateFormatString);
            this.Controls.Add(this.SQLCLoad_LABEL);
            this.Controls.Add(this.SQLCLoad);
            this.Controls.Add(this.SQLCCreate_LABEL);
            this.Controls.Add(this.SQLCCreate);
            this.Controls.Add(this.SQLCDelete_LABEL);
            this.Controls.Add(this.SQLCDelete);
            this.Controls.Add(this.SQLCUpdate_LABEL);
            this.Controls.Add(this.SQLCUpdate);
            this.Controls.Add(this.SQLGLoad_LABEL);
            this.Controls.Add(this.SQLGLoad);
            this.Controls.Add(this.SQLGCreate_LABEL);
            this.Controls.Add(this.SQLGCreate);
            this.Controls.Add(this.SQLGDelete_LABEL);
            this.Controls.Add(this.SQLGDelete);
            this.Controls.Add(this.SQLGUpdate_LABEL);
            this.Controls.Add(this.SQLGUpdate);
            this.Controls.Add(this.SQLMLoad_LABEL);
            this.Controls.Add(this.SQLMLoad);
            this.Controls.Add(this.SQLMAdd_LABEL);
            this.Controls.Add(this.SQLMAdd);
            this.Controls.Add(this.SQLMRemove_LABEL);
            this.Controls.Add(this.SQLMRemove);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "ConfigForm";
            this.Text = "SQL address book";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
