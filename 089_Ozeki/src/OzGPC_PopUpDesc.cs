namespace Ozeki
{
    /// <summary>
    /// Popup description icon class
    /// </summary>
    public class OzGPC_PopUpDesc : OzGPC_Image
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="sdesc">Text</param>
        public OzGPC_PopUpDesc(string sdesc) : this(new OzGPC_HtmlRaw(sdesc))
        {

        }
        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="ldesc">ozgpc</param>
        public OzGPC_PopUpDesc(OzGPC_HtmlRaw ldesc) : base("question.svg")
        {
            // The tooltip content is passed as raw HTML, so markup in the text is rendered rather
            // than shown.
            this.Class = "OzPopup";

            // Shows a question-mark icon whose tooltip holds the description.
            OzGPCEx_ToolTip.AddToolTip(this, ldesc);
        }
    }
}
