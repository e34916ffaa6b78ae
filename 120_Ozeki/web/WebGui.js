/*
 * The web GUI's browser side. The server renders the components; this script reports events to
 * it (clientAction), polls it for what changed, and applies its replies: a JSON list of
 * {type, id, data} items, where type is Update (data replaces the element's outerHTML), Execute
 * (data is a script to run), Style (data is the element's style) or Refresh (the element is
 * requested again). Every request goes to the page's own path and query, because the server
 * finds the page (and a per-URL page instance) from them; the request's own keys go in the body.
 * The rest are the small functions the server's HTML and scripts call.
 */

var ajaxDisabled = false;      // set by pages that do not poll
var websocketDisabled = false; // set by pages without web socket; this script polls only

var OzGui = {
    pollInterval: 1000,
    queue: Promise.resolve(),
    stopped: false,
    live: false,

    // One ID per browser tab, kept over reloads of the tab; the server keeps what each tab saw.
    tabID: function () {
        var id = sessionStorage.getItem('browsertabid');
        if (!id) {
            id = 'T' + Date.now().toString(36) + Math.random().toString(36).substring(2, 8);
            sessionStorage.setItem('browsertabid', id);
        }
        return id;
    },

    // The named inputs of the page as the server reads them (form fields are named form name +
    // attribute name): a check box as true/false, a radio group as its checked value.
    formFields: function (body) {
        var inputs = document.querySelectorAll('input[name], select[name], textarea[name]');
        for (var i = 0; i < inputs.length; i++) {
            var el = inputs[i];
            if (!el.name || el.disabled || el.type == 'file' || el.type == 'submit' || el.type == 'button' || el.type == 'image' || el.type == 'reset')
                continue;
            if (el.type == 'checkbox')
                body.set(el.name, el.checked ? 'true' : 'false');
            else if (el.type == 'radio') {
                if (el.checked) body.set(el.name, el.value);
            }
            else
                body.set(el.name, el.value);
        }
    },

    // Sends one request; requests go one after the other so replies apply in order.
    send: function (id, params, withFields) {
        var self = this;
        self.queue = self.queue.then(function () {
            var body = new URLSearchParams();
            if (withFields) self.formFields(body);
            new URLSearchParams(params || '').forEach(function (v, k) { body.set(k, v); });
            body.set('mode', 'AjaxUpdate');
            if (id) body.set('id', id);
            body.set('browsertabid', self.tabID());
            body.set('boottick', '0');
            return fetch(location.pathname + location.search, {
                method: 'POST',
                credentials: 'same-origin',
                headers: { 'Content-Type': 'application/x-www-form-urlencoded; charset=UTF-8' },
                body: body.toString()
            }).then(function (resp) {
                return resp.text().then(function (text) { self.reply(resp, text); });
            }).catch(function (e) {
                console.error('web GUI request failed', e);
            });
        });
        return self.queue;
    },

    // A reply that is no JSON list means the page is gone for this visitor (e.g. the session
    // ended): a page that answered before is reloaded, so the server shows what stands there now
    // (the login page); one that never answered (the login page shown in place of another) just
    // stops polling.
    reply: function (resp, text) {
        var items;
        try { items = JSON.parse(text); } catch (e) { items = null; }
        if (!Array.isArray(items)) {
            if (this.live) location.reload(); else this.stopped = true;
            return;
        }
        this.live = true;
        for (var i = 0; i < items.length; i++) {
            try { this.apply(items[i]); } catch (e) { console.error('web GUI ' + items[i].type + ' failed', e); }
        }
    },

    apply: function (item) {
        var el = item.id ? document.getElementById(item.id) : null;
        switch (item.type) {
            case 'Update':
                if (!el) return;
                var nodes = parseHTML(item.data);
                el.replaceWith.apply(el, nodes);
                for (var i = 0; i < nodes.length; i++) runScripts(nodes[i]);
                break;
            case 'Execute':
                (0, eval)(item.data || '');
                break;
            case 'Style':
                if (!el) return;
                var data = item.data || '';
                if (data.trim().charAt(0) == '{') {
                    var style = JSON.parse(data);
                    for (var k in style) el.style[k] = style[k];
                }
                else el.style.cssText = data;
                break;
            case 'Refresh':
                this.send(item.id, '', false);
                break;
        }
    },

    poll: function () {
        var self = this;
        setTimeout(function () {
            if (ajaxDisabled || self.stopped) return;
            self.send(null, '', false).then(function () { self.poll(); });
        }, self.pollInterval);
    }
};

// The nodes of an HTML text; a template parses any element, table rows too.
function parseHTML(html) {
    var t = document.createElement('template');
    t.innerHTML = html || '';
    return Array.prototype.slice.call(t.content.childNodes);
}

// Scripts put into the page by innerHTML do not run; fresh copies of them do.
function runScripts(node) {
    if (node.nodeType != 1) return;
    var scripts = node.tagName == 'SCRIPT' ? [node] : Array.prototype.slice.call(node.querySelectorAll('script'));
    for (var i = 0; i < scripts.length; i++) {
        var old = scripts[i], s = document.createElement('script');
        for (var j = 0; j < old.attributes.length; j++) s.setAttribute(old.attributes[j].name, old.attributes[j].value);
        s.text = old.text;
        old.parentNode.replaceChild(s, old);
    }
}

// Reports an event of component id to the server, e.g. clientAction('gpc5', 'ca=OnClick'), with
// the page's input fields; the reply is applied at once.
function clientAction(id, params) {
    return OzGui.send(id, params, true);
}

window.addEventListener('load', function () { OzGui.poll(); });

// Event reports of the components.
function CallOnClick(el) { clientAction(el.id, 'ca=OnClick'); }
function CallOnTextBlur(el) { clientAction(el.id, 'ca=OnBlur&Text=' + encodeURIComponent(el.value)); }

// Grid paging: the paging component reads Direction.
function OnFirstClick(id) { clientAction(id, 'ca=OnClick&Direction=First'); }
function OnPreviousClick(id) { clientAction(id, 'ca=OnClick&Direction=Previous'); }
function OnNextClick(id) { clientAction(id, 'ca=OnClick&Direction=Next'); }
function OnLastClick(id) { clientAction(id, 'ca=OnClick&Direction=Last'); }

// Lists changed by the server without sending the whole list again.
function insertIntoList(id, html, where) {
    var list = document.getElementById(id);
    if (!list) return;
    var nodes = parseHTML(html);
    if (where == 'end') list.append.apply(list, nodes); else list.prepend.apply(list, nodes);
    for (var i = 0; i < nodes.length; i++) runScripts(nodes[i]);
}
function AppendToList(id, html) { insertIntoList(id, html, 'end'); }
function PrependToList(id, html) { insertIntoList(id, html, 'start'); }
function RemoveById(id) { var el = document.getElementById(id); if (el) el.remove(); }

// Message boxes, with the browser's own dialogs. The callback gets true for OK / Yes / Retry.
function jAlert(text, caption, callback) { alert(text); if (callback) callback(true); }
function jConfirm(text, caption, callback) { var r = confirm(text); if (callback) callback(r); }
function jAlertYesno(text, caption, callback) { jConfirm(text, caption, callback); }
function jAlertRetryCancel(text, caption, callback) { jConfirm(text, caption, callback); }
function jAlertNoButton(text, caption, callback) { alert(text); }

// Dialogs: the server passes the dialog's element (its ID is a global name). A click on the
// dialog's close label is the browser's own closing, which the server is told of.
function elementOf(x) { return typeof x == 'string' ? document.getElementById(x) : x; }
function showDialog(dialog, owner) {
    var el = elementOf(dialog);
    if (!el) return;
    el.style.display = '';
    if (getComputedStyle(el).display == 'none') el.style.display = 'block';
}
function hideDialog(dialog, exitPrompt) {
    var el = elementOf(dialog);
    if (!el) return;
    var byUser = window.event && window.event.type == 'click';
    if (byUser && exitPrompt == 'True' && !confirm('Are you sure you want to close the dialog?')) return;
    el.style.display = 'none';
    if (byUser) clientAction(el.id, 'ca=hide');
}

// Tab controls: headers are the <li> items of one list, tab items the elements they link to.
function InitTabControl(headersID, isTop) { }
function selectTab(header, tab) {
    var items = header.parentNode.children;
    for (var i = 0; i < items.length; i++) items[i].classList.toggle('active', items[i] == header);
    if (!tab) return;
    var tabs = tab.parentNode.children;
    for (var j = 0; j < tabs.length; j++) if (tabs[j] != tab) tabs[j].style.display = 'none';
    tab.style.display = 'flex';
}
function TabChange(link, tab) {
    var header = link.closest('li');
    if (!header) return;
    selectTab(header, elementOf(tab));
    var control = header.closest('.tabs');
    var index = Array.prototype.indexOf.call(header.parentNode.children, header);
    if (control) clientAction(control.id, 'ca=OnClick&SelectedIndex=' + index);
}
function ChangeSelectedTabIndex(tabID, headerID) {
    var header = document.getElementById(headerID);
    if (header) selectTab(header, document.getElementById(tabID));
}

// The few element calls of the server's scripts in the form $('#id').show(): show, hide,
// toggle, click, focus, attr and goTo, on a selector with the ':first', ':input' and [a!=b]
// forms they use.
function $(selector) {
    var first = selector.indexOf(':first') >= 0;
    var css = selector.replace(/:first/g, '').replace(/\*?:input/g, 'input')
        .replace(/\[(\w+)!=(\w+)\]/g, ':not([$1=$2])');
    var els = Array.prototype.slice.call(document.querySelectorAll(css));
    if (first) els = els.slice(0, 1);
    var each = function (f) { els.forEach(f); return q; };
    var q = {
        length: els.length,
        show: function () { return each(showDialog); },
        hide: function () { return each(function (e) { e.style.display = 'none'; }); },
        toggle: function () {
            return each(function (e) { if (getComputedStyle(e).display == 'none') showDialog(e); else e.style.display = 'none'; });
        },
        click: function () { return each(function (e) { e.click(); }); },
        focus: function () { return each(function (e) { e.focus(); }); },
        attr: function (name, value) { return each(function (e) { e.setAttribute(name, value); }); },
        goTo: function () { return each(function (e) { e.scrollIntoView(); }); }
    };
    return q;
}
