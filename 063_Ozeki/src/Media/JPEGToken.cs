/*
 * Pairs one multipart part's header text with its body text, both fixed when it is built.
 */
namespace Ozeki.Media
{
    internal class JPEGToken
    {
        public string Header { get; private set; }
        public string Content { get; private set; }

        public JPEGToken(string header, string content)
        {
            Header = header;
            Content = content;
        }
    }
}
