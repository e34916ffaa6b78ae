/*
 * Deletes one file named by an OzML parameter, but only when its absolute path lies under one of
 * the IncludedDirectories provided by the base class. OnStarted checks three things in order: the
 * path is not empty, Path.GetFullPath can resolve it, and it starts with an allowed directory.
 * Each failed check returns MissingOrInvalidParameter without touching the disk. OnCompleted is
 * called and Success returned only after File.Delete succeeds. A failed delete is logged and
 * reported with the exception message instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("DeleteFile")]
    [OzA_Description("The DeleteFile command is used for deleting your source file what you do not need anymore from a specified directory.",
        Description100 = "Important to mention that you only can delete from stated directories like the directory at that location where you installed the Ozeki 10, the Voicemails directory which contains the old, new and the attachment directories of an extension and the directory of the uploaded files.",
        Description1000 = "It is widely used as a Voicemail functionality when you would like to remove your listened old messages.")]
    [OzA_Example(Title = "Simple example", Description = "It deletes all of your messages from the 'oldvoicemails' array.",
        ExampleCode =
        "<Response>\r\n" +
        "    <ForEach source='oldvoicemails'>\r\n" +
        "        <DeleteFile>$item.message</DeleteFile>\r\n" +
        "    </ForEach>\r\n" +
        "</Response>")]
    [OzA_Example(Title = "Detailed example", Description = "This speaks the 2 sentences between the &lt;InitialCommands&gt;&lt;/InitialCommands&gt; nodes repeatedly with a 5 second delay and scans the pressed numbers at the same time.<br>" +
                                                    "By pressing 1 the system will go through your old voicemails array with the ForEach loop and it will play them. If you press 1 again, you can delete the current message with the &lt;DeleteFile&gt;&lt;/DeleteFile&gt; command.",
        ExampleCode ="<Response>\r\n" +
                        "    <UserInput repeat='true' digits='1'>\r\n" +
                        "        <InitialCommands>\r\n" +
                        "            <Speak>This is the voicemail of user $username</Speak>\r\n" +
                        "            <Speak>To listen to your old messages, press 1.</Speak>\r\n" +
                        "            <Delay>5</Delay>\r\n" +
                        "        </InitialCommands>\r\n" +
                        "        <Inputs>\r\n" +
                        "            <Input key='1'>\r\n" +
                        "              <ForEach source='oldvoicemails'>\r\n" +
                        "                    <Speak>This voicemail has been recorded at $item.date from $item.from</Speak>\r\n" +
                        "                    <Play>$item.message</Play>\r\n" +
                        "                    <UserInput digits='1' timeout='3'>\r\n" +
                        "                        <InitialCommands>\r\n" +
                        "                            <Speak>To delete this message, press 1.</Speak>\r\n" +
                        "                        </InitialCommands>\r\n" +
                        "                        <Inputs>\r\n" +
                        "                            <Input key='1'>\r\n" +
                        "                               <DeleteFile>$item.message</DeleteFile>\r\n" +
                        "                            </Input>\r\n" +
                        "                        </Inputs>\r\n" +
                        "                    </UserInput>\r\n" +
                        "                </ForEach>\r\n" +
                        "                <Speak>End of old messages.</Speak>\r\n" +
                        "            </Input>\r\n" +
                        "        </Inputs>\r\n" +
                        "    </UserInput>\r\n" +
                        "</Response>")]
    public class OzApi_Command_DeleteFile : OzApi_Command_AbstractFile
    {
        /// <summary>
        /// Path of file to delete.
        /// </summary>
        [OzA_Api_Param("FilePath", "The path of the file to be deleted", "$item.message", true, true)]
        public string FilePath { get; set; }

        public override string Description
        {
            get { return "Deletes a file from the given path. Can only delete files from the public directories in Ozeki 10."; }
        }

        public override string Name
        {
            get { return "DeleteFile"; }
        }

        public override bool RequestSupported
        {
            get { return false; }
        }

        public override bool ResponseSupported
        {
            get { return false; }
        }

        public override bool NeedCall
        {
            get { return false; }
        }

        // Only MissingOrInvalidParameter is listed because every failure path in OnStarted reports
        // that code, including a failed File.Delete.
        public override List<OzApi_ResponseCodes> Responses
        {
            get { return new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.MissingOrInvalidParameter }; }
        }
        public override OzApi_CommandCategory Category
        {
            get { return OzApi_CommandCategory.Misc; }
        }

        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            // Null and empty are both rejected before any path handling takes place.
            if (string.IsNullOrEmpty(FilePath))
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParameter, string.Format("Missing or invalid parameter '{0}' for command '{1}'", FilePath, Name));
            }
            string fullPath;
            try
            {
                // GetFullPath turns a relative path into an absolute one based on the process's
                // current directory and collapses segments such as "..", so the prefix check below
                // compares absolute paths. A malformed path throws here and is reported as an
                // invalid parameter.
                fullPath = Path.GetFullPath(FilePath);
            }
            catch (Exception)
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParameter, string.Format("Missing or invalid parameter '{0}' for command '{1}'", FilePath, Name));
            }
            // This is a string prefix test: the resolved path must begin with at least one entry
            // of IncludedDirectories. For example, with an entry C:\Data\Voicemails, the path
            // C:\Data\Voicemails\old\a.wav passes. The comparison is case-sensitive and uses the
            // current culture. If IncludedDirectories is empty, Any is false and every path is
            // rejected.
            if (!IncludedDirectories.Any(dir => fullPath.StartsWith(dir)))
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParameter, string.Format("Missing or invalid parameter '{0}' for command '{1}'", FilePath, Name));
            }
            OzLogger.Log(context.User.LogSource, LogLevel.Debug, context + " - Deleting file " + FilePath);
            try
            {
                // File.Delete does not throw when the file is missing, so a file that is already
                // gone still ends in Success. Errors such as denied access or a locked file land
                // in the catch below.
                File.Delete(FilePath);
            }
            catch (Exception e)
            {
                OzLogger.Log(context.User.LogSource, LogLevel.Debug, context + " - Cannot delete file " + FilePath + ". " + e.Message);
                // The exception message is both logged and placed in the result text. OnCompleted
                // is not called on this path.
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParameter, string.Format("Cannot delete file '{0}' for command '{1}': {2}", FilePath, Name, e.Message));
            }

            // Deletion is synchronous, so completion is signalled before Success is returned.
            OnCompleted(false);
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success);
        }
    }
}
