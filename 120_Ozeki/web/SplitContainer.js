// Split container (OzGPC_SplitContainer): panes side by side ("Vertical") or one above the other
// ("Horizontal"), with separators between them. Dragging a separator resizes the pane before it;
// the pane sizes then go to the server as percentages (ca=OnResize&index0=..&index1=..).

function InitSplitters(id, orientation, isCustomRanges) {
    var container = document.getElementById(id);
    if (!container) return;
    container.setAttribute('data-orientation', orientation);
    container.style.display = 'flex';
    container.style.flexDirection = orientation === 'Horizontal' ? 'column' : 'row';
    var panes = splitterPanes(container);
    if (panes.length > 0) panes[panes.length - 1].style.flex = '1';
}

function splitterPanes(container) {
    return Array.prototype.filter.call(container.children, function (e, i) { return i % 2 === 0; });
}

function CallOnSplitterMouseDown(down, separator) {
    var container = separator.parentElement, pane = separator.previousElementSibling;
    if (!down || !container || !pane) return;
    var horizontal = container.getAttribute('data-orientation') === 'Horizontal';
    var start = horizontal ? event.clientY : event.clientX;
    var size = horizontal ? pane.offsetHeight : pane.offsetWidth;
    function move(e) {
        var s = Math.max(0, size + (horizontal ? e.clientY : e.clientX) - start) + 'px';
        if (horizontal) pane.style.height = s; else pane.style.width = s;
        e.preventDefault();
    }
    function up() {
        document.removeEventListener('mousemove', move);
        document.removeEventListener('mouseup', up);
        var total = horizontal ? container.offsetHeight : container.offsetWidth, params = 'ca=OnResize';
        splitterPanes(container).forEach(function (p, i) {
            var s = horizontal ? p.offsetHeight : p.offsetWidth;
            params += '&index' + i + '=' + (total > 0 ? Math.round(100 * s / total) : 0);
        });
        clientAction(container.id, params);
    }
    document.addEventListener('mousemove', move);
    document.addEventListener('mouseup', up);
}
