namespace evreVia
{
    /// <summary>
    /// One (non-multipart) part of a MIME body: its name, content type and decoded content.
    /// </summary>
    public class MimeAttachment
    {
        public string Name;
        public string ContentType;
        public string ContentId;
        public byte[] DecodedContent = new byte[0];
    }
}
