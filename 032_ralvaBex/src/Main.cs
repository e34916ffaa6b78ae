/*
 * Gives sound or spoken alerts for SMS envelope events raised by the reporting host. OnInit loads
 * saved settings into one Form1 instance, whose checkboxes and text boxes then act as the live
 * configuration that every event handler reads. Each delivery event checks its checkbox and passes
 * the paired text to PlaySound, which plays an existing file, logs a missing path, or speaks the
 * text. Incoming messages first put the message body in place of $MSG. A menu click returns the
 * form, and posting it saves the settings to the same file OnInit loads.
 */
namespace ralvaBex
{
    
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using System.IO;
	using System.Media;
	using System.Speech.Synthesis;
	using System.Speech.AudioFormat;

	using ozReportingAPI;

	public class ErrorCodes
    {
		/// <summary>
		/// Codes are offsets from this base: 4501 is cannot play, 4502 is cannot read, 4503 is
		/// cannot find file.
		/// </summary>
		public const int OZERROR_BASE = 4500;

		// sound errors
		// when we fail to play sound on notification:
		public const int OZERROR_CANNOTPLAYSOUND = OZERROR_BASE + 1;
		// when we fail to read out text on notification:
		public const int OZERROR_CANNOTREADTEXT = OZERROR_BASE + 2;

        public const int OZERROR_CANNOTFINDFILE = OZERROR_BASE + 3;

		/// <summary>
		/// Builds the log line for a code. param1 is appended to every message except the
		/// missing-file one, and unknown codes still get a fallback text with param1.
		/// </summary>
		public static string report(int errorCode, string param1)
		{
			switch(errorCode)
			{
				case OZERROR_CANNOTPLAYSOUND:
					return "Cannot play sound. "+param1;

				case OZERROR_CANNOTREADTEXT:
					return "Cannot read text. "+param1;


				// The path in param1 is dropped here, so the log does not say which file was
				// missing.
				case OZERROR_CANNOTFINDFILE:
				return "Cannot find sound file.";


				default:
					return "There is no explanation for this code."+param1;

			}
		}
	}

	/// <summary>
	/// Holds the notification settings. Each checkbox pairs with a text box holding either a wav
	/// path or text to speak. The getters read the controls directly, so they return whatever was
	/// last loaded or posted.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox SoundFileOnAccepted;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox SoundFileOnDeliveryError;
		private System.Windows.Forms.TextBox SoundFileOnDeliveredToHandset;
		private System.Windows.Forms.TextBox SoundFileOnDeliveredToNetwork;
		private System.Windows.Forms.CheckBox cbMessageReceived;
		private System.Windows.Forms.CheckBox cbDeliveryError;
		private System.Windows.Forms.CheckBox cbDeliveredToHandset;
		private System.Windows.Forms.CheckBox cbDeliveredToNetwork;
		private System.Windows.Forms.CheckBox cbAccepted;
		private System.Windows.Forms.TextBox SoundFileOnIncomingMessage;


		public Form1()
		{
			InitializeComponent();			
		}

		public bool playSoundOnAccepted()
		{
			return cbAccepted.Checked;
		}

		public string soundFileOnAccepted()
		{
			return SoundFileOnAccepted.Text;
		}

		public bool playSoundOnDeliveredToNetwork()
		{
			return cbDeliveredToNetwork.Checked;
		}

		public string soundFileOnDeliveredToNetwork()
		{
			return SoundFileOnDeliveredToNetwork.Text;
		}

		public bool playSoundOnDeliveredToHandset()
		{
			return cbDeliveredToHandset.Checked;
		}

		public string soundFileOnDeliveredToHandset()
		{
			return SoundFileOnDeliveredToHandset.Text;
		}

		public bool playSoundOnDeliveryError()
		{
			return cbDeliveryError.Checked;
		}

		public string soundFileOnDeliveryError()
		{
			return SoundFileOnDeliveryError.Text;
		}

		public bool playSoundOnMessageReceived()
		{
			return cbMessageReceived.Checked;
		}

		public string soundFileOnMessageReceived()
		{
			return SoundFileOnIncomingMessage.Text;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		
		private void InitializeComponent()
		{
			this.bCancel = new System.Windows.Forms.Button();
			this.bOK = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cbMessageReceived = new System.Windows.Forms.CheckBox();
			this.cbDeliveryError = new System.Windows.Forms.CheckBox();
			this.cbDeliveredToHandset = new System.Windows.Forms.CheckBox();
			this.cbDeliveredToNetwork = new System.Windows.Forms.CheckBox();
			this.cbAccepted = new System.Windows.Forms.CheckBox();
			this.SoundFileOnIncomingMessage = new System.Windows.Forms.TextBox();
			this.SoundFileOnDeliveryError = new System.Windows.Forms.TextBox();
			this.SoundFileOnDeliveredToHandset = new System.Windows.Forms.TextBox();
			this.SoundFileOnDeliveredToNetwork = new System.Windows.Forms.TextBox();
			this.SoundFileOnAccepted = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(387, 304);
			this.bCancel.Margin = new System.Windows.Forms.Padding(2);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(68, 21);
			this.bCancel.TabIndex = 13;
			this.bCancel.Text = "Cancel";
			this.bCancel.UseVisualStyleBackColor = true;
			// 
			// bOK
			// 
			this.bOK.Location = new System.Drawing.Point(308, 304);
			this.bOK.Margin = new System.Windows.Forms.Padding(2);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(70, 21);
			this.bOK.TabIndex = 12;
			this.bOK.Text = "Ok";
			this.bOK.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.cbMessageReceived);
			this.groupBox2.Controls.Add(this.cbDeliveryError);
			this.groupBox2.Controls.Add(this.cbDeliveredToHandset);
			this.groupBox2.Controls.Add(this.cbDeliveredToNetwork);
			this.groupBox2.Controls.Add(this.cbAccepted);
			this.groupBox2.Controls.Add(this.SoundFileOnIncomingMessage);
			this.groupBox2.Controls.Add(this.SoundFileOnDeliveryError);
			this.groupBox2.Controls.Add(this.SoundFileOnDeliveredToHandset);
			this.groupBox2.Controls.Add(this.SoundFileOnDeliveredToNetwork);
			this.groupBox2.Controls.Add(this.SoundFileOnAccepted);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Location = new System.Drawing.Point(7, 6);
			this.groupBox2.Margin = new System.Windows.Forms.Padding(2);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Padding = new System.Windows.Forms.Padding(2);
			this.groupBox2.Size = new System.Drawing.Size(480, 294);
			this.groupBox2.TabIndex = 11;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Sounds and alerts";
			// 
			// cbMessageReceived
			// 
			this.cbMessageReceived.AutoSize = true;
			this.cbMessageReceived.Location = new System.Drawing.Point(14, 245);
			this.cbMessageReceived.Margin = new System.Windows.Forms.Padding(2);
			this.cbMessageReceived.Name = "cbMessageReceived";
			this.cbMessageReceived.Size = new System.Drawing.Size(338, 17);
			this.cbMessageReceived.TabIndex = 11;
			this.cbMessageReceived.Text = "Play the following Wav file (full path), or text on incomig messages:";
			this.cbMessageReceived.UseVisualStyleBackColor = true;
			// 
			// cbDeliveryError
			// 
			this.cbDeliveryError.AutoSize = true;
			this.cbDeliveryError.Location = new System.Drawing.Point(14, 199);
			this.cbDeliveryError.Margin = new System.Windows.Forms.Padding(2);
			this.cbDeliveryError.Name = "cbDeliveryError";
			this.cbDeliveryError.Size = new System.Drawing.Size(357, 17);
			this.cbDeliveryError.TabIndex = 10;
			this.cbDeliveryError.Text = "Play the following Wav file (full path), or text on message delivery error:";
			this.cbDeliveryError.UseVisualStyleBackColor = true;
			// 
			// cbDeliveredToHandset
			// 
			this.cbDeliveredToHandset.AutoSize = true;
			this.cbDeliveredToHandset.Location = new System.Drawing.Point(14, 151);
			this.cbDeliveredToHandset.Margin = new System.Windows.Forms.Padding(2);
			this.cbDeliveredToHandset.Name = "cbDeliveredToHandset";
			this.cbDeliveredToHandset.Size = new System.Drawing.Size(423, 17);
			this.cbDeliveredToHandset.TabIndex = 9;
			this.cbDeliveredToHandset.Text = "Play the following Wav file (full path), or text on message delivered to handset" +
    " event:";
			this.cbDeliveredToHandset.UseVisualStyleBackColor = true;
			// 
			// cbDeliveredToNetwork
			// 
			this.cbDeliveredToNetwork.AutoSize = true;
			this.cbDeliveredToNetwork.Location = new System.Drawing.Point(14, 105);
			this.cbDeliveredToNetwork.Margin = new System.Windows.Forms.Padding(2);
			this.cbDeliveredToNetwork.Name = "cbDeliveredToNetwork";
			this.cbDeliveredToNetwork.Size = new System.Drawing.Size(423, 17);
			this.cbDeliveredToNetwork.TabIndex = 8;
			this.cbDeliveredToNetwork.Text = "Play the following Wav file (full path), or text on message delivered to network" +
    " event:";
			this.cbDeliveredToNetwork.UseVisualStyleBackColor = true;
			// 
			// cbAccepted
			// 
			this.cbAccepted.AutoSize = true;
			this.cbAccepted.Location = new System.Drawing.Point(14, 61);
			this.cbAccepted.Margin = new System.Windows.Forms.Padding(2);
			this.cbAccepted.Name = "cbAccepted";
			this.cbAccepted.Size = new System.Drawing.Size(426, 17);
			this.cbAccepted.TabIndex = 7;
			this.cbAccepted.Text = "Play the following Wav file (full path), or text on message accepted for delivery" +
    " event:";
			this.cbAccepted.UseVisualStyleBackColor = true;
			// 
			// SoundFileOnIncomingMessage
			// 
			this.SoundFileOnIncomingMessage.Location = new System.Drawing.Point(14, 264);
			this.SoundFileOnIncomingMessage.Margin = new System.Windows.Forms.Padding(2);
			this.SoundFileOnIncomingMessage.Name = "SoundFileOnIncomingMessage";
			this.SoundFileOnIncomingMessage.Size = new System.Drawing.Size(434, 20);
			this.SoundFileOnIncomingMessage.TabIndex = 6;
			this.SoundFileOnIncomingMessage.Text = "Message received $MSG";
			// 
			// SoundFileOnDeliveryError
			// 
			this.SoundFileOnDeliveryError.Location = new System.Drawing.Point(14, 220);
			this.SoundFileOnDeliveryError.Margin = new System.Windows.Forms.Padding(2);
			this.SoundFileOnDeliveryError.Name = "SoundFileOnDeliveryError";
			this.SoundFileOnDeliveryError.Size = new System.Drawing.Size(434, 20);
			this.SoundFileOnDeliveryError.TabIndex = 5;
			this.SoundFileOnDeliveryError.Text = "Message could not be delivered";
			// 
			// SoundFileOnDeliveredToHandset
			// 
			this.SoundFileOnDeliveredToHandset.Location = new System.Drawing.Point(14, 173);
			this.SoundFileOnDeliveredToHandset.Margin = new System.Windows.Forms.Padding(2);
			this.SoundFileOnDeliveredToHandset.Name = "SoundFileOnDeliveredToHandset";
			this.SoundFileOnDeliveredToHandset.Size = new System.Drawing.Size(434, 20);
			this.SoundFileOnDeliveredToHandset.TabIndex = 4;
			this.SoundFileOnDeliveredToHandset.Text = "Message delivered to handset";
			// 
			// SoundFileOnDeliveredToNetwork
			// 
			this.SoundFileOnDeliveredToNetwork.Location = new System.Drawing.Point(14, 126);
			this.SoundFileOnDeliveredToNetwork.Margin = new System.Windows.Forms.Padding(2);
			this.SoundFileOnDeliveredToNetwork.Name = "SoundFileOnDeliveredToNetwork";
			this.SoundFileOnDeliveredToNetwork.Size = new System.Drawing.Size(434, 20);
			this.SoundFileOnDeliveredToNetwork.TabIndex = 3;
			this.SoundFileOnDeliveredToNetwork.Text = "Message delivered to network";
			// 
			// SoundFileOnAccepted
			// 
			this.SoundFileOnAccepted.Location = new System.Drawing.Point(14, 81);
			this.SoundFileOnAccepted.Margin = new System.Windows.Forms.Padding(2);
			this.SoundFileOnAccepted.Name = "SoundFileOnAccepted";
			this.SoundFileOnAccepted.Size = new System.Drawing.Size(434, 20);
			this.SoundFileOnAccepted.TabIndex = 1;
			this.SoundFileOnAccepted.Text = "Message accepted for delivery";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 18);
			this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(428, 26);
			this.label1.TabIndex = 0;
			this.label1.Text = "You can play wav files or read out text on message delivery events. Specify which" +
    " events\r\nto use, specify the wav file location with full path or type in the tex" +
    "t to read out.\r\n";
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(498, 340);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bOK);
			this.Controls.Add(this.groupBox2);
			this.Margin = new System.Windows.Forms.Padding(2);
			this.Name = "Form1";
			this.Text = "Form1";
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);

		}
	}


	public class Main:OzReportingEventsImpl
	{
		
		/// <summary>
		/// The one form instance shared by the handlers, the menu click and the form post, so it
		/// serves as the settings store.
		/// </summary>
		private readonly Form1 configForm = new Form1();

		private string configDir;
		private string configFileName;
		

		public override void OnInit()
		{

			configDir=Server.GetConfigDir();
			// The name is joined with no separator added, so the path depends on GetConfigDir
			// ending in one.
			configFileName=configDir+"soundconfig.txt";
			// Fills configForm from the saved file, so the handlers see stored settings once
			// OnInit has run.
			Server.LoadForm(configForm,configFileName);

			RegisterMenuItems();

		}
	
		public override void OnEnvelopeReceived(OzReportingSms msg)
		{
			if (!configForm.playSoundOnMessageReceived()) return;

			string textOrFileToPlay=configForm.soundFileOnMessageReceived();
			string template=textOrFileToPlay;
			// With the default template "Message received $MSG" and MessageData "hi", this yields
			// "Message received hi".
			textOrFileToPlay=textOrFileToPlay.Replace("$MSG",msg.MessageData);
			// The choice between file and speech is made on the configured text, so the
			// message text does not steer it. A text template holding $MSG is read aloud.
			if (template.Contains("$MSG") && !template.Contains("\\") && !template.Contains("/"))
			{
				// Called inside a try, as PlaySound calls it, so a speech engine that cannot be
				// loaded is logged and not thrown to the host.
				try { SpeakText(textOrFileToPlay); }
				catch (Exception ex) { Server.Log(ErrorCodes.report(ErrorCodes.OZERROR_CANNOTREADTEXT,"Param: '"+textOrFileToPlay+"'. "+ex.Message)); }
			}
			else PlaySound(textOrFileToPlay);
		}

		public override void OnEnvelopeAcceptedForDelivery(OzReportingSms msg)
		{
			if (configForm.playSoundOnAccepted()) PlaySound(configForm.soundFileOnAccepted());
		}

		public override void OnEnvelopeDeliveredToNetwork(OzReportingSms msg)
		{
			if (configForm.playSoundOnDeliveredToNetwork()) PlaySound(configForm.soundFileOnDeliveredToNetwork());
		}

		public override void OnEnvelopeDeliveredToHandset(OzReportingSms msg)
		{
			if (configForm.playSoundOnDeliveredToHandset()) PlaySound(configForm.soundFileOnDeliveredToHandset());
		}

		public override void OnEnvelopeDeliveryFailed(OzReportingSms msg, string errorMessage)
		{
			if (configForm.playSoundOnDeliveryError()) PlaySound(configForm.soundFileOnDeliveryError());
		}




		public override string GetInstanceName()
		{
			return "SoundReporting";
		}

		private string Tr(string texttotranslate)
		{
			return Server.Tr(this,texttotranslate);
		}

		private void RegisterMenuItems()
		{
			Server.RegisterMenuItem(this,"Sound notifications",true);
		}

		//================================ ================================ ================================
		//  Called when a menu item is clicked
		public override object OnMenuItemClick(Hashtable postData, string menuItemName)
		{
			
			// This name must match the one registered in RegisterMenuItems and checked in
			// OnFormPost.
			if (menuItemName=="Sound notifications") 
			{
				return configForm;
			}
			
			return "";
		}
		//================================ ================================ ================================
		//  Called when data is posted
		public override object OnFormPost(Hashtable postData, string menuItemName)
		{
			
			if (menuItemName=="Sound notifications")
			{
				// Writes the posted form state to soundconfig.txt, the file OnInit reads back.
				Server.SaveForm(configForm,configFileName);

				return configForm;
			}

			else return "";
		}

		
		public  void PlaySound(string fileName)
		{
			try
			{
				// A path that exists is played as a sound. A missing name with a slash or
				// backslash is logged as code 4503. Anything else is spoken, so "C:\a.wav" missing
				// is logged, while "Message delivered" is read aloud.
				FileInfo fi = new FileInfo(fileName);
				if (fi.Exists)
				{
					SoundPlayer player=new SoundPlayer();
					player.SoundLocation=fileName;
					// SoundPlayer.Play returns at once and plays on another thread, so the event
					// handler does not wait for the sound.
					player.Play();
				}
				else 
				{
					if (fileName.Contains("\\") || fileName.Contains("/")) Server.Log(ErrorCodes.report(ErrorCodes.OZERROR_CANNOTFINDFILE,fileName));
					else SpeakText(fileName);
				}
			}
			catch (Exception ex) 
			{
				// Any failure here, such as a bad path or an unreadable wav, is logged with code
				// 4501 rather than thrown to the host.
				Server.Log(ErrorCodes.report(ErrorCodes.OZERROR_CANNOTPLAYSOUND,"Param: '"+fileName+"'. "+ex.Message));
			}
		}

		public void SpeakText(string textToSay)
		{
			try
			{
				SpeechAudioFormatInfo format = new SpeechAudioFormatInfo(8000, AudioBitsPerSample.Eight, AudioChannel.Mono);
				// make format coding simple
				format = new SpeechAudioFormatInfo(EncodingFormat.Pcm,format.SamplesPerSecond,format.BitsPerSample,format.ChannelCount,format.AverageBytesPerSecond,format.BlockAlign,new byte[]{}); 
				SpeechSynthesizer synthesizer = new SpeechSynthesizer();
				// Speak blocks until the text has been read out, so the calling event handler
				// waits for the speech to finish.
				synthesizer.Speak(textToSay);
			}
			catch (Exception ex) 
			{
				// Speech failures are logged with code 4502 and the text that was to be spoken.
				Server.Log(ErrorCodes.report(ErrorCodes.OZERROR_CANNOTREADTEXT,"Param: '"+textToSay+"'. "+ex.Message));
			}

			
		}

	}
}
