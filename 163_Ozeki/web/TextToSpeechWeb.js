// Browser speech synthesis: speaks the text the server sends with the chosen voice and speed and
// reports to the control when it has been spoken and how long it took (seconds).
function InitSpeechSynthesis() {
    if (window.speechSynthesis) window.speechSynthesis.getVoices();
}
function SpeakTextInBrowser(id, voiceName, text, speed) {
    if (!window.speechSynthesis) return;
    var u = new SpeechSynthesisUtterance(text);
    var voices = window.speechSynthesis.getVoices();
    for (var i = 0; i < voices.length; i++) if (voices[i].name == voiceName) { u.voice = voices[i]; break; }
    if (speed) u.rate = parseFloat(speed);
    var started = Date.now();
    u.onend = function () {
        clientAction(id, 'ca=SpeechEnd&text=' + encodeURIComponent(text) + '&elapsed=' + ((Date.now() - started) / 1000));
    };
    window.speechSynthesis.speak(u);
}
function StartStopTextToSpeech(buttonID, pauseText, pauseIcon, playText, playIcon) {
    if (!window.speechSynthesis) return;
    var button = document.getElementById(buttonID);
    var paused = window.speechSynthesis.paused;
    if (paused) window.speechSynthesis.resume(); else window.speechSynthesis.pause();
    if (!button) return;
    var img = button.querySelector('img');
    if (img) img.src = paused ? pauseIcon : playIcon;
    var label = button.querySelector('span');
    if (label) label.textContent = paused ? pauseText : playText;
}
function CancelAllSpeech() {
    if (window.speechSynthesis) window.speechSynthesis.cancel();
}
