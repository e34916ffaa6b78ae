/*
 * Creates the session's Notepad home page. When the request carries a File parameter, it decodes
 * the path and builds the page for that file and the session's user. Otherwise it builds the page
 * from InitParam; the two-element array given to the base matches the page's (filePath, userID)
 * constructor. Any failure is logged and null is returned, which OzGPC_AppMenuNotepad treats as no
 * home page.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Represents a gpc session cointer notepad home.
    /// </summary>
    internal class OzGPC_SessionCointerNotepadHome : OzGPC_SessionContainer<Page_Notepad_Home>
    {
        #region Constructors (1)

        /// <summary>
        /// Initialize a new instance of the <see cref="OzGPC_SessionCointerNotepadHome" /> class.
        /// </summary>
        /// <param name="operationMode">The operation mode.</param>
        public OzGPC_SessionCointerNotepadHome(OzSessionType operationMode)
            : base(operationMode, new object[2])
        {
        }

        #endregion Constructors

        #region Methods (1)

        /// <summary>
        /// Creates the GPC.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The new gpc.</returns>
        protected override OzGPC CreateGPC(OzHttpRequestParamsBasic request)
        {
            try
            {
                string sourceFile;
                if (request.RequestParamList.TryGetValue("File", out sourceFile))
                {
                    // The File value has its leading File__ characters trimmed and is
                    // Base64-decoded to the absolute path the page opens.
                    string path = sourceFile.TrimStart("File__".ToCharArray()).DecodeFromBase64String();
                    return (Page_Notepad_Home) Activator.CreateInstance(typeof(Page_Notepad_Home), path, request.Session.UserID);
                }
                return (Page_Notepad_Home)Activator.CreateInstance(typeof(Page_Notepad_Home), InitParam);
            }
            catch
            {
                OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, "Error during initialization instance of " + typeof(Page_Notepad_Home).Name + ".");
                return null;
            }
        }

        #endregion Methods
    }
}
