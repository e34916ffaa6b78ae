namespace Ozeki
{
    /// <summary>Row click behaviour.</summary>
    public enum OzEnum_RowClickBehaviour : byte
    {
        /// <summary>Open form for the row</summary>
        Form,

        /// <summary>Show preview row</summary>
        Preview,

        /// <summary>Open the form and show preview also</summary>
        Both,

        /// <summary>Show detais page(s) for the row</summary>
        Details,

        /// <summary>Row not clickable</summary>
        None
    }
}
