namespace Ozeki.WbXml
{
    /// <summary>
    /// Error codes the XML and WBXML readers report (ozXMLError): 0 general, 1 XML parse error,
    /// 2 IO error, 3 syntax error, 4 WBXML parse error.
    /// </summary>
    class ozBaseThingsForXML
    {
        public const int ERROR_READING_GENERAL = 0;
        /// <summary>An element that does not belong where it stands.</summary>
        public const int ERROR_READING_UNKNOWN_TAG = 1;
        public const int ERROR_READING_IO = 2;
        /// <summary>A missing, repeated, unknown or wrong attribute.</summary>
        public const int ERROR_READING_UNKNOWN_ATTR = 3;
        /// <summary>A WBXML element that is not closed, or a code that is no element there.</summary>
        public const int ERROR_READING_TAG_END = 4;
    }
}
