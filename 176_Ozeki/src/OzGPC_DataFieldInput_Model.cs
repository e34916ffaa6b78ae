using System;
using System.Linq;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Render state for OzGPC_DataFieldInput; Content holds the whole label, name and value layout.
    /// </summary>
    public class OzGPC_DataFieldInput_Model : OzGPC_Input_Model
    {
        #region Properties
        public OzGPC_List Content { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Conventional delegate method to call back for all the child
        /// elements of the state <see cref="OzGPC_Model"/>.
        /// </summary>
        /// <param name="function">call back method</param>
        /// <returns>callback result</returns>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // Only Content is passed, so child traversal reaches the inputs through that list
            // alone.
            return base.IndexChildren(Content, function);
        }

        /// <summary>
        /// Returns the content of the model as an HTML code.
        /// </summary>
        /// <returns>HTML code of the content.</returns>
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            // Writes Content only; the model itself adds no wrapper markup.
            OzGPC_Model.Append(sb, Content, req);
            return sb.ToString();
        }
        #endregion
    }
}
