/*
 * Represents one chat turn as an author role plus text, serialized by data contract. ToString
 * renders it as "Role: content" using a fixed name per role, and ConvertRoleStrToEnum maps a role
 * string back to the enum.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzChatMessage", Namespace = "Ozeki")]
    public class OzChatMessage
    {
        [DataMember]
        public OzChatAuthorRole AuthorRole { get; set; }
        [DataMember]
        public string Content { get; set; }

        public OzChatMessage(OzChatAuthorRole authorRole, string content)
        {
            this.AuthorRole = authorRole;
            this.Content = content;
        }
        /// <summary>
        /// Enum values outside the four named cases render as "Undefined".
        /// </summary>
        private string AuthRoleAsString(OzChatAuthorRole a)
        {
            switch (a)
            {
                case OzChatAuthorRole.Unknown:
                    return "Unknown";
                case OzChatAuthorRole.Assistant:
                    return "Assistant";
                case OzChatAuthorRole.User:
                    return "User";
                case OzChatAuthorRole.System:
                    return "System";
                default:
                    return "Undefined";
            }
        }
        /// <summary>
        /// Matching ignores case, e.g. "ASSISTANT" gives Assistant and "tool" gives Unknown; a null
        /// role throws when ToLowerInvariant is called.
        /// </summary>
        public static OzChatAuthorRole ConvertRoleStrToEnum(string role)
        {
            switch (role.ToLowerInvariant())
            {
                case "system":
                    return OzChatAuthorRole.System;

                case "user":
                    return OzChatAuthorRole.User;

                case "assistant":
                    return OzChatAuthorRole.Assistant;
            }
            return OzChatAuthorRole.Unknown;
        }
        /// <summary>
        /// For example, role User with content "hi" gives "User: hi".
        /// </summary>
        public override string ToString()
        {
            return this.AuthRoleAsString(this.AuthorRole) + ": " + this.Content;
        }
    }
}
