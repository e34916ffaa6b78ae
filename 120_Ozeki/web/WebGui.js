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

    // The named inputs as the server reads them (form fields are named form name + attribute
    // name): those of the generated form that the sending element is in (another form of the page,
    // e.g. a book's hidden form beside its contact form, has boxes of the same names), else those
    // of the page; a check box as true/false, a radio group as its checked value. An input
    // with a data-onsubmit script (the password editor's box) is sent only with a submit: its
    // script runs first and may put the value to send into the box (which gets the typed value
    // back); a script that returns false stops the submit (returns false).
    formFields: function (body, submit, id) {
        var from = id && document.getElementById(id);
        var inputs = ((from && from.closest('.GeneratedForm')) || document).querySelectorAll('input[name], select[name], textarea[name]');
        for (var i = 0; i < inputs.length; i++) {
            var el = inputs[i];
            if (!el.name || el.disabled || el.type == 'submit' || el.type == 'button' || el.type == 'image' || el.type == 'reset')
                continue;
            // A file input is sent as its chosen file's name (as a plain HTML form sends it), none
            // chosen as nothing; the file itself goes with its upload button (FileUpload).
            if (el.type == 'file') {
                if (el.files && el.files.length) body.set(el.name, el.files[0].name);
            }
            else if (el.dataset.onsubmit) {
                if (!submit) continue;
                var typed = el.value;
                if ((0, eval)(el.dataset.onsubmit) === false) return false;
                body.set(el.name, el.value);
                el.value = typed;
            }
            else if (el.type == 'checkbox')
                body.set(el.name, el.checked ? 'true' : 'false');
            else if (el.type == 'radio') {
                if (el.checked) body.set(el.name, el.value);
            }
            else
                body.set(el.name, el.value);
        }
    },

    // Sends one request; requests go one after the other so replies apply in order. withFields
    // sends the page's inputs, 'submit' also those that have a data-onsubmit script.
    send: function (id, params, withFields) {
        var self = this;
        self.queue = self.queue.then(function () {
            var body = new URLSearchParams();
            if (withFields && self.formFields(body, withFields == 'submit', id) === false) return;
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
                return resp.text().then(function (text) { return self.reply(resp, text); });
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
        var self = this, done = Promise.resolve();
        items.forEach(function (item) {
            done = done.then(function () {
                try { self.apply(item); } catch (e) { console.error('web GUI ' + item.type + ' failed', e); }
                return self.loading;
            });
        });
        return done;
    },

    // A head file (script or style sheet tag) of a component sent by an answer goes into the page
    // unless the page has it; the answer's next items wait until a script has loaded.
    loading: Promise.resolve(),
    head: function (html) {
        var el = parseHTML(html)[0];
        if (!el || el.nodeType != 1) return;
        var src = el.getAttribute('src') || el.getAttribute('href') || '', path = src.split('?')[0];
        var have = document.querySelectorAll('script[src], link[href]');
        for (var i = 0; i < have.length; i++)
            if ((have[i].getAttribute('src') || have[i].getAttribute('href')).split('?')[0] == path) return;
        var add = document.createElement(el.tagName);
        for (var j = 0; j < el.attributes.length; j++) add.setAttribute(el.attributes[j].name, el.attributes[j].value);
        if (add.tagName == 'SCRIPT') {
            add.async = false;
            this.loading = new Promise(function (resolve) { add.onload = add.onerror = function () { resolve(); }; });
        }
        document.head.appendChild(add);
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
// the page's input fields; the reply is applied at once. A click on a submit button submits.
// Params without a "ca" (Notepad's menu: 'dialog=Save', a message box: 'result=ok') are an action
// too: an empty "ca" goes with them, as a request without one only asks for the element again.
function clientAction(id, params) {
    var el = document.getElementById(id);
    if (!/(^|&)ca=/.test(params || '')) params = 'ca=&' + (params || '');
    return OzGui.send(id, params, el && el.type == 'submit' ? 'submit' : true);
}

window.addEventListener('load', function () { OzGui.poll(); });

// An upload component's button: each file of its input goes, as the form field "file", to the
// input's upload-prefix followed by the component's ID (the input's ID less "_input"); the reply
// is applied like any other, a refusal (e.g. a file type not allowed) is shown.
function FileUpload(input) {
    var id = input.id.replace(/_input$/, ''), prefix = input.getAttribute('upload-prefix') || '/upload/';
    Array.prototype.forEach.call(input.files || [], function (file) {
        var form = new FormData();
        form.append('file', file, file.name);
        OzGui.queue = OzGui.queue.then(function () {
            return fetch(prefix + id, { method: 'POST', credentials: 'same-origin', body: form })
                .then(function (resp) { return resp.text().then(function (text) { if (resp.ok) OzGui.reply(resp, text); else jAlert(text); }); })
                .catch(function (e) { console.error('upload failed', e); });
        });
    });
}

// Event reports of the components.
function CallOnClick(el) { clientAction(el.id, 'ca=OnClick'); }
function CallOnTextBlur(el) { clientAction(el.id, 'ca=OnBlur&Text=' + encodeURIComponent(el.value)); }
// The chat view's text field (121's OzGPC_Conversation): Send or Enter reports the typed text, which
// the field takes as a new message; Shift+Enter starts a new line.
function ChatSendClick(event, id) { var t = document.getElementById(id); if (!t || !t.value.trim()) return; clientAction(id, 'ca=OnBlur&Text=' + encodeURIComponent(t.value)); t.value = ''; }
function ChatTextFieldEnter(event, el) { if (event.key == 'Enter' && !event.shiftKey) { event.preventDefault(); ChatSendClick(event, el.id); } }
function ChatTextFieldOnLoad(id) { }
// Its balloon list (OzGPC_BalloonList) pushes each new message: a new balloon goes to the end of
// the list, a message of the same sender within the minute to the end of the last balloon; a
// balloon of the other side reports that it was viewed.
function AppendToConversation(id, html) { insertIntoList(id, html, 'end'); }
function AppendToChatBalloon(id, html) { insertIntoList(id, html, 'end'); }
function MessageViewed(id) { clientAction(id, 'ca=MessageViewed'); }
// The list opens at its newest message; the "Typing" label (.ChatTyping) shows while the other
// side types, until its message comes.
function BalloonListOnLoad(id, isReadonly) { var list = document.getElementById(id); if (list) list.scrollTop = list.scrollHeight; }
function DisplayTyping() { document.querySelectorAll('.ChatTyping').forEach(function (e) { e.style.visibility = 'visible'; }); }
function StopTyping() { document.querySelectorAll('.ChatTyping').forEach(function (e) { e.style.visibility = 'hidden'; }); }
// A number picker (OzGPC_NumberPicker) keeps its value within its min and max; leaving it
// reports the number.
function NumberCheckRange(el) {
    if (el.value === '') return;
    if (el.min !== '' && +el.value < +el.min) el.value = el.min;
    if (el.max !== '' && +el.value > +el.max) el.value = el.max;
}
function NumberPickerChange(el) { clientAction(el.id, 'ca=OnBlur&number=' + encodeURIComponent(el.value)); }
// A switch button (e.g. a serial port's Connected switch) reports its new state.
function OnSwitchChange(el, id) { clientAction(id, 'ca=OnChange&checked=' + el.checked); }
// A connection list with a type filter (OzGPC_ComboBox_Connection_Filtered, e.g. a route's From and
// To): its cog shows or hides the check boxes of the connection types; a click outside hides them.
function ToggleMultiCheckBox(containerID) {
    var c = document.getElementById(containerID);
    if (c) c.style.display = getComputedStyle(c).display == 'none' ? 'block' : 'none';
}
function InitMultiCheckBoxOut(listID, containerID) {
    document.addEventListener('click', function (e) {
        var list = document.getElementById(listID), c = document.getElementById(containerID);
        if (list && c && !list.contains(e.target)) c.style.display = 'none';
    });
}
// A connection group's members (176's OzGPC_ConnectionSelector): its cog shows or hides the type
// filter as above (closed at first; its check boxes scroll within its height). A type's check box
// shows or hides the connections of that type (an option's data-itemtype) and reports the choice to
// the selector, which keeps it in the session; "- No connection found -" shows only when no
// connection is left. Add puts the chosen connection on the member list once, as the hidden field
// "<Name>_<ID>" (the combo is named "<Name>_") that the form posts and the selector's TryParse
// reads; its X takes it off again.
function ConnectionGroupMultiCheckBox(containerID) { ToggleMultiCheckBox(containerID); }
function InitConnectionGroupMultiCheckBoxOut(listID, containerID) {
    var c = document.getElementById(containerID);
    if (c) { c.style.display = 'none'; c.style.overflowY = 'auto'; }
    InitMultiCheckBoxOut(listID, containerID);
}
function ConnectionGroupTypeShow(type, comboID, show) {
    var combo = document.getElementById(comboID);
    if (!combo) return;
    Array.prototype.forEach.call(combo.options, function (o) { if (o.dataset.itemtype == type) o.hidden = !show; });
    OnLoadSetConnectionGroupComboValue(comboID);
}
function ConnectionGroupTypeFirstUnCheck(type, comboID) { ConnectionGroupTypeShow(type, comboID, false); }
function ConnectionGroupTypeCheck(selectorID, checkBoxID, labelID, comboID) {
    var box = document.getElementById(checkBoxID), type = document.getElementById(labelID).textContent;
    ConnectionGroupTypeShow(type, comboID, box.checked);
    clientAction(selectorID, 'ConnFilterChecked=' + box.checked + '&ConnFilterName=' + encodeURIComponent(type));
}
function OnLoadSetConnectionGroupComboValue(comboID) {
    var combo = document.getElementById(comboID);
    if (!combo) return;
    var shown = Array.prototype.filter.call(combo.options, function (o) { return o.value != 'nulloption' && !o.hidden; });
    Array.prototype.forEach.call(combo.options, function (o) { if (o.value == 'nulloption') o.hidden = shown.length > 0; });
    if (!combo.selectedOptions.length || combo.selectedOptions[0].hidden) combo.value = shown.length ? shown[0].value : 'nulloption';
}
function AddConnectionGroupButtonClick(comboID, itemsListID) {
    var combo = document.getElementById(comboID);
    if (combo && combo.value != 'nulloption') AddConnectionGroupFromCombo(combo.value, comboID, itemsListID);
}
function AddConnectionGroupFromCombo(connectionID, comboID, itemsListID) {
    var combo = document.getElementById(comboID), list = document.getElementById(itemsListID);
    if (!combo || !list) return;
    var name = combo.name + connectionID;
    if (Array.prototype.some.call(list.querySelectorAll('input[type=hidden]'), function (i) { return i.name == name; })) return;
    var option = Array.prototype.find.call(combo.options, function (o) { return o.value == connectionID; });
    var row = document.createElement('div'), label = document.createElement('label'), input = document.createElement('input'), remove = document.createElement('button');
    row.className = 'OzDefaultHorizontalList';
    label.textContent = option ? option.textContent : connectionID;
    input.type = 'hidden';
    input.name = name;
    input.value = connectionID;
    remove.type = 'button';
    remove.className = 'OzButton';
    remove.textContent = 'X';
    remove.onclick = function () { row.remove(); };
    row.append(label, input, remove);
    list.appendChild(row);
}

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

// Enter in a generated form's input clicks the form's Ok button.
function GeneratedKeyUp(event, okID) {
    var ok = document.getElementById(okID);
    if (event.key == 'Enter' && ok) ok.click();
}

// The grid's help box: its frame takes the height of the help page it shows, once the box is
// shown (a hidden box has no height to measure).
function GridHelpOnLoad(boxID, frameID) {
    var box = document.getElementById(boxID), frame = document.getElementById(frameID);
    if (!box || !frame) return;
    var fit = function () {
        var doc = frame.contentDocument;
        if (box.offsetHeight && doc) frame.style.height = doc.documentElement.scrollHeight + 'px';
    };
    frame.addEventListener('load', fit);
    new ResizeObserver(fit).observe(box);
}

// Small screens get the ScreenSmall class on the body: what is marked HideIfScreenSmall hides
// and the mobile start button takes the start menu's place.
function StartMenuScreenSizeChange() {
    var set = function () { document.body.classList.toggle('ScreenSmall', window.innerWidth < 768); };
    set();
    window.addEventListener('resize', set);
}

// The start button opens and closes the start menu; a click elsewhere closes it. Submenus
// (Help) open on their own click.
function WindowsStartMenuUserLabel() {
    var start = document.querySelector('.WindowsStartButton');
    if (start) start.classList.toggle('open');
}
function WindowsMenuDropUp(link) {
    if (window.event) window.event.preventDefault();
    link.parentNode.classList.toggle('open');
}
document.addEventListener('click', function (e) {
    var start = document.querySelector('.WindowsStartButton.open');
    if (start && !start.contains(e.target)) start.classList.remove('open');
});

// The task bar's clock, started from the server's time ('MM/dd/yyyy HH:mm:ss'); showSeconds is
// 'True' or 'False'.
function SetClockTime(id, serverTime, showSeconds) {
    var m = /(\d+)\/(\d+)\/(\d+) (\d+):(\d+):(\d+)/.exec(serverTime);
    var offset = m ? new Date(m[3], m[1] - 1, m[2], m[4], m[5], m[6]) - Date.now() : 0;
    var two = function (n) { return ('0' + n).slice(-2); };
    var tick = function () {
        var el = document.getElementById(id), t = new Date(Date.now() + offset);
        if (el) el.textContent = two(t.getHours()) + ':' + two(t.getMinutes()) + (showSeconds == 'True' ? ':' + two(t.getSeconds()) : '');
    };
    tick();
    setInterval(tick, 1000);
}

// The password editor. policy: {AtLeastCharacters, Digit, LowerLetter, UpperLetter, Symbol}.
// A mark image shows the box's data-ok or data-error picture, the smiley a face.
function passwordMeetsPolicy(password, policy) {
    return password.length >= policy.AtLeastCharacters && (!policy.Digit || /[0-9]/.test(password))
        && (!policy.LowerLetter || /[a-z]/.test(password)) && (!policy.UpperLetter || /[A-Z]/.test(password))
        && (!policy.Symbol || /[^A-Za-z0-9]/.test(password));
}
function markPassword(box, imgID, ok) {
    var img = document.getElementById(imgID);
    if (!img) return;
    img.src = ok ? box.dataset.ok : box.dataset.error;
    img.alt = img.title = ok ? 'OK' : 'Not accepted';
}
function CheckPasswordValidation(passID, policy, smileyID, imgID) {
    var box = document.getElementById(passID), ok = passwordMeetsPolicy(box.value, policy);
    markPassword(box, imgID, ok);
    var smiley = document.getElementById(smileyID);
    if (smiley) smiley.textContent = ok ? '\u263A' : '\u2639';
    return ok;
}
function CheckPasswordAgain(againID, passID, againImgID, policy, smileyID, imgID) {
    var again = document.getElementById(againID);
    var ok = again.value == document.getElementById(passID).value && passwordMeetsPolicy(again.value, policy);
    markPassword(again, againImgID, ok);
    return ok;
}

// Run before the form is submitted: an empty box is sent empty (the password stays as it is);
// a typed password must meet the policy and match the second box, else the submit stops. The
// password goes encrypted with the public key in the key box (the server decrypts it): the box
// holds it while the form is sent.
function SubmitPasswordInput(passID, againID, policy, smileyID, imgID, againImgID, challenge, isHashing, pubKeyBoxID) {
    var box = document.getElementById(passID);
    if (!box.value) return true;
    var valid = CheckPasswordValidation(passID, policy, smileyID, imgID);
    if (!CheckPasswordAgain(againID, passID, againImgID, policy, smileyID, imgID) || !valid) return false;
    box.value = rsaEncrypt(document.getElementById(pubKeyBoxID).value, box.value);
    return true;
}

// RSA encryption with PKCS#1 v1.5 padding (type 2) of a UTF-8 text; the key is a base64 DER
// SubjectPublicKeyInfo, the result base64.
function rsaEncrypt(publicKey, text) {
    var der = Uint8Array.from(atob(publicKey), function (c) { return c.charCodeAt(0); });
    // One DER item at pos: its tag and where its content starts and ends.
    var item = function (pos) {
        var len = der[pos + 1], start = pos + 2;
        if (len & 0x80) {
            var n = len & 0x7f;
            len = 0;
            for (var i = 0; i < n; i++) len = len * 256 + der[start + i];
            start += n;
        }
        return { tag: der[pos], start: start, end: start + len };
    };
    var toBig = function (bytes) {
        var hex = '0';
        for (var i = 0; i < bytes.length; i++) hex += ('0' + bytes[i].toString(16)).slice(-2);
        return BigInt('0x' + hex);
    };
    // SEQUENCE { SEQUENCE { algorithm }, BIT STRING { 0 unused bits, SEQUENCE { INTEGER n, INTEGER e } } }
    var spki = item(0), algorithm = item(spki.start), bits = item(algorithm.end);
    var rsaKey = item(bits.start + 1), nItem = item(rsaKey.start), eItem = item(nItem.end);
    var n = toBig(der.subarray(nItem.start, nItem.end)), e = toBig(der.subarray(eItem.start, eItem.end));
    var k = (n.toString(16).length + 1) >> 1;

    // 00 02 <non-zero random bytes> 00 <message>
    var message = new TextEncoder().encode(text);
    if (message.length > k - 11) throw new Error('Text too long for the key');
    var block = new Uint8Array(k);
    block[1] = 2;
    var padding = block.subarray(2, k - message.length - 1);
    crypto.getRandomValues(padding);
    for (var i = 0; i < padding.length; i++) {
        while (padding[i] == 0) padding[i] = crypto.getRandomValues(new Uint8Array(1))[0];
    }
    block.set(message, k - message.length);

    // block ^ e mod n, by squaring and multiplying
    var result = 1n, base = toBig(block) % n;
    for (var x = e; x > 0n; x >>= 1n) {
        if (x & 1n) result = result * base % n;
        base = base * base % n;
    }
    var hex = result.toString(16).padStart(k * 2, '0'), out = '';
    for (var j = 0; j < k; j++) out += String.fromCharCode(parseInt(hex.substr(j * 2, 2), 16));
    return btoa(out);
}
