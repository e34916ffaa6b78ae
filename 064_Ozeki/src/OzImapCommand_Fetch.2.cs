/*
 * Handles FETCH. The sequence set is split off the parameters, and the remaining data items, with
 * ALL, FAST and FULL expanded, are parsed into data item objects. For each selected message the
 * task is converted to an email and parsed once, each data item renders its part from it, and the
 * parts are joined into one untagged "* n FETCH (...)" line, where n is the task's Imap_Position
 * tag. Any failure in parsing, selection or rendering discards the untagged lines and returns only
 * a tagged BAD.
 */
using Ozeki.EmailParser;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// This class represents the Fetch command of the IMAP protocol: https://tools.ietf.org/html/rfc3501#section-6.4.5
    /// </summary>
    class OzImapCommand_Fetch : OzImapCommand
    {
        string _fetchTarget;
        string _dataItems;

        /// <summary>
        /// The Fetch command's arguments contain the FetchTarget and the DataItems.
        /// FetchTarget is a sequence set {1:*}
        /// DataItems can be: Macro {All, Fast, Full} / SingleDataItem {Flags} / MultipleDataItems {Flags InternalDate RFC822.Size Envelope}
        /// 
        /// See the Fetch command specification for more info: https://tools.ietf.org/html/rfc3501#section-6.4.5
        /// </summary>
        public override void AppendCommandParams(string commandParams)
        {
            _fetchTarget = CyneTraStrings.ChopFront(ref commandParams, " ");
            _dataItems = replaceMacro(commandParams);
        }

        /// <summary>
        /// Only a parameter that is exactly one macro name, in any case, is expanded: "fast"
        /// becomes the parenthesized list, while "(FAST)" or "ALL FLAGS" pass through unchanged.
        /// </summary>
        string replaceMacro(string macro)
        {
            if (string.IsNullOrEmpty(macro))
                return macro;

            switch (macro.ToUpperInvariant())
            {
                case "ALL":
                    return "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE)";

                case "FAST":
                    return "(FLAGS INTERNALDATE RFC822.SIZE)";

                case "FULL":
                    return "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODY)";

                default:
                    return macro;
            }
        }

        protected override string GetResponseSafe()
        {
            var sb = new StringBuilder();
            // On failure the partly filled builder is dropped, so no untagged FETCH lines reach
            // the client.
            if (!appendUntaggedResponses(sb))
                return GetResponse_BAD("Arguments invalid.");

            sb.Append(Tag + " OK Fetch completed.\r\n");
            return sb.ToString();
        }

        bool appendUntaggedResponses(StringBuilder sb)
        {
            List<OzImapFetchDataItem> fetchDataItems;
            // Data items are parsed before any messages are looked up, so a bad item list fails
            // without querying the mailbox.
            if (!TryGetDataItems(_dataItems, out fetchDataItems))
                return false;

            if (string.IsNullOrEmpty(_fetchTarget))
                return false;

            var tasks = GetMessages(_fetchTarget);
            if (tasks == null)
                return false;

            if (!appendUntaggedResponse(sb, tasks, fetchDataItems))
                return false;

            return true;
        }

        bool appendUntaggedResponse(StringBuilder sb, OzMessageDeliveryTask[] tasks, List<OzImapFetchDataItem> fetchDataItems)
        {
            foreach (var task in tasks)
            {
                var email = OzEmailServerCommon.EnvToEmail(task, Session.ConfigOfEmailImapServer.ImapDomain);
                var parser = new OzEmailMessageParser(email);

                var msgAttList = new List<string>();
                foreach (var dataItem in fetchDataItems)
                {
                    // The same data item objects are reused for every message, so Session is
                    // assigned again before each render.
                    dataItem.Session = Session;

                    var dataItemResponse = dataItem.CreateResponse(task, email, parser);
                    // One item rendering empty text fails the whole fetch, even after other
                    // messages were rendered.
                    if (string.IsNullOrEmpty(dataItemResponse))
                        return false;

                    msgAttList.Add(dataItemResponse);
                }


                var msgAttString = string.Join(" ", msgAttList);
                var msgSeqPosInMailbox = task.Message.Tags.GetTag("Imap_Position");
                var response = "* " + msgSeqPosInMailbox + " FETCH (" + msgAttString + ")";
                sb.Append(response + "\r\n");
            }

            return true;
        }

        /// <summary>
        /// Overridable hooks: a derived command can change how items are parsed or how the sequence
        /// set picks messages; the default picks by position.
        /// </summary>
        protected virtual bool TryGetDataItems(string arguments, out List<OzImapFetchDataItem> fetchDataItems)
        {
            return TryParseFetchArguments(arguments, out fetchDataItems);
        }

        protected virtual OzMessageDeliveryTask[] GetMessages(string sequenceSet)
        {
            return GetMessagesByPos(sequenceSet);
        }

        #region Parsing

        /// <summary>
        /// Groups: 1 is the item name, 2 an optional bracketed section, 3 an optional
        /// angle-bracketed partial, 4 the rest after spaces. Example: "BODY[HEADER]&lt;0.100&gt;
        /// FLAGS" gives BODY, [HEADER], &lt;0.100&gt; and FLAGS.
        /// </summary>
        const string REGEX_ARG_PARSER = @"^([A-Z0-9.]+)([\[][^\]]*[\]])?([<][^>]*[>])?[ ]*(.*)$";

        protected bool TryParseFetchArguments(string argument, out List<OzImapFetchDataItem> result)
        {
            result = new List<OzImapFetchDataItem>();
            if (string.IsNullOrEmpty(argument))
                return false;

            // The whole argument is upper-cased, so section and partial text also reach the items
            // in upper case.
            var input = argument.Trim().ToUpperInvariant();
            // One pair of outer parentheses is stripped, and an opening one without a closing one
            // is rejected; "()" leaves empty input, so the loop is skipped and an empty item list
            // counts as success.
            if (input.StartsWith("("))
            {
                if (!input.EndsWith(")"))
                    return false;
                else
                    input = input.Substring(1, input.Length - 2);
            }

            while (input.Length > 0)
            {
                var match = Regex.Match(input, REGEX_ARG_PARSER);
                if (!match.Success)
                    return false;

                var dataItem = OzImapFetchDataItemFactory.Create(match.Groups[1].Value);
                if (dataItem == null)
                    return false;

                var sectionVal = match.Groups[2].Value;
                if (!setSectionVal(dataItem, sectionVal))
                    return false;

                var partialVal = match.Groups[3].Value;
                if (!setPartialVal(dataItem, partialVal))
                    return false;

                result.Add(dataItem);

                input = match.Groups[4].Value;
            }

            return true;
        }

        /// <summary>
        /// Strips the brackets, so "[HEADER]" becomes "HEADER"; a section on an item that does not
        /// support one is an error, while an absent section is accepted.
        /// </summary>
        bool setSectionVal(OzImapFetchDataItem dataItem, string sectionVal)
        {
            if (string.IsNullOrEmpty(sectionVal))
                return true;

            if (!dataItem.IsSectionParamSupported)
                return false;

            sectionVal = sectionVal.Substring(1, sectionVal.Length - 2);
            dataItem.SetSectionVal(sectionVal);

            return true;
        }

        /// <summary>
        /// The partial is handled the same way: "&lt;0.100&gt;" becomes "0.100".
        /// </summary>
        bool setPartialVal(OzImapFetchDataItem dataItem, string partialVal)
        {
            if (string.IsNullOrEmpty(partialVal))
                return true;

            if (!dataItem.IsPartialParamSupported)
                return false;

            partialVal = partialVal.Substring(1, partialVal.Length - 2);
            dataItem.SetPartialVal(partialVal);

            return true;
        }
        #endregion
    }
}
