/*
 * A two-line text area whose constructors fill in preset size and spell-check defaults, then hand
 * every value to the base text area.
 */
namespace Ozeki {
    public class OzGPC_TextArea_2Line : OzGPC_TextArea {
        /// <summary>
        /// Chains to the named constructor with an empty name, value and placeholder.
        /// </summary>
        public OzGPC_TextArea_2Line() : this(string.Empty, "", "", rows: 2, cols: 35, width: 340, spellcheck: true) { }
        public OzGPC_TextArea_2Line(string name, string value = "", string placeholder = "", int rows = 2, int cols = 35, int width = 340, bool spellcheck = true)
            : base(name, value, placeholder, rows, cols, width, spellcheck) {
        }
    }
}
