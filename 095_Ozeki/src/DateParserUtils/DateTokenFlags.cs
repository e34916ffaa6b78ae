namespace DateParserUtils;

/// <summary>
/// Describes the types of tokens we expect to see in a free-format date string.
/// </summary>
/// <remarks>
/// This enum is intended for internal use.
/// </remarks>
/// <exclude />
[Flags]
internal enum DateTokenFlags : byte
{
	/// <summary>
	/// No flags
	/// </summary>
	/// <remarks>
	/// This is used to explicitly indicate a number, if necessary.
	/// </remarks>
	None = 0,

	/// <summary>
	/// A non-numeric token
	/// </summary>
	NonNumeric = 1,
		
	/// <summary>
	/// Any token that is not a day of the week (eg, Mon, TUESDAY, etc).
	/// </summary>
	NonWeekday = 2,

	/// <summary>
	/// Any token that is not a month (eg, aug, sept, etc).
	/// </summary>
	NonMonth = 4,

	/// <summary>
	/// Any token that is not a time identifier (eg, "AM", "PM", etc).
	/// </summary>
	/// <remarks>
	/// This flag is only bound to alphabetical tokens, since all "AM/PM" tokens are formed entirely
	/// of alphabetical characters.
	/// </remarks>
	NonTime = 8,

	/// <summary>
	/// Any token that is not a time zone identifier (eg, "EST", "PDT", etc).
	/// </summary>
	/// <remarks>
	/// This flag is only bound to alphabetical tokens, since all time zones are formed entirely
	/// of alphabetical characters.
	/// </remarks>
	NonAlphaZone = 16,
		
	/// <summary>
	/// Any token that is not a numeric time-zone identifier (eg, "+0700", "-0400", etc).
	/// </summary>
	NonNumericZone = 32,

	/// <summary>
	/// This token is expected to contain a colon (ie, "HH:MM").
	/// </summary>
	HasColon = 64,

	/// <summary>
	/// This token is expected to contain a sign (+/-).
	/// </summary>
	HasSign = 128
}
