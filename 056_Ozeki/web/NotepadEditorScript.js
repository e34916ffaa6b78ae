/*
 * Notepad's editor: the code editor (CodeEditor.js) with the notepad's word wrap setting; its text
 * reaches the server the code editor's way, so the menu's Save writes what was typed.
 */
function initNotepadEditor(id, textAreaId, wrap, homeId) {
    initSolvaVexEditor(id, textAreaId, 'none', 'False', wrap, 'False');
    var area = document.getElementById(textAreaId);
    if (area) area.wrap = wrap == 'False' ? 'off' : 'soft';
}
