// Text to speech test page: sends the text typed in the text area to its control, which has the
// connection speak it.
function SpeakSelectedText(id, textAreaID) {
    var area = document.getElementById(textAreaID);
    if (!area || !area.value) return;
    clientAction(id, 'ca=OnSpeak&text=' + encodeURIComponent(area.value));
}
