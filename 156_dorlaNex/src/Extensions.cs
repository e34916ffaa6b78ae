/*
 * Provides string and StringBuilder helpers for the MM4 code. The substring test returns false for
 * null input, and the splits treat a whole string as one separator. Another helper swaps only the
 * last match of a substring, and the AppendFormatLine overloads end each formatted line.
 */
using System;
using System.Text;

namespace dorlaNex
{
    internal static class Extensions
    {
        internal static Boolean Contains(this String source, String value, StringComparison comparison)
        {
            // Returns false instead of throwing when either string is null.
            return source != null && value != null && source.IndexOf(value, comparison) >= 0;
        }

        internal static Boolean ContainsIgnoreCase(this String source, String value)
        {
            // Compares with the invariant culture ignoring case, so "mm4_forward.res" matches
            // "MM4_forward.RES".
            return source.Contains(value, StringComparison.InvariantCultureIgnoreCase);
        }

        internal static String[] Split(this String source, String value)
        {
            // Empty entries are kept, so "a\r\n\r\nb" split on "\r\n" gives "a", "", "b".
            return source.Split(value, StringSplitOptions.None);
        }

        internal static String[] Split(this String source, String value, StringSplitOptions options)
        {
            return source.Split(new String[] {value}, options);
        }

        internal static String ReplaceLastOccurrence(this String source, String find, String replace)
        {
            Int32 lastFindIndex = source.LastIndexOf(find);

            if (lastFindIndex == -1)
            {
                return source;
            }

            // Example: "a.b.c" with find "." and replace "-" gives "a.b-c"; when find is absent
            // the source comes back unchanged.
            return source.Remove(lastFindIndex, find.Length).Insert(lastFindIndex, replace);
        }

        internal static Boolean StartsWithIgnoreCase(this String source, String value)
        {
            // Lowercases with the current culture, unlike ContainsIgnoreCase, which uses the
            // invariant culture.
            String lowerSource = source.ToLower(), lowerValue = value.ToLower();
            return lowerSource.StartsWith(lowerValue);
        }

        internal static StringBuilder AppendFormatLine(this StringBuilder builder, String format, params Object[] args)
        {
            // The fixed-argument overloads below call the matching AppendFormat overloads; each
            // appends one line break after the formatted text.
            return builder.AppendFormat(format, args).AppendLine();
        }

        internal static StringBuilder AppendFormatLine(this StringBuilder builder, String format, Object arg0)
        {
            return builder.AppendFormat(format, arg0).AppendLine();
        }

        internal static StringBuilder AppendFormatLine(this StringBuilder builder, String format, Object arg0, Object arg1)
        {
            return builder.AppendFormat(format, arg0, arg1).AppendLine();
        }

        internal static StringBuilder AppendFormatLine(this StringBuilder builder, String format, Object arg0, Object arg1, Object arg2)
        {
            return builder.AppendFormat(format, arg0, arg1, arg2).AppendLine();
        }
    }
}
