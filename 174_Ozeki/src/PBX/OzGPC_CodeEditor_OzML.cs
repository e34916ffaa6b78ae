namespace Ozeki.PBX
{
    /// <summary>
    /// Code editor supporting the syntax highlighting of the Ozeki Markup Language (OzML).
    /// </summary>
    public class OzGPC_CodeEditor_OzML : OzGPC_CodeEditor
    {
        #region CONSTRUCTORS
        /// <summary>
        /// OzML editor with empty initial text; the two flags are passed as false to the base
        /// editor.
        /// </summary>
        public OzGPC_CodeEditor_OzML()
            : base(SolvaVexSyntax.XML, string.Empty, false, false)
        {
        }
        #endregion
    }
}
