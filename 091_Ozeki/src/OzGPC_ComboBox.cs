/*
 * Text-valued combo box that forwards its constructors to the generic base; the forms without a
 * name pass an empty name and no null option.
 */
namespace Ozeki
{
    /// <summary>
    /// A combo box of texts.
    /// </summary>
    public class OzGPC_ComboBox : OzGPC_ComboBox<string>
    {
        public OzGPC_ComboBox() : base("", null)
        {
        }

        public OzGPC_ComboBox(string name) : base(name, null)
        {
        }

        public OzGPC_ComboBox(string name, string nullOption) : base(name, nullOption)
        {
        }
    }
}
