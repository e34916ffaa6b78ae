// Browser speech recognition: listens continuously and reports each recognised phrase with its
// confidence to its control on the server. The grammar ("yes | no") is given to browsers that
// take one.
var ozSpeechRecognitions = {};
function InitSpeechRecognition(id, logEvents, grammar) {
    var Recognition = window.SpeechRecognition || window.webkitSpeechRecognition;
    if (!Recognition) { if (logEvents == 'True') console.log('Speech recognition is not supported'); return; }
    if (ozSpeechRecognitions[id]) { ozSpeechRecognitions[id].onend = null; ozSpeechRecognitions[id].abort(); }
    var r = new Recognition();
    var GrammarList = window.SpeechGrammarList || window.webkitSpeechGrammarList;
    if (GrammarList && grammar) {
        var list = new GrammarList();
        list.addFromString('#JSGF V1.0; grammar words; public <word> = ' + grammar + ' ;', 1);
        r.grammars = list;
    }
    r.continuous = true;
    r.interimResults = false;
    r.onresult = function (e) {
        var result = e.results[e.results.length - 1][0];
        if (logEvents == 'True') console.log('speech', result.transcript, result.confidence);
        clientAction(id, 'ca=SpeechResult&word=' + encodeURIComponent(result.transcript) + '&confidence=' + result.confidence);
    };
    r.onend = function () { try { r.start(); } catch (e) { } };
    ozSpeechRecognitions[id] = r;
    try { r.start(); } catch (e) { }
}
