using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Provide e-mail notify about power loss or restore.
	/// </summary>
	[OzA_NiceTypeName("E-mail alert", ShortName = "E-mail")]
	[OzA_Icon("OzEmailClient.svg")]
	[DataContract(Name = "OzAlert_Email", Namespace = "Ozeki")]
	[OzA_Description(Description = NotifEmail_Description)]
	[OzA_FormHeader(DescriptionLabel = NotifEmail_Description)]
	public class OzAlert_Email : OzAlert_TextMessage
	{
		private const string NotifEmail_Description = "Notify your contacts about power loss or power restore by e-mail.";



		#region Class-attributes.

		/// <summary>
		/// E-mail address.
		/// </summary>
		[DataMember]
		[OzA_Validator(typeof(OzValidator_EmailAddress))]
		[OzA_Form("To", Type = typeof(OzGPC_TextBox),
			TabPage = "General", GroupBox = "To",
			Popup = "Please provide a valid e-mail address")]
		public override string To { get; set; }

		#endregion



		#region Configuration.

		/// <summary>
		/// E-mail client attached with this notifier.
		/// </summary>
		[OzA_Form("EmailConnection", Label = "E-mail connection", Type = typeof(OzGPC_ConnectionTypeCombo), 
			Order = 2, InitParameters = new object[] { "EmailConnection", typeof(OzC_EmailClient) },
			TabPage = "General", GroupBox = "Connection")]
		public OzC_EmailClient EmailClient
		{
			// The e-mail client is kept in the shared Connection slot, so this returns null when
			// that connection is not an e-mail client.
			get
			{
				return Connection as OzC_EmailClient;
			}
			set
			{
				Connection = value;
			}
		}

		#endregion

		/// <summary>
		/// Construct a new e-mail alert.
		/// </summary>
		public OzAlert_Email()
		{

		}

		#region Implementation

		/// <summary>
		/// Create a new message to send
		/// </summary>
		/// <param name="type">Type of alert.</param>
		/// <returns>A new message.</returns>
		protected override OzContent CreateMessage(OzPowerChangeType type)
		{
			// Any power change other than Lost is treated as a restore.
			string content = string.Empty;

			if (type == OzPowerChangeType.Lost)
			{
				content = MessagePowerLost;
			}
			else
			{
				content = MessagePowerRestored;
			}

			// A null or empty template means nothing is sent for this kind of change.
			if (string.IsNullOrEmpty(content))
			{
				return null;
			}

			// The subject is the display name of the change type and the body is the configured
			// text.
			return new OzEmailMessage(OzA_NiceTypeName.Get(type), content);
		}

		protected override OzContact CreateContact()
		{
			return new OzContact()
			{
				Email = To
			};
		}

		/// <summary>
		/// Submit the created message.
		/// </summary>
		/// <param name="task">Message task to be submitted.</param>
		/// <returns>Resutl of submitting.</returns>
		protected override OzProcResult SubmitMessage(OzMessageDeliveryTask task)
		{
			// When the attached client is missing, no task is queued and the caller gets
			// Error_ObjectRemoved.
			if (EmailClient != null)
			{
				// Delivery is routed by connection ID, so the task must carry it before it is
				// handed to the control panel.
				task.Message.ToConnection = EmailClient.ID;
				OzAppControlPanel.Instance.Msg.Out(task);
				return OzProcResult.OK;
			}
			return OzProcResult.Error;
		}

		#endregion
	}
}
