/*
 * The log viewer (OzGPC_Logviewer, a connection's Events), written for this build: its panel
 * (the OzGPC_LogPanel) holds one line per log entry, oldest first; new lines go to its end and the
 * view follows them. Clear and Refresh empty the panel first.
 */
function logScrollBox(panelId) {
    var panel = document.getElementById(panelId);
    return panel ? panel.closest('.LogPanel') || panel : null;
}
function ScrollToBottomLogPanel(panelId) {
    var box = logScrollBox(panelId);
    if (box) box.scrollTop = box.scrollHeight;
}
function InitLogviewer(id, panelId) { ScrollToBottomLogPanel(panelId); }
function RemoveAllLine(panelId) {
    var panel = document.getElementById(panelId);
    if (panel) panel.replaceChildren();
}
// New entries (their HTML) go to the end; the panel keeps at most max lines.
function RefreshLogviewer(id, panelId, htmls, max) {
    var panel = document.getElementById(panelId);
    if (!panel) return;
    htmls.forEach(function (html) { panel.append.apply(panel, parseHTML(html)); });
    while (max && panel.children.length > max) panel.firstElementChild.remove();
    ScrollToBottomLogPanel(panelId);
}
// Entries of the log cache (newest first) each go before the first line.
function FirstChildAppend(panelId, htmls, ids) {
    var panel = document.getElementById(panelId);
    if (!panel) return;
    htmls.forEach(function (html) { panel.prepend.apply(panel, parseHTML(html)); });
}
