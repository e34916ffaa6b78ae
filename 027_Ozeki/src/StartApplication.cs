/*
 * A WinForms control window that starts and stops the BootLoader and shows the collected log text.
 * The constructor subscribes to the BootLoader lifecycle events. Their handlers change the Start
 * and Stop buttons on the UI thread through BeginInvoke, but only once the form has loaded. Log
 * messages arrive through LoggerLog and are appended, under a lock on the shared StringBuilder,
 * with a dirty flag set; a timer later copies the buffer into the text box. On load the form may
 * hide itself in favour of a configured entry form, and on Shown it starts execution if Start is
 * enabled.
 */
using Ozeki.Desktop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Ozeki
{
	public class StartApplication: Form
	{
		/// <summary>
		/// Assigned only at the end of the constructor, so it is not yet this form while
		/// InitializeComponent and the first home-button event run.
		/// </summary>
		public static StartApplication Instance;
		
		/// <summary>
		/// EntryForm, EntryFormInstance and EntryFormCreator must be set before the form loads;
		/// createEntryForm prefers the creator, then the instance, then this type.
		/// </summary>
		public static Type EntryForm;
		public static Form EntryFormInstance;
		public static FormCreator EntryFormCreator;

		/// <summary>
		/// Holds all displayed log text and also serves as the lock for logCache and logFlagSet.
		/// </summary>
		StringBuilder logMessageBuilder = new StringBuilder();

		public static bool StartHidden = false;
		Form _entryForm;
		/// <summary>
		/// Set in OnLoad; handlers skip UI work until then, since BeginInvoke fails before the
		/// window handle exists.
		/// </summary>
		bool _loaded;

		/// <summary>
		/// List returned by SubscribeForLogEvents; emptyLogCache moves its entries into the builder
		/// and clears it.
		/// </summary>
		List<OzLogMessage> logCache;
		/// <summary>
		/// Set whenever the builder changes; timer1_Tick clears it and repaints.
		/// </summary>
		bool logFlagSet = false;

		/// <summary>
		/// Kept so OnLoad can apply a caption that ShowHomeButton received before loading.
		/// </summary>
		string _homeBtnCaption;

		string _homeBtnCaption2;

		/// <summary>
		/// Set by BootLoaderStartCompleted even before load, so configureButtons can reflect a
		/// start that already finished.
		/// </summary>
		bool _startCompleted;

		private IContainer components;
		private Panel panel2;
		private Panel panel1;
		private Button bHome;
		private Panel panel3;
		private Button button1;
		private Button bStop;
		private Button bStart;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem exitToolStripMenuItem;
		private ToolStripMenuItem commandsToolStripMenuItem;
		private MenuStrip menuStrip1;
		private TabControl tabControl1;
		private TabPage tabPageLogs;
		private TextBox logMsgText;
		private TabPage tabPageMessages;
		private TextBox textBoxDisplay;
		private System.Windows.Forms.Timer timer1;
		private CheckBox cbUpdateLog;
		private Button bHome2;

		#region > Delegates 

		public delegate Form FormCreator();

		#endregion

		#region > Constructors

		/// <summary>
		/// The home-button event is raised once here, during construction.
		/// </summary>
		public StartApplication()
		{
			InitializeComponent();
			subscribeBootLoaderEvents();
			CallOnbHomeButtonClicked(EventArgs.Empty);
			Instance = this;
		}

		#endregion

		#region > Overrides

		/// <summary>
		/// The handlers are detached before stopping, so events raised during the stop are not
		/// posted to a closing form.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			OzSystemLogger.Log -= LoggerLog;
			unsubscribeBootLoaderEvents();
			BootLoader.Stop("Stop requested, by window closed event in main form.");
			base.OnClosed(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion 

		/// <summary>
		/// Order matters: buttons first, then log subscription, then the entry form, which may hide
		/// this window.
		/// </summary>
		public void StartApplication_Load(object sender, EventArgs e)
		{
			Text = "Ozeki";

			// show icon
			string iconPath = Path.Combine(ZenbeNex.ExeDir, Labeling.OzekiLogo);
			if (File.Exists(iconPath))
			{
				Icon = new Icon(iconPath);
			}

			configureButtons();


			subscribeForLogs();
			createEntryForm();
		}

		private void subscribeForLogs()
		{
			// The cache is drained under the same lock LoggerLog takes, so cached lines keep their
			// order ahead of new ones.
			OzSystemLogger.SubscribeForLogEvents(LoggerLog, out logCache);

			lock (logMessageBuilder)
			{
				emptyLogCache();
			}
		}

		/// <summary>
		/// Example: if both EntryFormCreator and EntryForm are set, only the creator runs and this
		/// window stays hidden.
		/// </summary>
		private void createEntryForm()
		{
			if (EntryForm != null ||
				EntryFormInstance != null ||
				EntryFormCreator != null)
			{
				Hide();
				if (EntryFormCreator != null)
				{
					_entryForm = EntryFormCreator();
				}
				else if (EntryFormInstance != null)
				{
					_entryForm = EntryFormInstance;
				}
				else
				{
					_entryForm = (Form)Activator.CreateInstance(EntryForm);
				}
				_entryForm.Show();
				return;
			}
			if (StartHidden)
			{
				Hide();
			}
		}

		private void configureButtons()
		{
			if (_startCompleted)
			{
				bStart.Enabled = false;
				bStop.Enabled = true;
			}
			else
			{
				bStart.Enabled = true;
				bStop.Enabled = false;
			}
			// bHome stays hidden until displayHomeButton runs.
			bHome.Visible = false;
		}

		protected override void OnLoad(EventArgs e)
		{
			// base.OnLoad raises Load, so StartApplication_Load runs before _loaded becomes true.
			base.OnLoad(e);
			_loaded = true;
			// Shows the captions that ShowHomeButton and ShowHomeButton2 stored before the form had loaded.
			InvokeThread(displayHomeButton);
			if (_homeBtnCaption2 != null)
				ShowHomeButton2(_homeBtnCaption2);
		}

		private void StartApplication_Shown(object sender, EventArgs e)
		{
			// Auto-starts when Start is still enabled, which is the case unless a start already
			// completed.
			if (bStart.Enabled)
				bStart_Click(sender, e);
			if (StartHidden)
				Hide();
		}

		private void bStart_Click(object sender, EventArgs e)
		{
			// Disabled immediately so a second click cannot start execution again.
			bStart.Enabled = false;
			BootLoader.StartExecution(false);
		}

		private void bStop_Click(object sender, EventArgs e)
		{
			StopService();
		}

		private void StopService()
		{
			this.bStop.Enabled = false;
			Stop();
		}

		/// <summary>
		/// Posts the stop to the main thread through ProgramInit instead of stopping on the
		/// caller's thread.
		/// </summary>
		public static void Stop()
		{
			ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
			{
				BootLoader.Stop("Stop requested on main form thread");
			});
		}

		/// <summary>
		/// The buffer is cleared under the lock; otherwise the next timer tick would put the old
		/// text back.
		/// </summary>
		private void ClearButton_Click(object sender, EventArgs e)
		{
			lock (logMessageBuilder)
			{
				logMessageBuilder.Clear();
			}
			logMsgText.Clear();
		}

		#region > Log text controll

		private void logMsgText_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.A)
			{
				logMsgText.SelectAll();
				// Keeps Ctrl+A from reaching the text box as a normal key press.
				e.SuppressKeyPress = true;
			}
		}

		#endregion

		/// <summary>
		/// Trim example: at 5,000,050 characters, the first 4,990,050 are removed and the last
		/// 10,000 remain, so the loop runs once.
		/// </summary>
		public void LoggerLog(object sender, OzLoggerEventArgs e)
		{
			lock (logMessageBuilder)
			{
				emptyLogCache();
				logMessageBuilder.AppendLine(e.LogMessage.ToString());
				while (logMessageBuilder.Length > 5000000)
				{
					logMessageBuilder.Remove(0, logMessageBuilder.Length - 10000);
				}
				logFlagSet = true;
			}
		}

		/// <summary>
		/// Callers must hold the lock on logMessageBuilder; logCache is null until subscribeForLogs
		/// runs.
		/// </summary>
		private void emptyLogCache()
		{
			if (logCache == null || logCache.Count == 0) return;
			foreach (OzLogMessage entry in logCache)
			{
				logMessageBuilder.AppendLine(entry.ToString());
			}
			logCache.Clear();
			logFlagSet = true;
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			// The timer is paused during the tick and restarted at its end; the flag is cleared
			// before posting, so lines logged afterwards set it again and show on a later tick.
			timer1.Stop();
			if (logFlagSet)
			{
				logFlagSet = false;
				InvokeThread(() => { DisplayLogEntry(e); });
			}
			timer1.Start();
		}

		/// <summary>
		/// Replaces the whole text and scrolls to the end. When Update log is unchecked, the flag
		/// is already cleared, so buffered text appears only after the next log line. Exceptions
		/// are swallowed.
		/// </summary>
		private void DisplayLogEntry(EventArgs e)
		{
			try
			{
				if (cbUpdateLog.Checked)
				{
					lock (logMessageBuilder)
					{
						logMsgText.Text = logMessageBuilder.ToString();
					}
					logMsgText.SelectionStart = logMsgText.TextLength;
					logMsgText.ScrollToCaret();
				}
			}
			catch { }
		}

		private void displayHomeButton()
		{
			bHome.Visible = true;
			bHome.Text = _homeBtnCaption;
		}

		public void ShowHomeButton(string buttonCaption)
		{
			_homeBtnCaption = buttonCaption;
			if (!_loaded)
			{
				return;
			}
			InvokeThread(displayHomeButton);
		}

		public event EventHandler<EventArgs> OnHomeButtonClicked;

		private void bHome_Click(object sender, EventArgs e)
		{
			CallOnbHomeButtonClicked(e);
		}

		private void CallOnbHomeButtonClicked(EventArgs e)
		{
			// The handler is copied to a local before raising.
			EventHandler<EventArgs> onHomeButtonClicked = OnHomeButtonClicked;
			onHomeButtonClicked.Raise(this, e, null);
		}

		public event EventHandler<EventArgs> OnHomeButton2Clicked;

		public void ShowHomeButton2(string buttonCaption)
		{
			_homeBtnCaption2 = buttonCaption;
			if (!_loaded)
			{
				return;
			}
			InvokeThread(delegate
			{
				bHome2.Visible = true;
				bHome2.Text = _homeBtnCaption2;
			});
		}

		private void bHome2_Click(object sender, EventArgs e)
		{
			CallOnbHomeButton2Clicked(e);
		}

		private void CallOnbHomeButton2Clicked(EventArgs e)
		{
			EventHandler<EventArgs> onHomeButton2Clicked = OnHomeButton2Clicked;
			onHomeButton2Clicked.Raise(this, e, null);
		}

		private void subscribeBootLoaderEvents()
		{
			BootLoader.OnStartRequested += BootLoaderStartRequested;
			BootLoader.OnStartCompleted += BootLoaderStartCompleted;
			BootLoader.OnStopRequested += BootLoaderStopRequested;
			BootLoader.OnStopCompleted += BootLoaderStopCompleted;
			BootLoader.OnExecutionHalted += BootLoaderExecutionHalted;
		}

		private void unsubscribeBootLoaderEvents()
		{
			BootLoader.OnStartRequested -= BootLoaderStartRequested;
			BootLoader.OnStartCompleted -= BootLoaderStartCompleted;
			BootLoader.OnStopRequested -= BootLoaderStopRequested;
			BootLoader.OnStopCompleted -= BootLoaderStopCompleted;
			BootLoader.OnExecutionHalted -= BootLoaderExecutionHalted;
		}

		private void BootLoaderExecutionHalted(object sender, EventArgs e)
		{
			if (!_loaded)
			{
				return;
			}
			InvokeThread(delegate
			{
				Close();
			});
		}

		/// <summary>
		/// Only Start is re-enabled; Stop stays disabled after a stop.
		/// </summary>
		private void BootLoaderStopCompleted(object sender, EventArgs e)
		{
			if (!_loaded)
			{
				return;
			}
			InvokeThread(delegate
			{
				bStart.Enabled = true;
			});
		}

		private void BootLoaderStopRequested(object sender, EventArgs e)
		{
			if (!_loaded)
			{
				return;
			}
			InvokeThread(delegate
			{
				bStop.Enabled = false;
                bStart.Enabled = false;
            });
		}

		private void BootLoaderStartCompleted(object sender, EventArgs e)
		{
			// Recorded before the _loaded check so configureButtons can use it on load.
			_startCompleted = true;
			if (!_loaded)
			{
				return;
			}
			InvokeThread(delegate
			{
				bStop.Enabled = true;
			});
		}

		private void BootLoaderStartRequested(object sender, EventArgs e)
		{
			if (!_loaded)
			{
				return;
			}
			InvokeThread(delegate
			{
				bStop.Enabled = false;
                bStart.Enabled = false;
            });
		}

		/// <summary>
		/// Queues the action asynchronously. Only exceptions from BeginInvoke itself, such as a
		/// missing handle, are logged; exceptions inside the action are not caught here.
		/// </summary>
		private void InvokeThread(Action action)
		{
			try
			{
				BeginInvoke(action);
			}
			catch (Exception ex)
			{
				OzLogger.Log(OzFramework.LogSource, LogLevel.Error, "Error while trying to work with form: " + ex.Message + " " + ex.StackTrace);
			}
		}

		#region > Designer

		/// <summary>
		/// Layout for the form. timer1 is enabled here with no interval set, so ticks begin once
		/// the message loop runs.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.panel2 = new Panel();
			this.tabControl1 = new TabControl();
			this.tabPageLogs = new TabPage();
			this.logMsgText = new TextBox();
			this.tabPageMessages = new TabPage();
			this.textBoxDisplay = new TextBox();
			this.panel1 = new Panel();
			this.bHome2 = new Button();
			this.cbUpdateLog = new CheckBox();
			this.bHome = new Button();
			this.panel3 = new Panel();
			this.button1 = new Button();
			this.bStop = new Button();
			this.bStart = new Button();
			this.menuStrip1 = new MenuStrip();
			this.fileToolStripMenuItem = new ToolStripMenuItem();
			this.exitToolStripMenuItem = new ToolStripMenuItem();
			this.commandsToolStripMenuItem = new ToolStripMenuItem();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.panel2.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPageLogs.SuspendLayout();
			this.tabPageMessages.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.tabControl1);
			this.panel2.Controls.Add(this.panel1);
			this.panel2.Controls.Add(this.menuStrip1);
			this.panel2.Dock = DockStyle.Fill;
			this.panel2.Location = new Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new Size(780, 501);
			this.panel2.TabIndex = 1;
			// 
			// tabControl1
			// 
			this.tabControl1.Alignment = TabAlignment.Bottom;
			this.tabControl1.Controls.Add(this.tabPageLogs);
			this.tabControl1.Controls.Add(this.tabPageMessages);
			this.tabControl1.Dock = DockStyle.Fill;
			this.tabControl1.Location = new Point(0, 70);
			this.tabControl1.Multiline = true;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new Size(780, 431);
			this.tabControl1.TabIndex = 8;
			// 
			// tabPageLogs
			// 
			this.tabPageLogs.Controls.Add(this.logMsgText);
			this.tabPageLogs.Location = new Point(4, 4);
			this.tabPageLogs.Name = "tabPageLogs";
			this.tabPageLogs.Padding = new Padding(3);
			this.tabPageLogs.Size = new Size(772, 405);
			this.tabPageLogs.TabIndex = 0;
			this.tabPageLogs.Text = "Logs";
			this.tabPageLogs.UseVisualStyleBackColor = true;
			// 
			// logMsgText
			// 
			this.logMsgText.Dock = DockStyle.Fill;
			this.logMsgText.Font = new Font("Courier New", 8F);
			this.logMsgText.Location = new Point(3, 3);
			this.logMsgText.Multiline = true;
			this.logMsgText.Name = "logMsgText";
			this.logMsgText.ScrollBars = ScrollBars.Both;
			this.logMsgText.Size = new Size(766, 399);
			this.logMsgText.TabIndex = 9;
			this.logMsgText.WordWrap = false;
			this.logMsgText.KeyDown += new KeyEventHandler(this.logMsgText_KeyDown);
			// 
			// tabPageMessages
			// 
			this.tabPageMessages.Controls.Add(this.textBoxDisplay);
			this.tabPageMessages.Location = new Point(4, 4);
			this.tabPageMessages.Name = "tabPageMessages";
			this.tabPageMessages.Padding = new Padding(3);
			this.tabPageMessages.Size = new Size(772, 405);
			this.tabPageMessages.TabIndex = 1;
			this.tabPageMessages.Text = "Messages";
			this.tabPageMessages.UseVisualStyleBackColor = true;
			// 
			// textBoxDisplay
			// 
			this.textBoxDisplay.Dock = DockStyle.Fill;
			this.textBoxDisplay.Location = new Point(3, 3);
			this.textBoxDisplay.Multiline = true;
			this.textBoxDisplay.Name = "textBoxDisplay";
			this.textBoxDisplay.Size = new Size(766, 399);
			this.textBoxDisplay.TabIndex = 3;
			// 
			// panel1
			// 
			this.panel1.BackColor = SystemColors.ControlDark;
			this.panel1.Controls.Add(this.bHome2);
			this.panel1.Controls.Add(this.cbUpdateLog);
			this.panel1.Controls.Add(this.bHome);
			this.panel1.Controls.Add(this.panel3);
			this.panel1.Controls.Add(this.bStop);
			this.panel1.Controls.Add(this.bStart);
			this.panel1.Dock = DockStyle.Top;
			this.panel1.Location = new Point(0, 24);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(780, 46);
			this.panel1.TabIndex = 7;
			// 
			// bHome2
			// 
			this.bHome2.Location = new Point(434, 10);
			this.bHome2.Name = "bHome2";
			this.bHome2.Size = new Size(169, 24);
			this.bHome2.TabIndex = 6;
			this.bHome2.Text = "Open browser";
			this.bHome2.UseVisualStyleBackColor = true;
			this.bHome2.Visible = false;
			this.bHome2.Click += new EventHandler(this.bHome2_Click);
			// 
			// cbUpdateLog
			// 
			this.cbUpdateLog.AutoSize = true;
			this.cbUpdateLog.Checked = true;
			this.cbUpdateLog.CheckState = CheckState.Checked;
			this.cbUpdateLog.Location = new Point(141, 15);
			this.cbUpdateLog.Name = "cbUpdateLog";
			this.cbUpdateLog.Size = new Size(78, 17);
			this.cbUpdateLog.TabIndex = 5;
			this.cbUpdateLog.Text = "Update log";
			this.cbUpdateLog.UseVisualStyleBackColor = true;
			// 
			// bHome
			// 
			this.bHome.Location = new Point(250, 10);
			this.bHome.Name = "bHome";
			this.bHome.Size = new Size(169, 24);
			this.bHome.TabIndex = 4;
			this.bHome.Text = "Open browser";
			this.bHome.UseVisualStyleBackColor = true;
			this.bHome.Click += new EventHandler(this.bHome_Click);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.button1);
			this.panel3.Dock = DockStyle.Right;
			this.panel3.Location = new Point(670, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new Size(110, 46);
			this.panel3.TabIndex = 3;
			// 
			// button1
			// 
			this.button1.Location = new Point(16, 10);
			this.button1.Name = "button1";
			this.button1.Size = new Size(82, 24);
			this.button1.TabIndex = 3;
			this.button1.Text = "Clear log";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler(this.ClearButton_Click);
			// 
			// bStop
			// 
			this.bStop.Location = new Point(78, 10);
			this.bStop.Name = "bStop";
			this.bStop.Size = new Size(57, 24);
			this.bStop.TabIndex = 1;
			this.bStop.Text = "Stop";
			this.bStop.UseVisualStyleBackColor = true;
			this.bStop.Click += new EventHandler(this.bStop_Click);
			// 
			// bStart
			// 
			this.bStart.Location = new Point(9, 10);
			this.bStart.Name = "bStart";
			this.bStart.Size = new Size(63, 24);
			this.bStart.TabIndex = 0;
			this.bStart.Text = "Start";
			this.bStart.UseVisualStyleBackColor = true;
			this.bStart.Click += new EventHandler(this.bStart_Click);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new ToolStripItem[] {
				this.fileToolStripMenuItem,
				this.commandsToolStripMenuItem});
			this.menuStrip1.Location = new Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new Size(780, 24);
			this.menuStrip1.TabIndex = 6;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new Size(37, 20);
			this.fileToolStripMenuItem.Text = "File";
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new Size(92, 22);
			this.exitToolStripMenuItem.Text = "Exit";
			// 
			// commandsToolStripMenuItem
			// 
			this.commandsToolStripMenuItem.Name = "commandsToolStripMenuItem";
			this.commandsToolStripMenuItem.Size = new Size(81, 20);
			this.commandsToolStripMenuItem.Text = "Commands";
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Tick += new EventHandler(this.timer1_Tick);
			// 
			// StartApplication
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(780, 501);
			this.Controls.Add(this.panel2);
			this.Name = "StartApplication";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "StartApplication";
			this.Load += new EventHandler(this.StartApplication_Load);
			this.Shown += new EventHandler(this.StartApplication_Shown);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.tabPageLogs.ResumeLayout(false);
			this.tabPageLogs.PerformLayout();
			this.tabPageMessages.ResumeLayout(false);
			this.tabPageMessages.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel3.ResumeLayout(false);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
