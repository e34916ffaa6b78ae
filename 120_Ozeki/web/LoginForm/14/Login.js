/* The login page's functions. */

// Puts the cursor into the first empty field of the login form.
function SetFocus() {
    var fields = document.querySelectorAll('.LoginForm input[type=text], .LoginForm input[type=password]');
    for (var i = 0; i < fields.length; i++) {
        if (!fields[i].value) { fields[i].focus(); return; }
    }
    if (fields.length) fields[0].focus();
}

// Posts the given values to the url as a form, e.g. the saved user picked on the login page.
function LoginFormPost(url, values) {
    var form = document.createElement('form');
    form.method = 'post';
    form.action = url;
    for (var name in values) {
        var input = document.createElement('input');
        input.type = 'hidden';
        input.name = name;
        input.value = values[name];
        form.appendChild(input);
    }
    document.body.appendChild(form);
    form.submit();
}
