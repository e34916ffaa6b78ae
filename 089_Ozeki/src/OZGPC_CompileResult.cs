using System.Collections.Generic;

namespace Ozeki;

/// <summary>
/// This GPC can be used to show compilation status report and compilation results of code.
/// </summary>
public class OzGPC_CompileResult : OzGPC_List_FullWidth
{
    /// <summary>
    /// Console that receives every append and clear call of this control.
    /// </summary>
    private OzGPC_CompileConsole _console;


    protected override List<OzHtmlHead> HeadElements()
    {
        return new List<OzHtmlHead>
        {
            new OzHtmlHead_CSS("CompileResult.css"),
        };
    }

    /// <summary>
    /// Get a compile display for a program run
    /// </summary>
    /// <param name="leftText">The text to show if nothing has been compiled</param>
    public OzGPC_CompileResult(string leftText = "")
        : base("0")
    {
        AddClass("compileResult");

        OzGPC_CompileStatus status = new();
        status.AddClass("compileStatus");
        // Null or empty left text falls back to the default prompt.
        if (string.IsNullOrEmpty(leftText))
        {
            status.LeftText = "Click compile";
        }
        else
        {
            status.LeftText = leftText;
        }
        // The status line is added before the console, so it comes first in the list.
        Add(status, "100%", "auto");

        _console = new OzGPC_CompileConsole();

        Add(_console, "100%", "auto");
    }

    /// <summary>
    /// This and the append methods below pass straight through to the console.
    /// </summary>
    public void ClearErrors()
    {
        _console.ClearErrors();
    }

    public void AppendErrors(List<string> errors)
    {
        _console.AppendErrors(errors);
    }

    public void AppendEvents(List<string> errors)
    {
        _console.AppendEvents(errors);
    }

    public void AppendAppMessages(string message)
    {
        _console.AppendAppMessages(message);
    }

    public void AppendAppMessages(List<string> errors)
    {
        _console.AppendAppMessages(errors);
    }

    public void AppendResults(List<string> errors)
    {
        _console.AppendResults(errors);
    }

}
