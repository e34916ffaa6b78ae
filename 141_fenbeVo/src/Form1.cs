/*
 * Configuration dialog with two text inputs: the script file path and a date format string. The
 * application class reads them through the getter methods after the server loads or saves the
 * form; the constructor only builds the controls.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace fenbeVo
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label ASPScriptFile_LABEL;
		/// <summary>
		/// Holds the script path; SetScriptFileName writes it and GetScriptFileName reads it back
		/// trimmed.
		/// </summary>
		private System.Windows.Forms.TextBox ASPScriptFile;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Starts with the designer default pattern, so a form never loaded from configuration
		/// still formats times.
		/// </summary>
		private System.Windows.Forms.TextBox DateFormatString;
		private System.Windows.Forms.Label DateFormatString_LABEL;

		/// <summary>
		/// Return selected script file name. 
		/// </summary>
		public string GetScriptFileName()
			{
			// Trimming strips stray spaces typed around the path, so " C:\x.aspx " names the same
			// file as "C:\x.aspx".
			return ASPScriptFile.Text.Trim();
			}  //String GetScriptFileName()

		/// <summary>
		/// Display script file name. 
		/// </summary>
		public void SetScriptFileName(string val)
			{
			ASPScriptFile.Text = val;
			}  //void SetScriptFileName()

		/// <summary>
		/// Return DateFormatString. 
		/// </summary>
		public string GetDateFormatString()
			{
			// Returned untrimmed and used directly as a DateTime format pattern, so an invalid
			// pattern throws when a message is formatted.
			return DateFormatString.Text;
			}  //String GetDateFormatString()

		/// <summary>
		/// Contructor
		/// </summary>
		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit Dispose, not from finalization;
			// the base class is always called.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.ASPScriptFile_LABEL = new System.Windows.Forms.Label();
			this.ASPScriptFile = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.bCancel = new System.Windows.Forms.Button();
			this.bOK = new System.Windows.Forms.Button();
			this.groupBox8 = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.DateFormatString = new System.Windows.Forms.TextBox();
			this.DateFormatString_LABEL = new System.Windows.Forms.Label();
			this.groupBox2.SuspendLayout();
			this.groupBox8.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.ASPScriptFile_LABEL);
			this.groupBox2.Controls.Add(this.ASPScriptFile);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Location = new System.Drawing.Point(12, 12);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(614, 164);
			this.groupBox2.TabIndex = 8;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "ASP script";
			// 
			// ASPScriptFile_LABEL
			// 
			this.ASPScriptFile_LABEL.AutoSize = true;
			this.ASPScriptFile_LABEL.Location = new System.Drawing.Point(16, 104);
			this.ASPScriptFile_LABEL.Name = "ASPScriptFile_LABEL";
			this.ASPScriptFile_LABEL.Size = new System.Drawing.Size(92, 16);
			this.ASPScriptFile_LABEL.TabIndex = 2;
			this.ASPScriptFile_LABEL.Text = "SQL script file:";
			// 
			// ASPScriptFile
			// 
			this.ASPScriptFile.Location = new System.Drawing.Point(19, 126);
			this.ASPScriptFile.Name = "ASPScriptFile";
			this.ASPScriptFile.Size = new System.Drawing.Size(577, 22);
			this.ASPScriptFile.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(16, 25);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(459, 64);
			this.label1.TabIndex = 0;
			this.label1.Text = resources.GetString("label1.Text");
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(518, 322);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(90, 26);
			this.bCancel.TabIndex = 10;
			this.bCancel.Text = "Cancel";
			this.bCancel.UseVisualStyleBackColor = true;
			// 
			// bOK
			// 
			this.bOK.Location = new System.Drawing.Point(408, 322);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(93, 26);
			this.bOK.TabIndex = 9;
			this.bOK.Text = "Ok";
			this.bOK.UseVisualStyleBackColor = true;
			// 
			// groupBox8
			// 
			this.groupBox8.Controls.Add(this.label3);
			this.groupBox8.Controls.Add(this.DateFormatString);
			this.groupBox8.Controls.Add(this.DateFormatString_LABEL);
			this.groupBox8.Location = new System.Drawing.Point(12, 188);
			this.groupBox8.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.groupBox8.Name = "groupBox8";
			this.groupBox8.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.groupBox8.Size = new System.Drawing.Size(614, 118);
			this.groupBox8.TabIndex = 11;
			this.groupBox8.TabStop = false;
			this.groupBox8.Text = "Date format";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(11, 21);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(553, 48);
			this.label3.TabIndex = 8;
			this.label3.Text = resources.GetString("label3.Text");
			// 
			// DateFormatString
			// 
			this.DateFormatString.Location = new System.Drawing.Point(142, 83);
			this.DateFormatString.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.DateFormatString.Name = "DateFormatString";
			this.DateFormatString.Size = new System.Drawing.Size(187, 22);
			this.DateFormatString.TabIndex = 4;
			this.DateFormatString.Text = "yyyy-MM-dd HH:mm:ss";
			// 
			// DateFormatString_LABEL
			// 
			this.DateFormatString_LABEL.AutoSize = true;
			this.DateFormatString_LABEL.Location = new System.Drawing.Point(11, 88);
			this.DateFormatString_LABEL.Name = "DateFormatString_LABEL";
			this.DateFormatString_LABEL.Size = new System.Drawing.Size(115, 16);
			this.DateFormatString_LABEL.TabIndex = 3;
			this.DateFormatString_LABEL.Text = "Date format string:";
			// 
			// Form1
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(637, 360);
			this.Controls.Add(this.groupBox8);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bOK);
			this.Controls.Add(this.groupBox2);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Name = "Form1";
			this.Text = "Form1";
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox8.ResumeLayout(false);
			this.groupBox8.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
