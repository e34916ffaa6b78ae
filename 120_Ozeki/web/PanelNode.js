// Navigation panel (OzGPC_NavigationPanel): a click on a node marks it active and gives the
// server its index (ca=OnClick&SelectedIndex=i). In client-side mode the node's link is the ID of
// its content container, and the script shows that container in place of the others; in
// server-side mode the link is empty and the server sends the content with the next poll.

function panelNodes(navPanelId) {
    var panel = document.getElementById(navPanelId);
    var menu = panel ? panel.querySelector(':scope > .PanelNodesContainer') : null;
    return menu ? Array.prototype.slice.call(menu.querySelectorAll('.PanelNode')) : [];
}

function ShowMainContent(item, link, navPanelId) {
    var node = item.parentElement;
    var nodes = panelNodes(navPanelId);
    nodes.forEach(function (n) { n.classList.toggle('PanelNodeActive', n === node); });
    var content = link ? document.getElementById(link) : null;
    if (content) {
        Array.prototype.forEach.call(content.parentElement.children, function (c) { c.style.display = 'none'; });
        content.style.display = 'inline-flex';
    }
    var index = nodes.indexOf(node);
    if (index >= 0) clientAction(navPanelId, 'ca=OnClick&SelectedIndex=' + index);
}

// The arrow beside the nodes folds the menu away (narrow screens) and opens it again.
function PanelNodeArrowClick(navPanelId) {
    var panel = document.getElementById(navPanelId);
    if (panel) panel.classList.toggle('PanelNodesFolded');
}
