using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract]
    public class OzHtmlHead_CSS : OzHtmlHead
    {
        public OzHtmlHead_CSS(string href)
        {
            Source = href;
        }

        /// <summary>
        /// The as-cast also accepts OzHtmlHead_CSSExternal, so a plain and an external stylesheet
        /// with the same href compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            OzHtmlHead_CSS scriptSource = obj as OzHtmlHead_CSS;
            if (scriptSource == null)
                return(false);
            return scriptSource.Source == this.Source;
        }

        public override string ToString()
        {
            if (Source.StartsWith("http://") || Source.StartsWith("https://"))
                return "<link type=\"text/css\" href=\"" + Source + "\" rel=\"stylesheet\"/>";

            string sourceVersion = OzHttpResp.VersionedSource(Source);
            return "<link type=\"text/css\" href=\"" + sourceVersion + "\" rel=\"stylesheet\"/>"; 
        }
    }

    [DataContract]
    public class OzHtmlHead_CSSExternal : OzHtmlHead_CSS
    {
        public OzHtmlHead_CSSExternal(string src) : base(src)
        {
        }
        /// <summary>
        /// Skips both the prefix check and versioning, so a relative href is written exactly as
        /// given.
        /// </summary>
        public override string ToString()
        {
            return "<link type=\"text/css\" href=\"" + Source + "\" rel=\"stylesheet\"/>";
        }
    }

    [DataContract]
    public class OzHtmlHead
    {
        public enum OzHeadPosition : byte { Top = 0, Bottom = 1 };

        /// <summary>
        /// Only Source carries DataMember, so data contract serialization does not carry Position.
        /// </summary>
        [DataMember]
        public string Source;

        public OzHtmlHead()
        {
            // Every entry starts at Bottom, and Top has to be set explicitly.
            Position = OzHeadPosition.Bottom;
        }

        public OzHeadPosition Position
        {
            get;
            set;
        }
    }

    [DataContract]
    public class OzHtmlHead_Script : OzHtmlHead
    {
        public OzHtmlHead_Script(string src)
        {
            Source = src;
        }

        /// <summary>
        /// Uses the same rule as the CSS entry: an OzHtmlHead_ScriptExternal with the same src also
        /// compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            OzHtmlHead_Script scriptSource = obj as OzHtmlHead_Script;
            if (scriptSource == null)
                return (false);
            return scriptSource.Source == this.Source;
        }

        public override string ToString()
        {
            // Relative paths get the versioned source and absolute http(s) URLs do not; the
            // comparison is case-sensitive.
            if (Source.StartsWith("http://") || Source.StartsWith("https://"))
                return "<script text=\"text/javascript\" src=\"" + Source + "\"></script>";

            string sourceVersion = OzHttpResp.VersionedSource(Source);
            return "<script text=\"text/javascript\" src=\"" + sourceVersion + "\"></script>";
        }
    }

    [DataContract]
    public class OzHtmlHead_ScriptExternal : OzHtmlHead_Script
    {
        public OzHtmlHead_ScriptExternal(string src) : base(src) { }
        public override string ToString()
        {
            return "<script text=\"text/javascript\" src=\"" + Source + "\"></script>";
        }
    }
}
