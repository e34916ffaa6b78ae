/*
 * Wraps a C# code editor filling the whole area and gives plain get and set access to its text.
 */
namespace Ozeki
{
    public class OzGPC_SourceEditor : OzGPC_List_FullWidth
    {
        public OzGPC_CodeEditor CodeEditor { get; private set; }

        public OzGPC_SourceEditor(bool lineNumbers = false)
        {
            CodeEditor = new OzGPC_CodeEditor(SolvaVexSyntax.CSHARP, string.Empty, lineNumbers, true, true);
            Add(CodeEditor, "100%", "100%");
        }

        public string GetSource()
        {
            return CodeEditor.Value;
        }

        public void SetSource(string var)
        {
            // Skips the assignment and refresh when the text is unchanged, so a reload does not
            // redraw the editor for nothing.
            if (CodeEditor.Value == var) return;
            CodeEditor.Value = var;
            CodeEditor.Refresh();
        }
    }
}
