// Editable combo box (OzGPC_ComboBoxEditable): a text box with an arrow that opens the option
// list (the element "<comboID>OptionsList"). Picking an option or leaving the text box sends the
// text to the combo: ca=OnBlur&selectedValue=<text>&selectedIndex=<option index, -1 if typed>.

function editableComboOf(element) {
    while (element && !(element.id && document.getElementById(element.id + 'OptionsList')))
        element = element.parentElement;
    return element;
}

function editableComboSend(comboID, text, index) {
    clientAction(comboID, 'ca=OnBlur&selectedValue=' + encodeURIComponent(text) + '&selectedIndex=' + index);
}

function selectBox_showOptions(event, optionsList, inputBox) {
    if (event) event.stopPropagation();
    var open = optionsList.style.display === 'block';
    optionsList.style.display = open ? 'none' : 'block';
    if (!open) {
        document.addEventListener('click', function close() {
            optionsList.style.display = 'none';
            document.removeEventListener('click', close);
        });
    }
}

function highlightSelectBoxOption(option) {
    var options = option.parentElement ? option.parentElement.children : [];
    for (var i = 0; i < options.length; i++) options[i].classList.remove('selectBoxOptionHighlighted');
    option.classList.add('selectBoxOptionHighlighted');
}

function selectOptionValue(comboID, inputBox, optionsList, option, idx) {
    var options = Array.prototype.slice.call(optionsList.children);
    inputBox.value = option.value !== undefined && option.value !== '' ? option.value : option.textContent;
    optionsList.style.display = 'none';
    editableComboSend(comboID, inputBox.value, options.indexOf(option));
}

function EditableComboOnBlur(inputBox) {
    var combo = editableComboOf(inputBox);
    if (!combo) return;
    var options = document.getElementById(combo.id + 'OptionsList').children, index = -1;
    for (var i = 0; i < options.length; i++)
        if ((options[i].value || options[i].textContent) === inputBox.value) { index = i; break; }
    editableComboSend(combo.id, inputBox.value, index);
}
