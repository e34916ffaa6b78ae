namespace Ozeki
{
    /// <summary>
    /// A form element holding a table of fields (FormItems), so the browser submits them
    /// together.
    /// </summary>
    public class OzGPC_Form : OzGPC_Container
    {
        public OzGPC_Table FormItems { get; private set; }

        public OzGPC_Form()
        {
            TagName = "form";
            CustomData = "onsubmit='return false;'";
            FormItems = new OzGPC_Table();
            Content = FormItems;
        }

        /// <summary>
        /// Adds the fields as a new row of the form's table.
        /// </summary>
        public void AddItems(params OzGPC[] items)
        {
            FormItems.AddRow();
            FormItems.AddItems(items);
        }
    }
}
