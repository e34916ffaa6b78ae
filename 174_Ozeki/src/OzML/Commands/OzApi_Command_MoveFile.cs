/*
 * Moves one file into a target directory as an OzML command. It first checks that both parameters
 * are set, and that the source path and the target directory each resolve inside one of the
 * IncludedDirectories inherited from the base class. Validation failures are returned as an
 * InvalidParameter result rather than thrown. Any exception from creating the directory or moving
 * the file is logged and returned the same way. On success the command calls OnCompleted(false)
 * itself and then reports OK, so it finishes within OnStarted.
 */
using System;
using System.IO;
using System.Linq;


namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("MoveFile")]
    [OzA_Description("The MoveFile command is used for moving your source file into a specified target directory.",
        Description1000 = "It is widely used as a Voicemail functionality when you would like to move your listened message into the 'old messages' directory.")]
    [OzA_Example(Title = "Simple example", Description = "It moves all of your message files into the target directory which is the old messages directory.",
        ExampleCode =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <ForEach source=\"voicemails\">\r\n" +
            "        <MoveFile SourceFile=\"$item.message\" TargetDirectory=\"$oldmessagepath\"></MoveFile>\r\n" +
            "    </ForEach>\r\n" +
            "</Response>")]
    [OzA_Example(Title = "Detailed example", Description = "This speaks the 2 sentences between the &lt;InitialCommands&gt;&lt;/InitialCommands&gt; nodes repeatedly with a 5 second delay and scans the pressed numbers at the same time.<br>By pressing 1 the system will go through your old voicemails array with the ForEach loop and it will play them. If you press 1 again, you can delete the current message with the &lt;DeleteFile&gt;&lt;/DeleteFile&gt; command.",
        ExampleCode =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "     <UserInput repeat ='true'digits ='1'>\r\n" +
            "        <InitialCommands>\r\n" +
            "            <Speak>This is the voicemail of user $username.</Speak>\r\n" +
            "            <Speak>To listen to your new messages, press 1.</Speak>\r\n" +
            "            <Delay>5</Delay>\r\n" +
            "        </InitialCommands>\r\n" +
            "        <Inputs>\r\n" +
            "            <Input key=\"1\">\r\n" +
            "                <ForEach source=\"voicemails\">\r\n" +
            "                    <Speak>This voicemail has been recorded at $item.date from $item.from .</Speak>\r\n" +
            "                    <Play>$item.message</Play>\r\n" +
            "                    <MoveFile SourceFile=\"$item.message\" TargetDirectory=\"$oldmessagepath\"></MoveFile>\r\n" +
            "                </ForEach>\r\n" +
            "                <Speak>You have no new messages.</Speak>\r\n" +
            "            </Input>\r\n" +
            "        </Inputs>\r\n" +
            "    </UserInput>\r\n" +
            "</Response>")]

    public class OzApi_Command_MoveFile : OzApi_Command_AbstractFile
    {

        #region Fields and refferences

        #endregion
        
        #region Properties

        private const string simpleExample = "<?xml version=\"1.0\"?>\r\n" +
                                             "<Response>\r\n" +
                                             "    <ForEach source=\"voicemails\">\r\n" +
                                             "        <MoveFile SourceFile=\"$item.message\" TargetDirectory=\"$oldmessagepath\"></MoveFile>\r\n" +
                                             "    </ForEach>\r\n" +
                                             "</Response>";

        private const string detailedExample = "<?xml version=\"1.0\"?>\r\n" +
                                               "<Response>\r\n" +
                                               "     <UserInput repeat ='true'digits ='1'>\r\n" +
                                               "        <InitialCommands>\r\n" +
                                               "            <Speak>This is the voicemail of user $username.</Speak>\r\n" +
                                               "            <Speak>To listen to your new messages, press 1.</Speak>\r\n" +
                                               "            <Delay>5</Delay>\r\n" +
                                               "        </InitialCommands>\r\n" +
                                               "        <Inputs>\r\n" +
                                               "            <Input key=\"1\">\r\n" +
                                               "                <ForEach source=\"voicemails\">\r\n" +
                                               "                    <Speak>This voicemail has been recorded at $item.date from $item.from .</Speak>\r\n" +
                                               "                    <Play>$item.message</Play>\r\n" +
                                               "                    <MoveFile SourceFile=\"$item.message\" TargetDirectory=\"$oldmessagepath\"></MoveFile>\r\n" +
                                               "                </ForEach>\r\n" +
                                               "                <Speak>You have no new messages.</Speak>\r\n" +
                                               "            </Input>\r\n" +
                                               "        </Inputs>\r\n" +
                                               "    </UserInput>\r\n" +
                                               "</Response>";

        private const string usedInNotify =
            "MoveFile command is used in OzML responses to these Api Extension Control notifications: DeleteFile, Var, ForEach, Call, BlindTransfer, Array, SendSMS";

        // Required together with TargetDirectory. OnStarted rejects an empty value, and rejects a
        // path whose full form lies outside every entry of IncludedDirectories.
        [OzA_Api_Param("SourceFile", "The source file to be moved", "D:/test.mp3", true)]
        public string SourceFile { get; set; }
        // May name a directory that does not exist yet, because OnStarted creates it before
        // moving. It must still resolve under one of IncludedDirectories.
        [OzA_Api_Param("TargetDirectory", "The destination directory", "D:/test/", true)]
        public string TargetDirectory { get; set; }

        public override string Description
        {
            get { return "Moves the target source file into the destination directory"; }
        }

        public override string Name
        {
            get { return "MoveFile"; }
        }

        #endregion

        #region Methods

        // Returns the first failure found, and only the success path calls OnCompleted. The
        // emptiness checks come before the directory rules because Path.GetFullPath throws on an
        // empty or null string, and that call sits outside the try block.
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {

            if (string.IsNullOrEmpty(this.SourceFile))
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, string.Format("Missing or invalid parameter '{0}' for command '{1}'", this.SourceFile, this.Name));
            }

            if (string.IsNullOrEmpty(this.TargetDirectory))
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, string.Format("Missing or invalid parameter '{0}' for command '{1}'", this.TargetDirectory, this.Name));
            }

            // The rule is a prefix match on normalized full paths. With an included directory
            // "D:/voicemail", the target "D:/voicemail/old" passes because its full path starts
            // with the directory's full path. Relative paths are resolved against the process
            // working directory before comparing.
            if (!this.IncludedDirectories.Any(dir => Path.GetFullPath(this.TargetDirectory).StartsWith(Path.GetFullPath(dir))))
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, string.Format("Missing or invalid parameter '{0}' for command '{1}'", this.TargetDirectory, this.Name));
            }

            // The same prefix rule is applied to the source, so a move only happens when both ends
            // are covered by the included directories.
            if (!this.IncludedDirectories.Any(dir => Path.GetFullPath(this.SourceFile).StartsWith(Path.GetFullPath(dir))))
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, string.Format("Missing or invalid parameter '{0}' for command '{1}'", this.SourceFile, this.Name));
            }

            OzLogger.Log(context.User.LogSource, LogLevel.Info, context.ToString() + " - " + "Moving file " + this.SourceFile + " to " + this.TargetDirectory);

            try
            {
                // Creating the target up front means File.Move, which needs an existing
                // destination directory, does not fail on a new folder. CreateDirectory also
                // creates any missing parent folders.
                if (!new DirectoryInfo(this.TargetDirectory).Exists)
                {
                    Directory.CreateDirectory(this.TargetDirectory);
                }

                // GetFileName keeps only the last path segment, e.g. "D:/msgs/a.wav" gives
                // "a.wav". The null-coalesce covers a null return.
                string fileName = Path.GetFileName(this.SourceFile) ?? string.Empty;
                // A target such as "D:/old/" does not end with "a.wav", so the destination becomes
                // "D:/old/a.wav". A target that already ends with the file name is used as the
                // complete destination path.
                string fullDestFileName = this.TargetDirectory.EndsWith(fileName)
                    ? this.TargetDirectory
                    : Path.Combine(this.TargetDirectory, fileName);

                // File.Move throws if a file of that name already exists at the destination. That
                // lands in the catch below and is reported, and the source stays where it was.
                File.Move(this.SourceFile, fullDestFileName);
            }
            catch (Exception ex)
            {
                // The error is logged at Info level and returned as InvalidParameter with the
                // exception text. Callers therefore see I/O failures under the same code as bad
                // parameters.
                OzLogger.Log(context.User.LogSource, LogLevel.Info,
                    context.ToString() + " - " + "Error while Moving file. " + ex.Message);
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, string.Format("Error while moving file '{0}' for command '{1}': {2}", this.SourceFile, this.Name, ex.Message));
            }

            // Completion is signalled before the result is returned, so the move counts as
            // finished as soon as OnStarted returns.
            this.OnCompleted(false);
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);
        }
        #endregion
    }
}
