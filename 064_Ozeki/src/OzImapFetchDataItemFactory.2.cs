/*
 * Maps a FETCH data item name, in any case, to a new item object of the matching type. Unknown
 * names give null.
 */
namespace Ozeki
{
    using System;

    internal class OzImapFetchDataItemFactory
    {
        public static OzImapFetchDataItem Create(string dataItem)
        {
            // Only exact names match. A name carrying a section, such as "BODY[TEXT]", falls
            // through to null.
            switch (dataItem.ToUpperInvariant())
            {
                case "BODY":
                    return new OzImapFetchDataItem_Body();

                case "BODY.PEEK":
                    return new OzImapFetchDataItem_Body_Peek();

                case "BODYSTRUCTURE":
                    return new OzImapFetchDataItem_BodyStructure();

                case "ENVELOPE":
                    return new OzImapFetchDataItem_Envelope();

                case "FLAGS":
                    return new OzImapFetchDataItem_Flags();

                case "INTERNALDATE":
                    return new OzImapFetchDataItem_InternalDate();

                case "RFC822":
                    return new OzImapFetchDataItem_RFC822();

                case "RFC822.HEADER":
                    return new OzImapFetchDataItem_RFC822_Header();

                case "RFC822.SIZE":
                    return new OzImapFetchDataItem_RFC822_Size();

                case "RFC822.TEXT":
                    return new OzImapFetchDataItem_RFC822_Text();

                case "UID":
                    return new OzImapFetchDataItem_Uid();
            }
            return null;
        }
    }
}
