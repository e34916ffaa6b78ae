/*
 * Turns an answered VoIP call into a spoken AI conversation. The caller's audio arrives in a
 * per-call OzVoIPPhoneAudioReceiver and is cut into 8000-byte clips (0.25 s at 16 kHz, 16-bit
 * mono). Silence detection on those clips decides when an utterance has ended; the recent audio is
 * then written to a WAV file, sent to the speech-to-text model, and the text goes out through
 * Msg.Out. Replies come back through In, where they are spoken with the text-to-speech model and
 * played into the call. A WaitingForResponse flag on each call allows only one question to be in
 * flight at a time, and when the call ends its transcript can be forwarded as a message.
 */
using NAudio.Wave;
using System.Runtime.Serialization;


namespace Ozeki;

// Basic VoIP phone account with different functions for voice conversation


[OzA_NiceTypeName("AI Phone", ShortName = "Phone")]
[OzA_Icon("OzContactDetail_PhoneNumber.svg")]
[OzA_Description("Communicate through a VoIP phone line using AI text to speech and AI speech to text. Forward your incoming calls to an AI model to create an AI telephone answering service, or dial out to do AI marketing calls.", DescriptionTitle = "Voice connection", Order = -890)]
[DataContract(Name = "OzC_AIPhone", Namespace = "Ozeki")]

public class OzC_AIPhone : OzC_TelephoneVoIP, IOzSMSNetConnection, IOzMonitored
{

    public const string Icon = "OzContactDetail_PhoneNumber.svg";

    public override string CreateName(Type t)
    {
        return OzManagedItem_NameMaker.CreateNameByType(t, this);
    }

    /// <summary>
    /// Skips calls that are already answered or that are not OzPhoneCall4ContentDelivery. The
    /// finish handler is attached before Answer so that no end event is missed. The receiver must
    /// be constructed before downloadScript runs, because its constructor resets Call.Script to
    /// empty and would wipe a script set earlier.
    /// </summary>
    protected override void SendMessage_Ring(OzPhoneCall call)
    {
        if (call.Call.IsAnswered)
        {
            return;
        }

        if (call is not OzPhoneCall4ContentDelivery cl)
        {
            return;
        }

        OzLogger.Log(LogSource, LogLevel.Info, "Incoming call from " + call.Call.CallerIDAsCaller + ". Call id: " + call.Call.CallID);
        cl.OnCallFinished += Cl_OnCallFinished;
        cl.Call.Answer();

        
        Ozeki.VoIP.PhoneCallAudioReceiver phoneCallAudioReceiver = new Ozeki.VoIP.PhoneCallAudioReceiver();
        phoneCallAudioReceiver.AttachToCall(cl.Call);

        // 16 kHz, mono, 16-bit matches the sample layout that OnAudioDataAvailable parses and the
        // WaveFormat that SendTranscription writes.
        var ozformat = new Ozeki.Media.AudioFormat(16000, 1, 16);

        OzVoIPPhoneAudioReceiver clientReceiver = new OzVoIPPhoneAudioReceiver(cl, ozformat);
        clientReceiver.RecordedBytes = new List<byte>();

        clientReceiver.MediaConnector = new Ozeki.Media.MediaConnector();
        // One handler serves every call; the sender identifies which call's receiver, and
        // therefore which buffers and counters, to use.
        clientReceiver.DataReceived += ClientReceiver_DataReceived;
        if (clientReceiver.MediaConnector.Connect(phoneCallAudioReceiver, clientReceiver))
        {
            OzLogger.Log(LogSource, LogLevel.Info, "Speech to Text engine connected to call");
        }
        else
        {
            OzLogger.Log(LogSource, LogLevel.Info, "Failed to connect Speech to Text engine to call");
        }

        playWelcomMessage(cl); // the message is played parallel to the call setup

        downloadScript(clientReceiver);

        sendConversationOpen(cl);
    }

    /// <summary>
    /// Announces the new call to the message system with a CONVERSATION_OPEN command, keyed by the
    /// call ID. The message expires 30 seconds after it is created.
    /// </summary>
    private void sendConversationOpen(OzPhoneCall4ContentDelivery Call)
    {
        OzMessageSystem ozMessageSystem = new OzMessageSystem();
        ozMessageSystem.Command = "CONVERSATION_OPEN";

        OzMessage control_MSG = new OzMessage();
        control_MSG.FromAddress = Call.ID;
        control_MSG.Tags.AddTag("CallID", Call.ID);
        control_MSG.Tags.AddTag("FromDisplayName", Call.CallerID);
        control_MSG.Tags.AddTag("ConversationOpen");
        control_MSG.Text = ozMessageSystem.ToString();
        control_MSG.ValidUntil = control_MSG.CreateDate.AddSeconds(30);

        Msg.Out(control_MSG);
    }

    /// <summary>
    /// Fetches an optional per-call script, which OnTranscribedMessageAvailable later attaches to
    /// each question as SystemInstructions. Every failure is only logged, and Call.Script then
    /// stays empty.
    /// </summary>
    private void downloadScript(OzVoIPPhoneAudioReceiver clientReceiver)
    {
        try
        {
            if (!UseScriptDownload)
            {
                return;
            }

            OzLogger.Log(LogSource, LogLevel.Info, "[" + clientReceiver.Call.Call.CallerIDAsCaller + "] Script URL: " + ScriptURL);

            if (!OzHttpClient.HttpDownload(ScriptURL, HTTPRequestMethod.GET, out string result, out string msg))
            {
                OzLogger.Log(LogSource, LogLevel.Info, "[" + clientReceiver.Call.Call.CallerIDAsCaller + "] Script download failed from " + ScriptURL + ". " + msg);
                return;
            }

            // Keeps only the text between the first BODY tags, ignoring case; 6 is the length of
            // "<BODY>". For example, "<html><body> Be polite </body></html>" becomes "Be polite"
            // after the Trim.
            if (result.Contains("<BODY>", StringComparison.CurrentCultureIgnoreCase))
            {
                int pos = result.IndexOf("<BODY>", 0, StringComparison.CurrentCultureIgnoreCase);
                result = result.Substring(pos + 6);
            }

            if(result.Contains("</BODY>", StringComparison.CurrentCultureIgnoreCase))
            {
                int pos = result.IndexOf("</BODY>", 0, StringComparison.CurrentCultureIgnoreCase);
                result = result.Substring(0, pos);
            }
            
            result = result.Trim();

            if (string.IsNullOrEmpty(result))
            {
                OzLogger.Log(LogSource, LogLevel.Info, "[" + clientReceiver.Call.Call.CallerIDAsCaller + "] Empty script downloaded from " + ScriptURL + ". Cannot use empty script.");
                return;
            }
            
            // Prefix and postfix are joined with single spaces. With the defaults, the result is
            // "You are a telephone assistant accepting a call. <script> Ask one question at a
            // time. ..."
            if (!string.IsNullOrEmpty(ScriptPrefix))
            {
                result = ScriptPrefix + " " + result;
            }

            if (!string.IsNullOrEmpty(ScriptPostfix))
            {
                result = result + " " + ScriptPostfix;
            }

            OzLogger.Log(LogSource, LogLevel.Info, "[" + clientReceiver.Call.Call.CallerIDAsCaller + "] Downloaded script: " + result);
            clientReceiver.Call.Script = result;

        }
        catch (Exception ex)
        {
            OzLogger.Log(LogSource, LogLevel.Error, "Unexpected error while downloading script. " + ex.Message);
        }
    }

    private void ClientReceiver_DataReceived(object sender, Ozeki.Media.AudioData e)
    {
        OzVoIPPhoneAudioReceiver audioReceiver = (OzVoIPPhoneAudioReceiver)sender;
        
        convertToClips(audioReceiver, e.Data);
    }

    /// <summary>
    /// Buffers incoming chunks in Segments until at least 8000 bytes are held. It then hands
    /// exactly one 8000-byte clip to OnAudioDataAvailable and leaves the rest queued. Any surplus
    /// is processed only on a later DataReceived event, after new data has arrived.
    /// </summary>
    private void convertToClips(OzVoIPPhoneAudioReceiver audioReceiver, byte[] data)
    {
        List<byte[]> segments = audioReceiver.Segments;
        segments.Add(data);

        int totalDataLength = 0;
        foreach (var buffer in segments)
        {
            totalDataLength += buffer.Length;
        }

        int maxLength = 16000 / 2; // 16000 samples per second, 2 bytes per sample

        if (totalDataLength < maxLength) // return if not enough data for a recognition
        {
            return;
        }

        int dataPosition = 0;
        // Flattens every queued segment into one array so that the first 8000 bytes can be copied
        // out, even when they span several segments.
        byte[] whole = new byte[totalDataLength];
        foreach (var buffer in segments)
        {
            Buffer.BlockCopy(buffer, 0, whole, dataPosition, buffer.Length);
            dataPosition += buffer.Length;
        }
        
        byte[] audioBuffer = new byte[maxLength];
        Buffer.BlockCopy(whole, 0, audioBuffer, 0, maxLength);

        // Removes the consumed 8000 bytes from the front of Segments. For example, with segments
        // of 3000, 3000 and 4000 bytes, the first two are dropped (leaving 2000 to cut). The
        // 4000-byte segment is then trimmed to its last 2000 bytes.
        int bytesLenghtToCut = maxLength;
        byte[] firstSegment;
        while (true)
        {
            firstSegment = segments[0];
            if (firstSegment.Length >= bytesLenghtToCut)
            {
                break;
            }

            bytesLenghtToCut -= firstSegment.Length;
            segments.RemoveAt(0);
        }
        
        // An exact match drops the whole segment, so no zero-length array is left behind at the
        // head of the queue.
        if (firstSegment.Length == bytesLenghtToCut) 
        {
            segments.RemoveAt(0);
        }
        else if (firstSegment.Length > bytesLenghtToCut) 
        {
            byte[] remainder = new byte[firstSegment.Length - bytesLenghtToCut];
            Buffer.BlockCopy(firstSegment, bytesLenghtToCut, remainder, 0, firstSegment.Length - bytesLenghtToCut);
            segments[0] = remainder;
        }

        var args = new WaveInEventArgs(audioBuffer, audioBuffer.Length);
        OnAudioDataAvailable(audioReceiver, args);
    }
    
    /// <summary>
    /// Classifies each 0.25 s clip as sound or silence. An utterance ends after total_silence_clips
    /// silent clips in a row; it is transcribed only if at least limited_long_duration_of_clip
    /// sound clips (0.75 s) were counted since the last reset. These counters count clips, not
    /// consecutive runs of sound.
    /// </summary>
    private void OnAudioDataAvailable(OzVoIPPhoneAudioReceiver audioReceiver, WaveInEventArgs e)
    {
        // RecordedBytes keeps a rolling history for SendTranscription. Once it exceeds 110,000,000
        // bytes, the oldest 50,000,000 are dropped.
        audioReceiver.RecordedBytes.AddRange(e.Buffer[..e.BytesRecorded]);

        if (audioReceiver.RecordedBytes.Count > 110000 * 1000 * 1)
        {
            audioReceiver.RecordedBytes.RemoveRange(0, 50000 * 1000);
        }

        // threshold is the loudest point the gap is allowed to get to.
        // total_silence_clips is how many sample arrays of silence you want must happen before we decide to call it a clip
        // limited_long_duration_of_clip is the shortest clip you want to consider long.

        (int total_silence_clips, int limited_long_duration_of_clip) = (2, 3);

        // Holds the peak absolute amplitude of the clip, normalised to the range 0..1.
        float max = 0;

        // interpret as 16 bit audio
        for (int i = 0; i < e.BytesRecorded; i += 2)
        {
            // Samples are little-endian. Bytes 0x10 then 0x02 give 0x0210 = 528, which is about
            // 0.0161 and at or above the 0.01 threshold, so the clip counts as sound.
            short sample = (short)((e.Buffer[i + 1] << 8) | e.Buffer[i + 0]);
            var sample32 = sample / 32768F;
            max = Math.Max(max, Math.Abs(sample32));
        }

        float threshold = 0.01f;
        
        if (max >= threshold)
        {
            // Sound resets the silence run, so a single quiet clip between words does not end the
            // utterance.
            audioReceiver.currentBlankClips = 0;
            audioReceiver.totalNonBlankClips++;

            audioReceiver.nonIdleTime++;
            return;
        }
        else
        {
            audioReceiver.currentBlankClips++;
        }

        // The first silent clip after sound still counts toward nonIdleTime. Only the second one
        // in a row ends the utterance.
        if (audioReceiver.currentBlankClips < total_silence_clips)
        {
            audioReceiver.nonIdleTime++;
            return;
        }

        if (audioReceiver.totalNonBlankClips >= limited_long_duration_of_clip) // did we get a long enough fragment of sample arrays with sound.
	    {
            SendTranscription(audioReceiver);
        }

        // Counters are reset whether or not a transcription was sent. During continuous silence
        // they therefore clear every two clips, and too-short noise bursts are discarded.
        audioReceiver.currentBlankClips = 0;
        audioReceiver.totalNonBlankClips = 0;
        audioReceiver.nonIdleTime = 0;
    }

    /// <summary>
    /// Writes the tail of RecordedBytes to a temporary WAV file and passes its path to the
    /// speech-to-text model. It then filters the result and forwards the recognised text.
    /// </summary>
    private void SendTranscription(OzVoIPPhoneAudioReceiver audioReceiver)
    {
        int TOP_SCOPE_PERIOD_IN_MILLISECONDS = 250;

        WaveFormat waveFormat = new WaveFormat(16000, 16, 1);
        
        // 16 bits × 250 × 2 gives 8000 bytes, the size of one clip.
        var partitionToBeTranscribed = waveFormat.BitsPerSample * TOP_SCOPE_PERIOD_IN_MILLISECONDS * 2;

        // Takes one clip per counted non-idle clip plus two more. For example, 4 sound clips and 1
        // silent clip give nonIdleTime 5, so the last 56000 bytes (1.75 s) are taken.
        byte[] dataNeededForTranscription = audioReceiver.RecordedBytes.TakeLast(partitionToBeTranscribed * (audioReceiver.nonIdleTime + 2)).ToArray();

        var directory = Path.Combine(ZenbeNex.DataDir, "AI", "SpeechToText");
        ZenbeNex.CreateDirIfNe(directory);
        // Tick count plus a random string keeps the names of concurrent recordings apart.
        string WaveFile = Path.Combine(directory, Environment.TickCount.ToString() + "_" + CyneTraStrings.RandomString() + "_temp.wav");

        using (WaveFileWriter wavEncoder = new WaveFileWriter(WaveFile, waveFormat))
        {
            wavEncoder.Write(dataNeededForTranscription, 0, dataNeededForTranscription.Length);
        }

        OzMessage msg = new OzMessage();
        msg.FromAddress = audioReceiver.Call.ID;
        msg.Tags.AddTag("CallID", audioReceiver.Call.ID);
        msg.Tags.AddTag("FromDisplayName", audioReceiver.Call.CallerID);
        // The speech-to-text model receives the WAV file path as the message text. The same
        // message object is later reused to carry the recognised text.
        msg.Text = WaveFile;

        if (STTModel == null)
        {
            OzLogger.Log(LogSource, LogLevel.Error, "No speech to text model found.");
            return;
        }

        if (!STTModel.In(msg, new OzChatHistory(), out OzMessage output, out string errMsg))
        {
            return;
        }

        // An empty result, such as when nothing was recognised, is dropped without forwarding.
        if (output.Text == "")
        {
            return;
        }

        string transcribedText = output.Text.Trim();
        // Exact matches only; these phrases are dropped whenever they appear as the whole
        // transcription.
        if (transcribedText.Trim() == "Thank you.")
        {
            // ignore hallucinations
            return;
        }

        if (transcribedText.Trim() == "Beep.")
        {
            // ignore hallucinations
            return;
        }
        
        if (transcribedText.Trim() == "*phone rings*")
        {
            // ignore hallucinations
            return;
        }

        // The recognised text replaces "{prompt}" in the template. With the default prompt,
        // "Hello" becomes "Hello Reply in less then 15 words."
        if(UsePrompt && !string.IsNullOrEmpty(Prompt))
        {
            msg.Text = Prompt.Replace("{prompt}", transcribedText);
            
        }
        else
        {
            msg.Text = transcribedText;
        }       

        OnTranscribedMessageAvailable(audioReceiver, msg, transcribedText);
    }

    /// <summary>
    /// Speaks the configured greeting as soon as the call is answered. The greeting is added to the
    /// transcript with the AI marker before synthesis, so it appears in the transcript even if
    /// synthesis fails.
    /// </summary>
    private void playWelcomMessage(OzPhoneCall4ContentDelivery cl)
    {
        if (!UseWelcomeMessage)
        {
            return;
        }

        if (string.IsNullOrEmpty(WelcomeMessage ))
        {
            return;
        }

        string leftMsg = "[" + cl.CallerID + "] <~~~ " + WelcomeMessage;
        cl.Transcript.Add(leftMsg);
        OzLogger.Log(LogSource, LogLevel.Info, leftMsg);

        OzMessage control_MSG = new OzMessage();
        control_MSG.Text = WelcomeMessage;

        if (TTSModel == null)
        {
            OzLogger.Log(LogSource, LogLevel.Error, "No text to speech model found.");
            return;
        }

        if (!TTSModel.In(control_MSG, new OzChatHistory(), out OzMessage output, out string errMsg))
        {
            OzLogger.Log(LogSource, LogLevel.Error, "The text to speech model did not return a reply message.");
            return;
        }

        playMessage(cl, output);      
    }

    /// <summary>
    /// The lock on this is shared by every call on the connection. The IsTerminated flag lets
    /// repeated finish events for the same call forward the transcript only once.
    /// </summary>
    private void Cl_OnCallFinished(object sender, EventArgs e)
    {
        lock (this) // ensure the call completed code only runs once per call
        {
            OzPhoneCall4ContentDelivery x = sender as OzPhoneCall4ContentDelivery;

            if (x.IsTerminated)
            {
                return;
            }

            x.IsTerminated = true;

            // Unsubscribing here drops this connection's reference to the finished call's event.
            x.OnCallFinished -= Cl_OnCallFinished;

            OzLogger.Log(LogSource, LogLevel.Info, "Call completed from " + x.Call.CallerIDAsCaller + ". Call id: " + x.Call.CallID);

            forwardTranscriptAsMessage(x);
        }
    }

    /// <summary>
    /// Builds a plain-text report of the call and sends it to ForwardTo. Each transcript entry is
    /// flattened to one line, and no message is sent if the transcript has no entries.
    /// </summary>
    private void forwardTranscriptAsMessage(OzPhoneCall4ContentDelivery call)
    {
        if (!UseForwarding)
            return;

        var sb = new System.Text.StringBuilder();
        foreach(string x in call.Transcript)
        {
            string y = x.Replace("\r", "").Replace("\n", " ");
            sb.AppendLine( y );
        }

        string bodyText = sb.ToString();

        if (string.IsNullOrEmpty(bodyText))
        {
            // if the call ended without any transcribed text, do not send empty email
            return;
        }

        string subject = "Call from "+ call.Call.CallerIDAsCaller + " at " + OzDateTime.NowString;

        OzLogger.Log(LogSource, LogLevel.Info, "Sending transcript to '" + ForwardTo + "' with subject: " + call.Call.CallerIDAsCaller + ". Call id: " + call.Call.CallID);

        var sb2 = new System.Text.StringBuilder();
        sb2.AppendLine("New call handled by Ozeki AI Chat");
        sb2.AppendLine("--------------------------------------------");
        sb2.AppendLine("Caller ID: " + call.Call.CallerIDAsCaller);
        sb2.AppendLine("Date: " + OzDateTime.NowString);
        if(!string.IsNullOrEmpty(call.Script))
        {
            sb2.AppendLine("--------------------------------------------");
            sb2.AppendLine(call.Script);
        }
        sb2.AppendLine("--------------------------------------------");
        sb2.AppendLine("Transcript:");
        // Turns the direction markers into speaker labels. For example, "[123] ~~~> Hi" becomes
        // "[123] Caller:  Hi", while "~~~x" marks caller speech that was not forwarded.
        bodyText = bodyText.Replace("~~~>", "Caller: ").Replace("~~~x", "Caller (X): ").Replace("<~~~", "AI: ");
        sb2.AppendLine(bodyText);
        bodyText = sb2.ToString();

        OzMessage m = new OzMessage();
        m.FromConnection = this.ID;
        m.FromAddress = call.Call.CallerIDAsCaller;
        m.ToAddress = ForwardTo;
        m.Text = bodyText;
        m.Tags.AddTag("Subject",subject);
        // The Ignore tag makes In return Processed without speaking the message, if it is ever
        // delivered to this connection.
        m.Tags.AddTag("Ignore");
        Msg.Out(m);
    }

    [DataMember]
    [OzA_Form("Welcome",    Label = "Welcome message",                                         LabelPosition = OzA.LabelPosition.Above, TabPage = "AI", GroupBox = "Welcome message",   Order = 39, Description = "Play a welcome greeting to the caller", Type = typeof(OzGPC_TextArea_3Lines))]
    public string WelcomeMessage { get; set; }

    [DataMember]
    [OzA_Form("UseWelcomeMessage", GroupBox = "Welcome message", TabPage = "AI", Order = 80, Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), After = "Use welcome message")]
    public bool UseWelcomeMessage { get; set; }

    [DataMember]
    [OzA_Form("Prompt", Label = "Prompt",    LabelPosition = OzA.LabelPosition.Above, TabPage = "AI", GroupBox = "Instruction", Order = 81, Description = "Forward the recognized text as the following prompt", Type = typeof(OzGPC_TextArea_2Lines))]
    public string Prompt { get; set; }

    [DataMember]
    [OzA_Form("usePrompt", GroupBox = "Instruction", TabPage = "AI", Order = 82, Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), After = "Use prompt")]
    public bool UsePrompt { get; set; }

    /// <summary>
    /// Stores the model's Name, not a reference. STTModel resolves it through OzAIModelManager on
    /// every read.
    /// </summary>
    [DataMember]
    string _speechToTextModelID;

    [OzA_Form("STTModelPath", Label               = "Speech to text model", GroupBox = "AI speech", TabPage = "General", Order = 60, Type = typeof(OzGPC_ComboBox4GlobalItemManager<OzAIModel>), Description = "AI models to convert between speech and text")]

    public OzAIModel STTModel
    {
        // Returns the first model whose Name matches, or null when none does. SendTranscription
        // checks for that null.
        get
        {
            var collection = OzAIModelManager.Instance.Select().Where(x => x.Name == _speechToTextModelID).Query();
            if (collection.Count() == 0)
            {
                return null;
            }

            return collection[0];
        }

        set
        {
            _speechToTextModelID = value.Name;
        }
    }

    [DataMember]
    string _text2SpeechModelID;

    [OzA_Form("TTSModelPath", Label               = "Text to speech model", GroupBox = "AI speech", TabPage = "General", Order = 60, Type = typeof(OzGPC_ComboBox4GlobalItemManager<OzAIModel>))]
    public OzAIModel TTSModel
    {
        get
        {
            // Same lookup as STTModel, by the stored name, returning null when no model matches.
            var collection = OzAIModelManager.Instance.Select().Where(x => x.Name == _text2SpeechModelID).Query();
            if (collection.Count() == 0)
            {
                return null;
            }

            return collection[0];
        }

        set
        {
            _text2SpeechModelID = value.Name;
        }
    }

    [OzA_Form("TextToSpeech_Server", TabPage = "TTS", Order = 22)]
    [DataMember]
    public OzConf_TextToSpeech_Server Conf_TextToSpeech_Server { get; set; }

    [OzA_Form("SpeechToText_Server", TabPage = "Voice", Order = 22)]
    [DataMember]
    public OzConf_SpeechToText_Server Conf_SpeechToText_Server { get; set; }

    [DataMember]
    [OzA_Form("UseForwarding", TabPage = "Advanced", GroupBox = "Forwarding", Order = 139, Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), After = "Forward transcript")]
    public bool UseForwarding { get; set; }

    [DataMember]
    [OzA_Form("ForwardTo", Label = "Forward to (e-mail or chat address)", LabelPosition = OzA.LabelPosition.Above, TabPage = "Advanced", GroupBox = "Forwarding", Order = 140, GroupBoxHidden = true, Description = "Forward completed conversation to e-mail or chat", Type = typeof(OzGPC_TextBox))]
    public string ForwardTo { get; set; }

    [DataMember]
    [OzA_Form("UseScriptDownload", TabPage = "AI", GroupBox = "Script", Order = 141, Label = "", LabelPosition = OzA.LabelPosition.Above, Description = "A script is a set of instructions (a well written prompt) that tell the AI how to serve the call.", Type = typeof(OzGPC_CheckBox), After = "Download script")]
    public bool UseScriptDownload { get; set; }

    [DataMember]
    [OzA_Form("ScriptURL", Label = "Script URL", LabelPosition = OzA.LabelPosition.Above, TabPage = "AI", GroupBox = "Script", Order = 142, GroupBoxHidden = true, Type = typeof(OzGPC_UrlBox), CSSStyle = "width:340px")]
    public string ScriptURL { get; set; }

    [DataMember]
    [OzA_Form("ScriptPrefix", Label = "Script prefix", LabelPosition = OzA.LabelPosition.Above, TabPage = "AI", GroupBox = "Script", Order = 143, Type = typeof(OzGPC_TextArea_3Lines))]
    public string ScriptPrefix { get; set; }

    [DataMember]    
    [OzA_Form("ScriptPostfix", Label = "Script postfix", LabelPosition = OzA.LabelPosition.Above, TabPage = "AI", GroupBox = "Script", Order = 144, Type = typeof(OzGPC_TextArea_3Lines))]
    public string ScriptPostfix { get; set; }

    /// <summary>
    /// The TTS server config is filled in whenever it is missing, whether the item is loaded or
    /// created. The prompt and greeting defaults are applied only on creation, so saved settings
    /// are not overwritten on load.
    /// </summary>
    protected override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
    {
        if (Conf_TextToSpeech_Server == null)
        {
            Conf_TextToSpeech_Server = OzTextToSpeech_Server.GetDefaultConf();
        }        

        if (createAction == OzCreateAction.Created)
        {
            Prompt = "{prompt} Reply in less then 15 words.";
            UsePrompt = true;
            WelcomeMessage = "Thank you for calling Ozeki, How may I help you today?";
            UseWelcomeMessage = true;
        }
    }

    protected override void CreateDefaultConfig()
    {
        // Base defaults come first so that the NAT override and the script defaults below take
        // precedence.
        base.CreateDefaultConfig();

        base.ConfigOfConnection.NAT.AutoDetect = false;

        ScriptURL = "http://scripts.example/index.php?owpn=1000&getscript=100000000000";
        ScriptPrefix = "You are a telephone assistant accepting a call.";
        ScriptPostfix = "Ask one question at a time. Use less then 15 words. Do not use any formatting.";
    }

    protected override void VerifyConfig() { }

    protected override bool SendControlMessages()
    {
        return false;
    }

    protected override bool IsLogToFile()
    {
        return true;
    }

	/// <summary>
	/// Handles incoming messages from AI Service Broker
	/// </summary>
	public override OzProcResult In(OzMessageDeliveryTask task)
    {
        OzPhoneCall4ContentDelivery activeCall = null;
        try
        {
            OzMessage msg = task.Message;

            if (msg.Tags.ContainsTag("Ignore"))
            {
                return OzProcResult.Processed;
            }

            string expression = msg.Text.Replace("*","").Replace("#","").Replace("/", ","); // removew characters that header decoding cannot understand

            // Removes parenthesised text. For example, "Call us (9-5) now*" becomes "Call us  now"
            // after the earlier character removal.
            expression = System.Text.RegularExpressions.Regex.Replace(expression, "[(][^)]*[)]", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase); // remove round brackets and content in them

            msg.Text = expression;            

            if (!findActiveCall(msg, out activeCall))
            {
                return OzProcResult.Rejected;
            }

            if (!TTSModel.In(msg, new OzChatHistory(), out OzMessage output, out string errMsg))
            {
                // A rejected reply leaves WaitingForResponse set until a later playback completes
                // or an exception is caught below.
                OzLogger.Log(LogSource, LogLevel.Warning, "[" + activeCall.CallerID + "] x~~~", "Could not convert message in to speech: '" + task.Message.Text + "' " + errMsg);
                return OzProcResult.Rejected;
            }

            // msg is task.Message, so this records the cleaned text, not the text as originally
            // received.
            string charactersMsg = "[" + activeCall.CallerID + "] <~~~ " + task.Message.Text;
            activeCall.Transcript.Add(charactersMsg);            
            OzLogger.Log(LogSource, LogLevel.Info, charactersMsg);

            // The synthesised audio is referenced by the Attachment_Path__1 tag, which
            // PlayAttachment is given through msg.
            string s = output.Tags.GetTag("Attachment_Path__1");
            msg.Tags.AddTag("Attachment_Path__1", s);

            // assign speech
            msg.Text = output.Text;

            // Audio is played only on an answered call; the transcript entry is added either way.
            if (activeCall.Call.IsAnswered)
            {
                playMessage(activeCall, msg);
            }
        }
        catch (Exception ex)
        {
            OzLogger.Log(LogSource, LogLevel.Error, "Error while processing in message '" + task.Message.ToString() + "'. " + ex.Message);
            if (activeCall != null) 
            { 
                // Clearing the flag after an error lets the caller's next utterance be forwarded
                // instead of being held back.
                activeCall.WaitingForResponse = false; 
            }
        }

        return OzProcResult.Processed;
    }

    private bool findActiveCall(OzMessage msg, out OzPhoneCall4ContentDelivery call)
    {
        call = null;
        
        // Calls are looked up by the reply's ToAddress. Outgoing transcriptions set FromAddress to
        // the call's ID.
        if (ActiveCalls.ContainsKey(msg.ToAddress))
        {
            call = ActiveCalls[msg.ToAddress];
        }

        if (call == null)
        {
            OzLogger.Log(LogSource, LogLevel.Warning, "Could not find call to send message to. " + msg.ToString() + ". The call could have been terminated by the remote party. ");
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Each playback subscribes a handler that removes itself on completion, so every playback
    /// clears WaitingForResponse once it finishes.
    /// </summary>
    private void playMessage(OzPhoneCall4ContentDelivery call, OzMessage msg)
    {
        call.OnPlaybackCompleted += Call_OnPlaybackCompleted1;
        call.PlayAttachment(msg);
    }

    /// <summary>
    /// Ends the wait started in OnTranscribedMessageAvailable, which lets the next recognised
    /// utterance be forwarded.
    /// </summary>
    private void Call_OnPlaybackCompleted1(object sender, EventArgs e)
    {
        (sender as OzPhoneCall4ContentDelivery).OnPlaybackCompleted -= Call_OnPlaybackCompleted1;
        (sender as OzPhoneCall4ContentDelivery).WaitingForResponse = false;
    }

    #region Keepalive

    /// <summary>
    /// Schedules TryConnect on the background scheduler every 10 seconds, under a name unique to
    /// this connection.
    /// </summary>
    private void startKeepAlive()
    {
        DesiredState = OzConnectionState.Connected;
        hbe = OzFeatureBackground.Instance.BackgroundThreadCPUSync.Schedule("OzC_AIPhone/startKeepAlive/" + ID, TryConnect, TimeSpan.FromSeconds(10), true);
    }

    private void stopKeepAlive()
    {
        DesiredState = OzConnectionState.Disconnected;
        OzFeatureBackground.Instance.BackgroundThreadCPUSync.Unschedule(hbe);
    }
    #endregion

    #region Respond to speech

    private OzConnectionState DesiredState;

    OzHeartBeatEntry hbe;

    /// <summary>
    /// Each attempt clears _started so that PerformConnect's guard lets the base connect run again.
    /// Once the desired state is no longer Connected, the schedule removes itself.
    /// </summary>
    protected void TryConnect()
    {
        if (DesiredState != OzConnectionState.Connected)
        {
            stopKeepAlive();
            return;
        }

        OzLogger.Log(M.LogSource, LogLevel.Info, "Keepalive: Trying to reconnect.");
        _started = false;
        Connect();

    }

    /// <summary>
    /// Enforces one question at a time. While a reply is pending, new speech is only logged with
    /// the "~~~x" marker; otherwise it is sent and the wait flag and start time are set.
    /// </summary>
    private void OnTranscribedMessageAvailable(OzVoIPPhoneAudioReceiver audioReceiver, OzMessage msg, string transcribedText)
    {
        if (audioReceiver.Call.WaitingForResponse)
        {
            string leftMsg = "[" + audioReceiver.Call.CallerID + "] ~~~x " + transcribedText + " [Not forwarded, because waiting for response for previous question]";
            audioReceiver.Call.Transcript.Add(leftMsg);
            OzLogger.Log(LogSource, LogLevel.Info, leftMsg);
            return;
        }

        string rightMsg = "[" + audioReceiver.Call.CallerID + "] ~~~> " + transcribedText;
        audioReceiver.Call.Transcript.Add(rightMsg);
        OzLogger.Log(LogSource, LogLevel.Info, rightMsg);
        audioReceiver.Call.WaitingForResponse = true;
        audioReceiver.Call.ResponseWaitStarted = OzDateTime.Now;

        if (!string.IsNullOrEmpty(audioReceiver.Call.Script))
        {
            // Attaching the script to every question gives each request the per-call instructions.
            msg.Tags.AddTag("SystemInstructions", audioReceiver.Call.Script);
        }

        Msg.Out(msg);
    }
    #endregion

    /// <summary>
    /// Adds the event log and uninstall powers on top of the base set.
    /// </summary>
    protected override void CreatePowers()
    {
        base.CreatePowers();

        PowerHost.CreatePower<OzPowerEventLog>();
        PowerHost.CreatePower<OzPowerUninstall>();
    }

    bool _started = false;

    /// <summary>
    /// The _started flag turns repeated connect calls into no-ops until a disconnect or a keepalive
    /// retry clears it.
    /// </summary>
    protected override void PerformConnect()
    {
        if (_started)
        {
            return;
        }

        _started = true;

        base.PerformConnect();
    }

    /// <summary>
    /// A lost connection starts the 10-second retry loop; a successful connection stops it.
    /// </summary>
    protected override void ConnectionLost()
    {
        startKeepAlive();
    }

    protected override void ConnectionSuccess()
    {
        stopKeepAlive();
    }

    /// <summary>
    /// Disconnects only when started, and clears the flag afterwards so that the next connect
    /// proceeds.
    /// </summary>
    protected override void PerformDisconnect()
    {
        if (!_started)
        {
            return;
        }

        base.PerformDisconnect();

        _started = false;

    }

    #region Product page
    /// <summary>
    /// Adds a SIP log tab after the base tabs.
    /// </summary>
    public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
    {
        List<OzProvidedTabPage> l = base.GetTabs(r);

        l.Add(createTab_SipLog());

        return l;
    }

    private OzProvidedTabPage createTab_SipLog()
    {
        // The viewer shows entries from the shared SIP log source of OzFeatureAIAV.
        OzGPC_Logviewer p = new OzGPC_Logviewer(OzFeatureAIAV.Instance.LogSourceSIP, 500);
        return new OzProvidedTabPage("SIP", p, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton");
    }
    #endregion
}
