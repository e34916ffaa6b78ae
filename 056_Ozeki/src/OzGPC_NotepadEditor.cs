/*
 * Specialises the code editor as the Notepad text area. Its IDs are derived from the home page ID,
 * and an onload call initialises it with a word-wrap state: on at first, later whatever the client
 * last reported.
 */
namespace Ozeki
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents a gpc notepad editor.
    /// </summary>
    internal class OzGPC_NotepadEditor : OzGPC_CodeEditor
    {
        #region Fields (1)

        /// <summary>
        /// Kept so the home page ID can be passed as the last argument whenever OnLoad is rebuilt.
        /// </summary>
        private readonly string _homeID;

        #endregion Fields

        /// <summary>
        /// Get the HTML head elements. 
        /// It is used at every page GPC. 
        /// Notes: The head elements are download from the servers at the beginning of the establish of the web connection 
        /// before sending any markupstring (<c>Index()</c> function).
        /// </summary>
        /// <returns>The list of the HTML head elements.</returns>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> list = base.HeadElements();
            list.Add(new OzHtmlHead_Script("NotepadEditorScript.js"));
            return list;
        }

        #region Constructors (1)
        /// <summary>
        /// Initialize a new instance of the <see cref="OzGPC_NotepadEditor" /> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public OzGPC_NotepadEditor(string id)
            : base(SolvaVexSyntax.NONE)
        {
            // With home ID "h1" the editor is "h1Editor" and its text area is "h1EditorTextArea";
            // these are the IDs the Word Wrap menu item targets.
            _homeID = id;
            ID = id + "Editor";
            TextArea.ID = ID + "TextArea";
            OnLoad = "initNotepadEditor('" + ID + "', '" + TextArea.ID + "', 'True', '" + id + "');";
        }

        #endregion Constructors

        #region Methods (1)

        // Public Methods (1)
        /// <summary>
        /// Called when the client action received.
        /// </summary>
        /// <param name="request">The request.</param>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            bool isWrap;
            if (request.RequestParamList.ContainsKey("wrap") && bool.TryParse(request.RequestParamList["wrap"], out isWrap))
            {
                // string.Format writes the bool as "True" or "False", the same form as the initial
                // 'True' literal.
                OnLoad = string.Format("initNotepadEditor('{0}', '{1}', '{2}', '{3}');", ID, TextArea.ID, isWrap, _homeID);
            }

            base.OnClientActionReceived(request);
        }

        #endregion Methods
    }
}
