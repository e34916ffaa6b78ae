/*
 * Chooses the recipient connection and recipient address of an outgoing chat message from settings
 * edited on the "Recipient" tab and persisted as data members.
 * setToNameAtDpomainAddressForChatNetwork sets msg.ToConnection either from the configured default
 * or from one source inside the message, chosen by checkbox. setToAddressForChatNetwork then sets
 * msg.ToAddress in the same way. When no address override is checked and ToAddress is empty, it
 * copies msg.ToConnection, so its result depends on whether the connection step has already run.
 * Both return false after logging a warning when the chosen value is empty or equals this
 * account's own NameAtDomain.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Ozeki {

	public partial class OzC_ChatAccount : OzC
	{

		/// <summary>
		/// Default recipient connection, used only when none of the three 'to connection'
		/// checkboxes is checked.
		/// </summary>
		[DataMember]
		[OzA_Form("ToNameAtDomain", Label = "To connection",Below="(name@domain)", Type = typeof(OzGPC_TextBox), GroupBox = "To connection", TabPage = "Recipient", Order = -8, Description = "Please provide the default recipient address")]
		public string ToNameAtDomain { get; set; }

		/// <summary>
		/// First in precedence: when checked, the two checkboxes below are ignored even if they are
		/// also checked.
		/// </summary>
		[DataMember]
		[OzA_Form("ToUsernameAtDomainOverride", Label = "", Type = typeof(OzGPC_CheckBox), GroupBox = "To connection", TabPage = "Recipient", After = "Use 'to connection' in message", 
			Popup = "If this checkbox is checked, the 'to connection' found in the message will be used instead of the value provided above. If there is no 'to connection' in the message the values provided above will be used.")]
		public virtual bool ToNameAtDomainOverride { get; set; }

		/// <summary>
		/// Second in precedence: applies only when ToNameAtDomainOverride is unchecked.
		/// </summary>
		[DataMember]
		[OzA_Form("ToNameAtDomainOverrideByToAddress", Label = "", Type = typeof(OzGPC_CheckBox), GroupBox = "To connection", TabPage = "Recipient", After = "Use 'to address' in message", 
			Popup = "If this checkbox is checked, the 'to address' found in the message will be used instead of the value provided above. If there is no 'to address' in the message the values provided above will be used.")]
		public virtual bool  ToNameAtDomainOverrideByToAddress { get; set; }

		/// <summary>
		/// Last in precedence: applies only when both checkboxes above are unchecked.
		/// </summary>
		[DataMember]
		[OzA_Form("ToNameAtDomainOverrideByToConnectionTag", Label = "", Type = typeof(OzGPC_CheckBox), GroupBox = "To connection", TabPage = "Recipient", After = "Use 'ToConnection' tag in the message",
			Popup = "If this checkbox is checked, and the message has a 'ToConnection' tag, it will be used instead of the value provided above.")]
		public virtual bool ToNameAtDomainOverrideByToConnectionTag { get; set; }

		/// <summary>
		/// When empty and neither address checkbox is checked, the message's ToConnection is used
		/// as the address.
		/// </summary>
		[DataMember]
		[OzA_Form("ToAddress", Label = "To address", Type = typeof(OzGPC_TextBox), Order=-7, GroupBox = "To address", GroupBoxHidden = true, TabPage = "Recipient", Description = "Optionally provide a to address. In most cases this field should be left empty.", 
			Popup = "An address can be a phone number, a hardware ID, an e-mail address, or a web session. This value is often used in chat gateway setups.")]
		public string ToAddress { get; set; }

		/// <summary>
		/// Takes precedence over ToAddressOverrideByToAddressTag when both are checked.
		/// </summary>
		[DataMember]
		[OzA_Form("ToAddressOverride", Label = "", Type = typeof(OzGPC_CheckBox), GroupBox = "To address", TabPage = "Recipient", After = "Use 'to address' in message", 
			Popup = "If this checkbox is checked, the to address in the message will be used instead of the value provided here.")]
		public virtual bool ToAddressOverride { get; set; }

		[DataMember]
		[OzA_Form("ToAddressOverrideByToAddressTag", Label = "", Type = typeof(OzGPC_CheckBox), GroupBox = "To address", TabPage = "Recipient", After = "Use 'ToAddress' tag in the message", 
			Popup = "If this checkbox is checked, and the message has a 'ToAddress' tag, it will be used instead of the value provided here.")]
		public virtual bool ToAddressOverrideByToAddressTag { get; set; }

		/// <summary>
		/// Returns true when msg.ToConnection holds a usable recipient. Only the first checked
		/// option in the order Override, ByToAddress, ByToConnectionTag is applied.
		/// </summary>
		private bool setToNameAtDpomainAddressForChatNetwork(OzMessage msg)
		{
			// No override is checked, so the configured default must be non-empty and must not
			// point back to this account.
			if (!ToNameAtDomainOverride && !ToNameAtDomainOverrideByToAddress && !ToNameAtDomainOverrideByToConnectionTag)
			{
				if (string.IsNullOrEmpty(ToNameAtDomain))
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "Invalid To Connection Configuration. No To Connection specified in the Recipient tab of the config form..");
					return false;
				}
				if (ToNameAtDomain == Account.NameAtDomain)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "Invalid To Connection Configuration. Cannot send a message to myself. Change the 'To connection' value in the in the 'Recipient' tab of the config form.");
					return false;
				}
				msg.ToConnection = ToNameAtDomain;
				return true;
			}
			// Keeps the message's own ToConnection unchanged; only a value equal to this account's
			// NameAtDomain is rejected here.
			if (ToNameAtDomainOverride)
			{
				if (msg.ToConnection == Account.NameAtDomain)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "Invalid To Connection found in message. Cannot send a message to myself. Specify a valid 'To Connection' value in the 'Recipient' tab of the config form.");
					return false;
				}
				return true;
			}
			// Copies the message's ToAddress into ToConnection, so afterwards both fields hold the
			// same value.
			if (ToNameAtDomainOverrideByToAddress)
			{
				if (msg.ToAddress == Account.NameAtDomain)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to use 'to address' in message, but an invalid 'to address' is found in the message. Cannot send a message to myself. Specify a valid 'To Connection' value in the 'Recipient' tab of the config form.");
					return false;
				}
				if (string.IsNullOrEmpty(msg.ToAddress))
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to use 'to address' in message, but an empty 'to address' is found in the message.Specify a valid 'To Connection' value in the 'Recipient' tab of the config form.");
					return false;
				}
				msg.ToConnection = msg.ToAddress;
				return true;
			}
			if (ToNameAtDomainOverrideByToConnectionTag)
			{
				// The "ToConnection" tag is checked for self-addressing first and for emptiness
				// second; either case rejects the message.
				string toConnection = msg.Tags.GetTag("ToConnection");
				if (toConnection == Account.NameAtDomain)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to use the 'ToConnection' tag in the message, but an invalid tag value is found in the message. Cannot send a message to myself.");
					return false;
				}
				if (string.IsNullOrEmpty(toConnection))
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to use the 'ToConnection' tag in the message, but no tag value is found in the message.");
					return false;
				}
				msg.ToConnection = toConnection;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Returns true when msg.ToAddress is set. It reads msg.ToConnection, so it should run
		/// after the connection step has set that field.
		/// </summary>
		private bool setToAddressForChatNetwork(OzMessage msg)
		{
			if (!ToAddressOverride && !ToAddressOverrideByToAddressTag)
			{
				if (string.IsNullOrEmpty(ToAddress))
				{
					msg.ToAddress = msg.ToConnection;
					return true;
				}
				msg.ToAddress = ToAddress;
				return true;
			}
			// Keeps the address already in the message and only validates it; it is not replaced.
			if (ToAddressOverride)
			{
				if (msg.ToAddress == Account.NameAtDomain)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to override the 'To Address', but an invalid value is found in the to address field of the message. Cannot send a message to myself.");
					return false;
				}
				if (string.IsNullOrEmpty(msg.ToAddress))
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to override the 'To Address', but an empty value is found in the message.");
					return false;
				}
				return true;
			}
			else
			{
				// Reached only when ToAddressOverrideByToAddressTag is the single checked option.
				string toAddress = msg.Tags.GetTag("ToAddress");
				if (toAddress == Account.NameAtDomain)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to use the 'ToAddress' tag in the message, but an invalid value is found in the to address field of the message. Cannot send a message to myself.");
					return false;
				}
				if (string.IsNullOrEmpty(toAddress))
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to use the 'ToAddress' tag in the message, but an empty value is found in the message.");
					return false;
				}
				// The tag value replaces whatever address the message already carried.
				msg.ToAddress = toAddress;
				return true;
			}
		}
	}
}
