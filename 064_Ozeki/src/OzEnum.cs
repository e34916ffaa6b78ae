/*
 * Enumerations for recipient conversion, IMAP session state, search keys and the e-mail fields
 * that become an SMS.
 */
using System;

namespace Ozeki
{
	/// <summary>
	/// The byte base type stores each value in one byte.
	/// </summary>
	public enum OzEnumEmailRecipientType : byte
	{
		[OzA_NiceTypeName("Don't convert")]
		DoNothing,
		[OzA_NiceTypeName("Convert E-mail To address to phone number")]
		ConvertToAddressToPhoneNumber,
		[OzA_NiceTypeName("Convert E-mail Subject to phone number")]
		ConvertSubjectToPhoneNumber
	}
	/// <summary>
	/// These match the IMAP states before login, after login and after selecting a mailbox.
	/// </summary>
	public enum OzImapStateType
	{
		NotAuthenticated,
		Authenticated,
		Selected
	}
	/// <summary>
	/// Members from ALL onward use IMAP SEARCH key names; OLDER and YOUNGER come from the WITHIN
	/// extension.
	/// </summary>
	internal enum OzSearchKeyType
	{
		AND,
		Lparent,
		Rparent,
		ALL,
		ANSWERED,
		BCC,
		BEFORE,
		BODY,
		CC,
		DELETED,
		DRAFT,
		FLAGGED,
		FROM,
		HEADER,
		KEYWORD,
		LARGER,
		NEW,
		NOT,
		OLD,
		ON,
		OR,
		RECENT,
		SEEN,
		SENTBEFORE,
		SENTON,
		SENTSINCE,
		SINCE,
		SMALLER,
		SUBJECT,
		TEXT,
		TO,
		UID,
		UNANSWERED,
		UNDELETED,
		UNDRAFT,
		UNFLAGGED,
		UNKEYWORD,
		UNSEEN,
		OLDER,
		YOUNGER
	}
	/// <summary>
	/// Picks which e-mail parts become the SMS text.
	/// </summary>
	public enum OzSendAsSMS : byte
	{
		[OzA_NiceTypeName("E-mail subject and body")]
		SubjectAndBody,
		[OzA_NiceTypeName("E-mail subject")]
		Subject,
		[OzA_NiceTypeName("E-mail body")]
		Body
	}
}
