/*
 * SubjectAndBody is its own value 2, not Subject combined with Body.
 */
namespace CyvaRix.Config.Types
{
    public enum MailContent
    {
        Subject,
        Body,
        SubjectAndBody
    }
}
