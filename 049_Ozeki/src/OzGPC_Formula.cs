/*
 * Form control for editing a formula: a 400 by 400 pixel C# code editor, a Check syntax button and
 * a bold status label. Clicking the button compiles the editor's text through
 * OzCSharpCodeProvider_Formula, which wraps it in an Execute method, without running it. It then
 * shows a green success text or the errors in red joined by HTML line breaks. Name, SetValue and
 * TryParse connect the editor's value to the hosting form.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_Formula : OzGPC_List, IInput, IName
    {
        OzGPC_CodeEditor _codeEditor;
        OzGPC_Button _checkSyntax;
        OzGPC_Label _stateLabel;

        OzCSharpCodeProvider_Formula _formulaController;

        public OzGPC_Formula()
        {
            _codeEditor = new OzGPC_CodeEditor(SolvaVexSyntax.CSHARP);
            _codeEditor.CSS.Box.Width = "400px";
            _codeEditor.CSS.Box.Height = "400px";
            _codeEditor.CSSUpdate();

            _checkSyntax = new OzGPC_Button("Check syntax");
            _checkSyntax.JS.OnClick += _checkSyntax_OnClick;

            _stateLabel = new OzGPC_Label();
            _stateLabel.Class += " DescriptionHeader";
            _stateLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            _stateLabel.CSSUpdate();

            _formulaController = new OzCSharpCodeProvider_Formula();

            this.AddItems(_codeEditor, _checkSyntax, _stateLabel);

            // Name starts as the editor's ID until the Name setter overrides it.
            _codeEditor.Name = _codeEditor.ID;
        }

        void _checkSyntax_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The initial list is overwritten by the out parameter, where null means the build
            // succeeded.
            List<string> errorList = new List<string>();
            // This overload compiles with the provider's shared references and no extra sources.
            _formulaController.Compile(_codeEditor.Value, out errorList);
            // If no compiler instance is installed, the list holds "Unknown error", which is shown
            // in red.
            if (errorList == null)
            {
                _stateLabel.CSS.Color.Color = OzColor.Green;
                _stateLabel.Text = "Successfully built!";
                _stateLabel.Refresh();
            }
            else
            {
                _stateLabel.CSS.Color.Color = OzColor.Red;
                _stateLabel.Text = string.Join("<br>", errorList);
                _stateLabel.Refresh();
            }
        }

        public string Name
        {
            get => _codeEditor.Name;
            set => _codeEditor.Name = value;
        }

        public void SetValue(object value)
        {
            _codeEditor.Value = (string)value;
        }

        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            // The posted string becomes the value unchanged and is always accepted.
            to = from;
            return true;
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                // Checked again inside the lock so two concurrent Dispose calls do not both unhook
                // and dispose the button.
                if (IsDisposed) return;
                if (_checkSyntax != null)
                {
                    // The handler is removed before the button is disposed so the button no longer
                    // refers back to this control.
                    _checkSyntax.JS.OnClick -= _checkSyntax_OnClick;
                    _checkSyntax.Dispose();
                    _checkSyntax = null;
                }

                base.Dispose();
            }
        }
    }
}
