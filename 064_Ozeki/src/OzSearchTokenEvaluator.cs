/*
 * Implements the individual IMAP search keys as filters over an array of message delivery tasks.
 * TryEvaluate dispatches on the token's key type, first checking the parameter count, and reports
 * failure through a false return. A filter returns null when its argument cannot be parsed; this
 * happens for a date, a size or a second count. Flag keys test message tags by name. Size and
 * header keys rebuild the email with EnvToEmail using the IMAP domain. Date keys compare calendar
 * days only, through isLhsDateEarlier and areDatesEqual.
 */
using Ozeki.EmailParser;
using System;
using System.Linq;

namespace Ozeki
{
	internal class OzSearchTokenEvaluator
	{
		/// <summary>
		/// Returns the input array itself, not a copy.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterAll(OzMessageDeliveryTask[] tasks)
		{
			return tasks;
		}

		/// <summary>
		/// Flag filters keep a task when its message carries the named tag; their negated forms
		/// keep tasks without it.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterAnswered(OzMessageDeliveryTask[] tasks)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag("Answered"))
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterBcc(OzMessageDeliveryTask[] tasks, string text)
		{
			// It's not implemented.
			return new OzMessageDeliveryTask[0];
		}

		/// <summary>
		/// Keeps messages whose Message.CreateDate falls on an earlier calendar day than the parsed
		/// date; the same day is excluded.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterBefore(OzMessageDeliveryTask[] tasks, string date)
		{
			DateTime parsedDate;
			// DateTime.TryParse follows the current culture, and a string it cannot parse makes
			// the whole search fail through a null return.
			if (!DateTime.TryParse(date, out parsedDate))
			{
				return null;
			}
			return tasks
				.Where(t => isLhsDateEarlier(t.Message.CreateDate, parsedDate))
				.ToArray();
		}

		/// <summary>
		/// The match is case-sensitive on Message.Text, unlike FilterText below.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterBody(OzMessageDeliveryTask[] tasks, string text)
		{
			return tasks
				.Where(t => t.Message.Text.Contains(text))
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterCc(OzMessageDeliveryTask[] tasks, string text)
		{
			// It's not implemented.
			return new OzMessageDeliveryTask[0];
		}

		public static OzMessageDeliveryTask[] FilterDeleted(OzMessageDeliveryTask[] tasks)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag("Deleted"))
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterDraft(OzMessageDeliveryTask[] tasks)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag("Draft"))
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterFlagged(OzMessageDeliveryTask[] tasks)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag("Flagged"))
				.ToArray();
		}

		/// <summary>
		/// Substring match on FromAddress, case-sensitive.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterFrom(OzMessageDeliveryTask[] tasks, string text)
		{
			return tasks
				.Where(t => t.Message.FromAddress.Contains(text))
				.ToArray();
		}

		/// <summary>
		/// fieldName and text are compared case-insensitively inside filterHeader, and each message
		/// is rebuilt and parsed for this.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterHeader(OzMessageDeliveryTask[] tasks, string domain, string fieldName, string text)
		{
			return tasks
				.Where(t => filterHeader(t, domain, fieldName, text))
				.ToArray();
		}

		/// <summary>
		/// Custom keywords are stored as tags with the "Imap_Tag_Custom_" prefix, so keyword "x"
		/// looks for tag "Imap_Tag_Custom_x".
		/// </summary>
		public static OzMessageDeliveryTask[] FilterKeyword(OzMessageDeliveryTask[] tasks, string flag)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag($"Imap_Tag_Custom_{flag}"))
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterLarger(OzMessageDeliveryTask[] tasks, string domain, string n)
		{
			int size;
			// Non-numeric input or a value outside the int range fails TryParse and yields null.
			if (!int.TryParse(n, out size))
			{
				return null;
			}
			// The comparison is strict: with n = 1000, a built email of Length 1000 is excluded
			// and one of 1001 is kept.
			return tasks
				.Where(t => size < OzEmailServerCommon.EnvToEmail(t, domain).Length)
				.ToArray();
		}

		/// <summary>
		/// Keeps messages without the "Seen" tag, which is the same test as FilterUnseen.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterNew(OzMessageDeliveryTask[] tasks)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag("Seen") == false)
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterOld(OzMessageDeliveryTask[] tasks)
		{
			// It's not implemented.
			return new OzMessageDeliveryTask[0];
		}

		public static OzMessageDeliveryTask[] FilterOn(OzMessageDeliveryTask[] tasks, string date)
		{
			DateTime parsedDate;
			if (!DateTime.TryParse(date, out parsedDate))
			{
				return null;
			}
			return tasks
				.Where(t => areDatesEqual(t.Message.CreateDate, parsedDate))
				.ToArray();
		}

		/// <summary>
		/// Returns every task unfiltered.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterRecent(OzMessageDeliveryTask[] tasks)
		{
			return tasks;
		}

		public static OzMessageDeliveryTask[] FilterSeen(OzMessageDeliveryTask[] tasks)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag("Seen") == true)
				.ToArray();
		}

		/// <summary>
		/// Also compares Message.CreateDate, with the same day-level rule as FilterBefore.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterSentBefore(OzMessageDeliveryTask[] tasks, string date)
		{
			DateTime parsedDate;
			if (!DateTime.TryParse(date, out parsedDate))
			{
				return null;
			}
			return tasks
				.Where(t => isLhsDateEarlier(t.Message.CreateDate, parsedDate))
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterSentOn(OzMessageDeliveryTask[] tasks, string date)
		{
			DateTime parsedDate;
			if (!DateTime.TryParse(date, out parsedDate))
			{
				return null;
			}
			return tasks
				.Where(t => areDatesEqual(t.Message.CreateDate, parsedDate))
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterSentSince(OzMessageDeliveryTask[] tasks, string date)
		{
			DateTime parsedDate;
			if (!DateTime.TryParse(date, out parsedDate))
			{
				return null;
			}
			// Inclusive on the day: with a parsed date on day 100 of a year, messages from day 100
			// or later are kept and day 99 is dropped.
			return tasks
				.Where(t => isLhsDateEarlier(parsedDate, t.Message.CreateDate) || areDatesEqual(t.Message.CreateDate, parsedDate))
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterSince(OzMessageDeliveryTask[] tasks, string date)
		{
			DateTime parsedDate;
			if (!DateTime.TryParse(date, out parsedDate))
			{
				return null;
			}
			return tasks
				.Where(t => isLhsDateEarlier(parsedDate, t.Message.CreateDate) || areDatesEqual(t.Message.CreateDate, parsedDate))
				.ToArray();
		}

		/// <summary>
		/// The comparison is strict: with n = 1000, Length 999 is kept and 1000 is excluded.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterSmaller(OzMessageDeliveryTask[] tasks, string domain, string n)
		{
			int size;
			if (!int.TryParse(n, out size))
			{
				return null;
			}
			return tasks
				.Where(t => OzEmailServerCommon.EnvToEmail(t, domain).Length < size)
				.ToArray();
		}

		/// <summary>
		/// Delegates to filterHeader with "subject", so matching is a case-insensitive substring
		/// test on that header.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterSubject(OzMessageDeliveryTask[] tasks, string domain, string text)
		{
			return tasks
				.Where(t => filterHeader(t, domain, "subject", text))
				.ToArray();
		}

		/// <summary>
		/// Both sides are lower-cased with the invariant culture, so "Hello" matches text
		/// containing "HELLO".
		/// </summary>
		public static OzMessageDeliveryTask[] FilterText(OzMessageDeliveryTask[] tasks, string text)
		{
			var textLc = text.ToLowerInvariant();
			return tasks
				.Where(t => t.Message.Text.ToLowerInvariant().Contains(textLc))
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterTo(OzMessageDeliveryTask[] tasks, string domain, string text)
		{
			return tasks
				.Where(t => filterHeader(t, domain, "to", text))
				.ToArray();
		}

		/// <summary>
		/// Tasks are ordered by UID before the uid set string is resolved against them; both steps
		/// are done by OzImapCommand helpers.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterUid(OzMessageDeliveryTask[] tasks, string uids)
		{
			var ordered = OzImapCommand.OrderTasksByUid(tasks);
			return OzImapCommand.GetMessagesByUid(uids, ordered);
		}

		public static OzMessageDeliveryTask[] FilterUnanswered(OzMessageDeliveryTask[] tasks)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag("Answered") == false)
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterUndeleted(OzMessageDeliveryTask[] tasks)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag("Deleted") == false)
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterUndraft(OzMessageDeliveryTask[] tasks)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag("Draft") == false)
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterUnflagged(OzMessageDeliveryTask[] tasks)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag("Flagged") == false)
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterUnkeyword(OzMessageDeliveryTask[] tasks, string flag)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag($"Imap_Tag_Custom_{flag}") == false)
				.ToArray();
		}

		public static OzMessageDeliveryTask[] FilterUnseen(OzMessageDeliveryTask[] tasks)
		{
			return tasks
				.Where(t => t.Message.Tags.ContainsTag("Seen") == false)
				.ToArray();
		}

		/// <summary>
		/// Returns true when any value of the named header contains text, ignoring case.
		/// </summary>
		private static bool filterHeader(OzMessageDeliveryTask task, string domain, string fieldName, string text)
		{
			// Upper-casing both inputs lets "subject" and "Subject" match the same header, as long
			// as AllHeaders stores keys in upper case.
			var fieldNameUpper = fieldName.ToUpperInvariant();
			var textUpper = text.ToUpperInvariant();

			var email = OzEmailServerCommon.EnvToEmail(task, domain);
			var parsedEmail = new OzEmailMessageParser(email);

			var headers = parsedEmail.Headers.AllHeaders;
			// Keys are compared with exact string equality against the upper-cased name, so a key
			// stored in another case never matches.
			foreach (var key in headers.Keys)
			{
				var keyTyped = (string)key;
				if (keyTyped != fieldNameUpper)
				{
					continue;
				}
				// A key with no values is skipped instead of failing the message.
				var values = headers.GetValues(keyTyped);
				if (values == null)
				{
					continue;
				}
				foreach (var value in values)
				{
					if (value.ToUpperInvariant().Contains(textUpper))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Only the year and day of year are compared, so the time of day and DateTimeKind are
		/// ignored.
		/// </summary>
		private static bool areDatesEqual(DateTime date1, DateTime date2)
		{
			if (date1.Year != date2.Year)
			{
				return false;
			}
			if (date1.DayOfYear != date2.DayOfYear)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Compares by year, then by day of year. Year 5 against year 6 gives true whatever the
		/// days are. Equal years with day 40 against 41 give true, while 41 against 41 gives false.
		/// </summary>
		private static bool isLhsDateEarlier(DateTime date1, DateTime date2)
		{
			if (date1.Year < date2.Year)
			{
				return true;
			}
			if (date1.Year > date2.Year)
			{
				return false;
			}
			if (date1.DayOfYear < date2.DayOfYear)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A false result covers a wrong parameter count, an unparsable argument, an unknown key
		/// and any exception thrown by a filter.
		/// </summary>
		public static bool TryEvaluate(OzMessageDeliveryTask[] tasks, string domain, OzSearchToken token, out OzMessageDeliveryTask[] result)
		{
			result = null;
			try
			{
				result = evaluate(tasks, domain, token);
				// A null from evaluate is how the filters and the dispatcher report a failure, so
				// null is never passed on as a result.
				if (result == null)
				{
					return false;
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Each case checks the exact parameter count before use: one argument for most keys, two
		/// for HEADER (field name, then text), none for the flag keys.
		/// </summary>
		private static OzMessageDeliveryTask[] evaluate(OzMessageDeliveryTask[] tasks, string domain, OzSearchToken token)
		{
			var type = token.MyType;
			var parameters = token.Parameters;
			switch (type)
			{
				case OzSearchKeyType.ALL:
					return FilterAll(tasks);
				case OzSearchKeyType.ANSWERED:
					return FilterAnswered(tasks);
				case OzSearchKeyType.BCC:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterBcc(tasks, parameters[0]);
				case OzSearchKeyType.BEFORE:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterBefore(tasks, parameters[0]);
				case OzSearchKeyType.BODY:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterBody(tasks, parameters[0]);
				case OzSearchKeyType.CC:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterCc(tasks, parameters[0]);
				case OzSearchKeyType.DELETED:
					return FilterDeleted(tasks);
				case OzSearchKeyType.DRAFT:
					return FilterDraft(tasks);
				case OzSearchKeyType.FLAGGED:
					return FilterFlagged(tasks);
				case OzSearchKeyType.FROM:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterFrom(tasks, parameters[0]);
				case OzSearchKeyType.HEADER:
					if (parameters == null || parameters.Length != 2)
					{
						return null;
					}
					return FilterHeader(tasks, domain, parameters[0], parameters[1]);
				case OzSearchKeyType.KEYWORD:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterKeyword(tasks, parameters[0]);
				case OzSearchKeyType.LARGER:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterLarger(tasks, domain, parameters[0]);
				case OzSearchKeyType.NEW:
					return FilterNew(tasks);
				case OzSearchKeyType.OLD:
					return FilterOld(tasks);
				case OzSearchKeyType.ON:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterOn(tasks, parameters[0]);
				case OzSearchKeyType.RECENT:
					return FilterRecent(tasks);
				case OzSearchKeyType.SEEN:
					return FilterSeen(tasks);
				case OzSearchKeyType.SENTBEFORE:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterSentBefore(tasks, parameters[0]);
				case OzSearchKeyType.SENTON:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterSentOn(tasks, parameters[0]);
				case OzSearchKeyType.SENTSINCE:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterSentSince(tasks, parameters[0]);
				case OzSearchKeyType.SINCE:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterSince(tasks, parameters[0]);
				case OzSearchKeyType.SMALLER:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterSmaller(tasks, domain, parameters[0]);
				case OzSearchKeyType.SUBJECT:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterSubject(tasks, domain, parameters[0]);
				case OzSearchKeyType.TEXT:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterText(tasks, parameters[0]);
				case OzSearchKeyType.TO:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterTo(tasks, domain, parameters[0]);
				case OzSearchKeyType.UID:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterUid(tasks, parameters[0]);
				case OzSearchKeyType.UNANSWERED:
					return FilterUnanswered(tasks);
				case OzSearchKeyType.UNDELETED:
					return FilterUndeleted(tasks);
				case OzSearchKeyType.UNDRAFT:
					return FilterUndraft(tasks);
				case OzSearchKeyType.UNFLAGGED:
					return FilterUnflagged(tasks);
				case OzSearchKeyType.UNKEYWORD:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterUnkeyword(tasks, parameters[0]);
				case OzSearchKeyType.UNSEEN:
					return FilterUnseen(tasks);
				case OzSearchKeyType.OLDER:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterOlder(tasks, parameters[0]);
				case OzSearchKeyType.YOUNGER:
					if (parameters == null || parameters.Length != 1)
					{
						return null;
					}
					return FilterYounger(tasks, parameters[0]);
				// Key types that have no case here make evaluate return null, so the search fails.
				default:
					return null;
			}
		}

		/// <summary>
		/// Keeps tasks whose own CreateDate is within the last s seconds, inclusive. Example: s =
		/// 60 keeps tasks created at or after now minus 60 s.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterYounger(OzMessageDeliveryTask[] tasks, string nzNumberVal)
		{
			int s;
			if (!int.TryParse(nzNumberVal, out s))
			{
				return null;
			}
			// This filter uses the task's CreateDate, not the message's; an out-of-range result
			// from AddSeconds throws and is caught by TryEvaluate.
			var minimalDate = OzDateTime.Now.AddSeconds(-s);
			return tasks
				.Where(t => t.CreateDate >= minimalDate)
				.ToArray();
		}

		/// <summary>
		/// The opposite bound: it keeps tasks created at or before now minus s seconds, so a task
		/// exactly s seconds old matches both OLDER and YOUNGER.
		/// </summary>
		public static OzMessageDeliveryTask[] FilterOlder(OzMessageDeliveryTask[] tasks, string nzNumberVal)
		{
			int s;
			if (!int.TryParse(nzNumberVal, out s))
			{
				return null;
			}
			var minimalDate = OzDateTime.Now.AddSeconds(-s);
			return tasks
				.Where(t => t.CreateDate <= minimalDate)
				.ToArray();
		}
	}
}
