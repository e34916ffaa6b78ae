/*
 * The File Manager's right-click menus (OzGPC_FileManagerContextMenu), written for this build: the
 * element under the mouse that carries the menu's class (a grid row, a folder node, the grid) is
 * told to the server as the menu's subject (ca=ContextMenuSelect), then the menu opens at the mouse
 * with the entries that fit the subject's Oz* classes (HideIf.../ShowIf... on the entries).
 */
var OzFileSupportedExtensions = [];

function InitSupportedFileExtensions(list) {
    OzFileSupportedExtensions = (list || '').toLowerCase().split(';;');
}

function OzFileContextMenuFunction(sourceId, event, className) {
    var target = event.target.closest('.' + className);
    var menu = document.getElementById(sourceId + '_contextMenu');
    if (!target || !menu) return;
    CloseContextMenu();
    clientAction(target.id, 'ca=ContextMenuSelect');
    var has = function (c) { return target.classList.contains(c); };
    var ext = (target.getAttribute('data-extension') || '').replace('.', '').toLowerCase();
    var hidden = { HideIfDrive: has('OzContextDrive'), HideIfFolder: has('OzContextFolder'), HideIfFile: has('OzContextFile'),
        HideIfRecentFile: has('OzContextRecentFile'), ShowIfRecentFile: !has('OzContextRecentFile'), HideIfLego: has('OzContextLego'),
        HideIfDirLego: has('OzContextLegoDir'), ShowIfFileSupported: OzFileSupportedExtensions.indexOf(ext) < 0 };
    Array.prototype.forEach.call(menu.children, function (item) {
        var hide = Object.keys(hidden).some(function (c) { return hidden[c] && item.classList.contains(c); });
        item.style.display = hide ? 'none' : '';
    });
    menu.style.left = event.clientX + 'px';
    menu.style.top = event.clientY + 'px';
    menu.classList.add('open');
}

// Enter in a file name box (rename, new folder) sends the name and clicks the dialog's Ok.
function InitFileRenameBox(textId, okId) {
    var box = document.getElementById(textId);
    if (!box) return;
    box.addEventListener('keydown', function (e) {
        if (e.key != 'Enter') return;
        e.preventDefault();
        CallOnTextBlur(box);
        var ok = document.getElementById(okId);
        if (ok) ok.click();
    });
}

// The menu's Download: the server answers with the file's download address.
function DownloadFileManagerFile(url) {
    window.location.href = url;
}
