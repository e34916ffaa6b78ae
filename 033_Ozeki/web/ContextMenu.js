/*
 * Context menus (OzGPC_ContextMenu, a <ul class="dropdown-menu context-menu">), written for this
 * build: a menu shows while it has the class "open"; choosing an entry (CloseContextMenu with the
 * entry's id) or a click anywhere closes the open menus.
 */
function CloseContextMenu(itemId) {
    Array.prototype.forEach.call(document.querySelectorAll('.context-menu.open'), function (m) { m.classList.remove('open'); });
}

// A menu's source (OzGPC_ContextMenuList: a desktop icon, the recycle bin, a drive, a chat
// message) opens its right menu (source ID + "_contextMenu") on a right click, its left menu
// (+ "_contextMenuLeft") on a click, at the mouse.
function OzContextMenuFunction(sourceId, event, isLeft) {
    var menu = document.getElementById(sourceId + (isLeft ? '_contextMenuLeft' : '_contextMenu'));
    CloseContextMenu();
    if (!menu) return;
    menu.style.display = 'block';
    menu.style.left = event.clientX + 'px';
    menu.style.top = event.clientY + 'px';
    menu.classList.add('open');
}

document.addEventListener('click', function () { CloseContextMenu(); });
