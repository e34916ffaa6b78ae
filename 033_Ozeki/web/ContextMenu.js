/*
 * Context menus (OzGPC_ContextMenu, a <ul class="dropdown-menu context-menu">), written for this
 * build: a menu shows while it has the class "open"; choosing an entry (CloseContextMenu with the
 * entry's id) or a click anywhere closes the open menus.
 */
function CloseContextMenu(itemId) {
    Array.prototype.forEach.call(document.querySelectorAll('.context-menu.open'), function (m) { m.classList.remove('open'); });
}

document.addEventListener('click', function () { CloseContextMenu(); });
