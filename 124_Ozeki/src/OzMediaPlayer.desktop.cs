using Ozeki;

namespace Ozeki
{

#region Classes representing MediaPlayer desktop and UWP apps

    /// <summary>
    /// Desktop program found through a progid's shell\open\command; it is identified by the
    /// executable's file name, so two programs with the same file name in different folders share
    /// one AppId.
    /// </summary>
    [System.Serializable] internal class OzMediaPlayerItemDesktop : OzMediaPlayerItem
    {
        // --- Fields:

        public readonly string FilePath; // full path of the executable file eg. C:\Program Files (x86)\Windows Photo Viewer\PhotoViewer.dll
        public readonly string Arguments; // the usual part of the claimed command line


        // --- Properties:

        public override string /*OzMediaPlayerItem.*/AppId { get { return System.IO.Path.GetFileName(FilePath); } }


        // --- Construction:

        public OzMediaPlayerItemDesktop(string friendlyName, string filePath, string arguments) : base(friendlyName)
        {
            FilePath = filePath;
            Arguments = arguments;
        }


        // --- Opening

        public override int /*OzMediaPlayerItem.*/Open(string filePath)
        {
            // With no stored arguments the file path alone is passed, quoted, so a path with
            // spaces reaches the program as one argument.
            string args = evaluateArguments(filePath);
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(FilePath, args);

            return process.Id;
        }

        string evaluateArguments(string filePath)
        {
            if (string.IsNullOrEmpty(Arguments))
                return "\"" + filePath + "\"";

            // Only the literal "%1" is replaced; other placeholders such as "%L" or "%*" are
            // passed through unchanged.
            return Arguments.Replace("%1", filePath);
        }
    }

    [System.Serializable] internal class OzMediaPlayerItemUWP : OzMediaPlayerItem
    {
        // --- Fields:

        public readonly string AppUserModelID; // uwp ID for activating things like Microsoft.WindowsCamera_8wekyb3d8bbwe!App or notepad


        // --- Properties:

        public override string /*OzMediaPlayerItem.*/AppId { get { return AppUserModelID; } }


        // --- Construction:

        public OzMediaPlayerItemUWP(string friendlyName, string appUserModelID) : base(friendlyName)
        {
            AppUserModelID = appUserModelID;
        }


        // --- Opening:

        public override int /*OzMediaPlayerItem.*/Open(string filePath)
        {
            uint proc;
            // Activation goes through COM, so the returned process id comes from the activation
            // manager rather than from Process.Start.
            OzUWPAppManager.Run(AppUserModelID, filePath, out proc);

            return (int)proc;
        }
    }

#endregion // classes representing MediaPlayer desktop and UWP apps
}
