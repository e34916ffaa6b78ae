/*
 * Holds the seven parts of the email editor form and lets the framework walk them as child
 * components.
 */
namespace Ozeki.Editor;

/// <summary>
/// OzGPC_EmailEditor model.
/// </summary>
public class OzGPC_EmailEditor_Model : OzGPC_Model
{
    public OzGPC_List Originator { get; set; }
    public OzGPC_List Recipients { get; set; }
    public OzGPC_List Subject { get; set; }
    public OzGPC_List Body { get; set; }
    public OzGPC_List Signature { get; set; }
    public OzGPC_List Attachments { get; set; }

    public OzGPC_Button Submit { get; set; }

    /// <summary>
    /// Visits the slots in form order, Originator through Submit, and returns true at the first
    /// slot for which the callback reports true; false means every slot was walked.
    /// </summary>
    public override bool IndexChildren(Func<OzGPC, bool> function)
    {
        if (IndexChildren(Originator, function))
        {
            return true;
        }

        if (IndexChildren(Recipients, function))
        {
            return true;
        }

        if (IndexChildren(Subject, function))
        {
            return true;
        }

        if (IndexChildren(Body, function))
        {
            return true;
        }

        if (IndexChildren(Signature, function))
        {
            return true;
        }
        if (IndexChildren(Attachments, function))
        {
            return true;
        }

        if (IndexChildren(Submit, function))
        {
            return true;
        }

        return false;
    }
}
