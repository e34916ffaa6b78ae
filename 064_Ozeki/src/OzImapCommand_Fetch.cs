/*
 * Handles the IMAP FETCH command. The parameters are split into a target sequence set and a
 * data-item list, and the ALL, FAST and FULL macros are expanded into their item lists. When the
 * response is requested, the item list is parsed into OzImapFetchDataItem objects through
 * OzImapFetchDataItemFactory, and the target is resolved to delivery tasks. Each task then yields
 * one untagged FETCH line built from every item's CreateResponse output. AppendCommandParams must
 * run first, because GetResponseSafe reads the two fields it sets, and any parse or item failure
 * turns the whole reply into BAD.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Ozeki.EmailParser;

namespace Ozeki
{
	internal class OzImapCommand_Fetch : OzImapCommand
    {
        /// <summary>
        /// Holds what ChopFront removes from the front of the parameters; it is passed to
        /// GetMessages as the sequence set.
        /// </summary>
        private string _fetchTarget;
        /// <summary>
        /// Holds the data-item text after macro expansion; it is only parsed when the response is
        /// built.
        /// </summary>
        private string _dataItems;

        /// <summary>
        /// Matches one data item at the start of the remaining text: group 1 is the item name,
        /// group 2 an optional [section], group 3 an optional &lt;partial&gt;, and group 4
        /// everything after the following spaces. Example: "BODY[HEADER]&lt;0.100&gt; UID" gives
        /// BODY, [HEADER], &lt;0.100&gt; and UID.
        /// </summary>
        private const string REGEX_ARG_PARSER = @"^([A-Z0-9.]+)([\[][^\]]*[\]])?([<][^>]*[>])?[ ]*(.*)$";

        public override void AppendCommandParams(string commandParams)
        {
            _fetchTarget = CyneTraStrings.ChopFront(ref commandParams, " ");
            _dataItems = replaceMacro(commandParams);
        }

        /// <summary>
        /// Only a whole parameter string equal to a macro name, ignoring case, is expanded, so
        /// "all" becomes the ALL list. Something like "(ALL)" passes through unchanged, and the
        /// parser then rejects it because ALL is not a known item name.
        /// </summary>
        private string replaceMacro (string macro)
        {
            if ( string.IsNullOrEmpty(macro) )
            {
                return macro;
            }

            var upMacro = macro.ToUpperInvariant();
            if (upMacro == "ALL")
            {
                return "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE)";
            }

            if (upMacro == "FAST")
            {
                return @"(FLAGS INTERNALDATE RFC822.SIZE)";
            }

            if (upMacro == "FULL")
            {
                return @"(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODY)";
            }
            
            return macro;
        }

		protected override string GetResponseSafe()
		{
            var sb = new StringBuilder();
            // On failure, the untagged lines already written to sb are discarded and only the BAD
            // reply is returned.
            if (!appendUntaggedResponses(sb))
            {
                return GetResponse_BAD("Arguments invalid.");
            }

            sb.Append(Tag + " OK Fetch completed.\r\n");            

            return sb.ToString();
		}

        protected bool TryParseFetchArguments(string argument, out List<OzImapFetchDataItem> result)
        {
            result = new List<OzImapFetchDataItem>();
            if (String.IsNullOrEmpty(argument))
            {
                return false;
            }

            // Because the text is upper-cased here, item names, section text and header field
            // names all reach the data items in upper case.
            var ucArgument = argument.Trim().ToUpperInvariant();
            if (ucArgument.StartsWith("(")) // Chop surrounding brackets.
            {
                if (!ucArgument.EndsWith(")"))
                {
                    return false;
                }

                // Only one pair of brackets is removed, and only when the text both starts and
                // ends with them; "(FLAGS" is rejected.
                ucArgument = ucArgument.Substring(1, ucArgument.Length - 2);
            }

            // Each pass consumes one item from the front. For example, "FLAGS UID" yields FLAGS,
            // then UID, and the empty remainder ends the loop. An unknown name or an unsupported
            // bracket fails the whole list, and result is left holding the items parsed so far.
            while (ucArgument.Length > 0)
            {
                var match = Regex.Match(ucArgument, REGEX_ARG_PARSER);
                if (!match.Success)
                {
                    return false;
                }
                
                var fetchDataItem = OzImapFetchDataItemFactory.Create(match.Groups[1].Value);
                if (fetchDataItem == null)
                {
                    return false;
                }

                var section = match.Groups[2].Value;
                if (!setSectionVal(fetchDataItem, section))
                {
                    return false;
                }

                var partial = match.Groups[3].Value;
                if (!setPartialVal(fetchDataItem, partial))
                {
                    return false;
                }

                result.Add(fetchDataItem);

                ucArgument = match.Groups[4].Value;
            }
      
            return true;
        }

        private bool setSectionVal(OzImapFetchDataItem dataItem, string sectionVal)
        {
            if (String.IsNullOrEmpty(sectionVal))
            {
                return true;
            }
            if (!dataItem.IsSectionParamSupported)
            {
                return false;
            }

            // Strips the surrounding brackets. "[]" therefore gives an empty string, which Body
            // treats as the whole message; this differs from null, which means no brackets were
            // given.
            sectionVal = sectionVal.Substring(1, sectionVal.Length - 2);
            dataItem.SetSectionVal(sectionVal);

            return true;
        }

        private bool setPartialVal(OzImapFetchDataItem dataItem, string partialVal)
        {
            if (String.IsNullOrEmpty(partialVal))
            {
                return true;
            }
            if (!dataItem.IsPartialParamSupported)
            {
                return false;
            }

            // Strips the angle brackets, so "<0.100>" is stored as "0.100".
            partialVal = partialVal.Substring(1, partialVal.Length - 2);
            dataItem.SetPartialVal(partialVal);

            return true;
        }

        private bool appendUntaggedResponses(System.Text.StringBuilder sb)
        {
            List<OzImapFetchDataItem> fetchDataItems;
            if ( !TryGetDataItems(_dataItems, out fetchDataItems) )
            {
                return false;
            }
      
            // The data items are parsed before the target is checked, so both must be valid for
            // any output.
            if (String.IsNullOrEmpty(_fetchTarget))
            {
                return false;
            }
           
            var tasks = GetMessages(_fetchTarget);
            if (tasks == null)
            {
                return false;
            }

            if (!appendUntaggedResponse(sb, tasks, fetchDataItems))
            {
                return false;
            }

            return true;
        }

        private bool appendUntaggedResponse(StringBuilder sb, OzMessageDeliveryTask[] tasks, List<OzImapFetchDataItem> fetchDataItems)
        {
            foreach (var task in tasks)
            {
                var rawEmail = OzEmailServerCommon.EnvToEmail(task, Session.ConfigOfEmailImapServer.ImapDomain);
                var emailMessage = new OzEmailMessageParser(rawEmail);                

                var dataItemStrings = new List<string>();
                foreach (var fetchDataItem in fetchDataItems)
                {
                    // The session is assigned on every pass because items such as BODY use it to
                    // write back the Seen flag.
                    fetchDataItem.Session = this.Session;
                    var dataItemStr = fetchDataItem.CreateResponse(task, rawEmail, emailMessage);
                    // An empty string from any item aborts the whole command, not just this
                    // message. UID on a message without an Imap_Uid tag is one case that does
                    // this.
                    if (String.IsNullOrEmpty(dataItemStr))
                    {
                        return false;
                    }
                    dataItemStrings.Add(dataItemStr);
                }

                // Item outputs are joined with spaces inside the parentheses, in request order.
                var responseBody = String.Join(" ", dataItemStrings);
                var untaggedResponse = createUntaggedResponse(task, responseBody);
                sb.Append(untaggedResponse + "\r\n");
            }

            return true;
        }

        private static string createUntaggedResponse(OzMessageDeliveryTask task, string responseBody)
        {
            // The sequence number comes from the message's Imap_Position tag, giving for example *
            // 3 FETCH (FLAGS (\Seen) UID 7).
            var i = task.Message.Tags.GetTag("Imap_Position");
            return "* " + i + " FETCH (" + responseBody + ")";
        }

        /// <summary>
        /// These are overridable hooks. The base versions parse the item list and resolve the set
        /// by position through GetMessagesByPos, and a null result from GetMessages makes the
        /// command BAD.
        /// </summary>
        protected virtual bool TryGetDataItems(string arguments, out List<OzImapFetchDataItem> fetchDataItems)
        {
            return TryParseFetchArguments(arguments, out fetchDataItems);
        }

        protected virtual OzMessageDeliveryTask[] GetMessages(string sequenceSet)
        {
            return GetMessagesByPos(sequenceSet);
        }
    }
}
