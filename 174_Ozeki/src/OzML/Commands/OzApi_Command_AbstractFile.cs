/*
 * Serves as the base for file-handling commands, fixing three directory paths under the data
 * directory. It marks the command as supported neither in requests nor in responses, needing no
 * call, listing no response codes and belonging to the Misc category.
 */
using System.IO;
using System.Collections.Generic;

namespace Ozeki.OzML.Commands
{
    public abstract class OzApi_Command_AbstractFile : OzApi_Command_Abstract
    {
        protected string installDirectoryPath;
        protected string uploadDirectoryPath;
        protected string voiceMailDirectoryPath;

        protected IEnumerable<string> IncludedDirectories
        {
            get
            {
                // Builds a new array on every read, so it reflects the current field values,
                // including any a subclass reassigned after construction.
                return new string[]
                {
                    installDirectoryPath, 
                    uploadDirectoryPath, 
                    voiceMailDirectoryPath
                };
            }
        }

        public override bool RequestSupported
        {
            get
            {
                return false;
            }
        }

        public override bool ResponseSupported
        {
            get
            {
                return false;
            }
        }

        public override bool NeedCall
        {
            get
            {
                return false;
            }
        }

        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                return new List<OzApi_ResponseCodes>();
            }
        }

        public override OzApi_CommandCategory Category
        {
            get
            {
                return OzApi_CommandCategory.Misc;
            }
        }

        protected OzApi_Command_AbstractFile()
        {
            // Uploads is nested under the PBX install path, while Voicemails sits directly in the
            // data directory.
            installDirectoryPath = Path.Combine(ZenbeNex.DataDir, "PBX");
            uploadDirectoryPath = Path.Combine(installDirectoryPath, "Uploads");
            voiceMailDirectoryPath = Path.Combine(ZenbeNex.DataDir, "Voicemails");
        }
    }
}
