/*
 * Lexes IMAP-style search input into tokens. splitInput breaks the text at whitespace and at "("
 * and ")", and keeps each double-quoted run whole with its quotes. A piece that is a parenthesis
 * or a defined OzSearchKeyType name becomes a new token. Any other piece is appended to the
 * Parameters of the token before it. For example, NOT "x" gives one NOT token with the parameter
 * "x" in quotes.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;

    internal class OzSearchToken
    {
        public OzSearchKeyType MyType;
        /// <summary>
        /// Stays null until a non-key piece follows the token, and then grows by one entry per
        /// piece.
        /// </summary>
        public string[] Parameters;

        public OzSearchToken(OzSearchKeyType type)
        {
            this.MyType = type;
        }

        public override string ToString()
        {
            string str = this.MyType.ToString();
            if (this.Parameters != null)
            {
                // Parameters are joined with ", ", so a NOT token with parameters a and b prints
                // as "NOT a, b".
                str = str + " " + string.Join(", ", this.Parameters);
            }
            return str;
        }

        public static bool TryLex(string input, out List<OzSearchToken> tokens)
        {
            tokens = new List<OzSearchToken>();
            // Null or empty input fails and leaves an empty list.
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
            foreach (string str in splitInput(input))
            {
                OzSearchToken token;
                if (tryParseToken(str, out token))
                {
                    tokens.Add(token);
                    continue;
                }
                // A first piece that is not a key has no token to attach to, so lexing fails.
                if (tokens.Count == 0)
                {
                    return false;
                }
                OzSearchToken lastToken = tokens[tokens.Count - 1];
                if (lastToken.Parameters == null)
                {
                    lastToken.Parameters = new string[] { str };
                    continue;
                }
                // Copies into an array one entry longer, so ["a"] plus "b" gives ["a", "b"].
                string[] destinationArray = new string[lastToken.Parameters.Length + 1];
                Array.Copy(lastToken.Parameters, destinationArray, lastToken.Parameters.Length);
                destinationArray[destinationArray.Length - 1] = str;
                lastToken.Parameters = destinationArray;
            }
            return true;
        }

        private static bool tryParseToken(string input, out OzSearchToken token)
        {
            token = null;
            // Parentheses are checked before the enum lookup, since they are not key names.
            if (input == "(")
            {
                token = new OzSearchToken(OzSearchKeyType.Lparent);
                return true;
            }
            if (input == ")")
            {
                token = new OzSearchToken(OzSearchKeyType.Rparent);
                return true;
            }
            OzSearchKeyType type;
            // Enum.TryParse is case-sensitive here; only defined key names count as keys.
            if (!Enum.TryParse<OzSearchKeyType>(input, out type) || !Enum.IsDefined(typeof(OzSearchKeyType), input))
            {
                return false;
            }
            token = new OzSearchToken(type);
            return true;
        }

        private static string[] splitInput(string input)
        {
            input = input.Trim();
            List<string> list = new List<string>();
            int startIndex = 0;
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                // Whitespace ends the current piece, and the piece is added even when it is empty.
                if (char.IsWhiteSpace(c))
                {
                    string item = input.Substring(startIndex, i - startIndex);
                    list.Add(item);
                    startIndex = i + 1;
                }
                else if ((c == '(') || (c == ')'))
                {
                    // Text directly before a parenthesis is split off first, so "(NOT" gives "("
                    // and "NOT".
                    if (i > startIndex)
                    {
                        list.Add(input.Substring(startIndex, i - startIndex));
                    }
                    list.Add(c.ToString());
                    startIndex = i + 1;
                }
                else if (c == '"')
                {
                    // An opening quote with no closing one makes splitInput return no pieces, and
                    // TryLex then returns true with no tokens.
                    int closingQuote = input.IndexOf('"', i + 1);
                    if (closingQuote == -1)
                    {
                        return new string[0];
                    }
                    // The quoted run keeps both quotes. Setting i to the closing quote makes the
                    // scan resume right after it, and a quote inside the run cannot be escaped.
                    string quoted = input.Substring(i, (closingQuote - i) + 1);
                    list.Add(quoted);
                    startIndex = closingQuote + 1;
                    i = closingQuote;
                }
            }
            // Adds the text after the last separator, such as "B" in "A B".
            if (startIndex < input.Length)
            {
                string rest = input.Substring(startIndex, input.Length - startIndex);
                list.Add(rest);
            }
            return list.ToArray();
        }
    }
}
