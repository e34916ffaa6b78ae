/*
 * The code editor (OzGPC_CodeEditor) in its plainest form: its text area is the editor, with no
 * syntax highlighting. The server takes the editor's text only from the editor's own reports, so
 * the text is reported (ca=OnCodeDownload&Text=...) when the user leaves the text area, before the
 * click that follows (a form's Ok, a run button) is sent; Ctrl+S reports it as saved (OnCodeSave);
 * with real-time notifications on, each change is told (OnCodeChangeText).
 */
function initSolvaVexEditor(id, textAreaId, mode, lineNumbers, lineWrapping, onInputEvent) {
    var area = document.getElementById(textAreaId);
    if (!area || area.dataset.codeEditor) return;
    area.dataset.codeEditor = id;
    area.classList.add('CodeEditorText');
    area.spellcheck = false;
    area.wrap = lineWrapping == 'False' ? 'off' : 'soft';
    area.addEventListener('change', function () {
        clientAction(id, 'ca=OnCodeDownload&Text=' + encodeURIComponent(area.value));
    });
    area.addEventListener('keydown', function (e) {
        if ((e.ctrlKey || e.metaKey) && (e.key == 's' || e.key == 'S')) {
            e.preventDefault();
            clientAction(id, 'ca=OnCodeSave&Text=' + encodeURIComponent(area.value));
        }
    });
    if (onInputEvent == 'True')
        area.addEventListener('input', function () { clientAction(id, 'ca=OnCodeChangeText'); });
}
