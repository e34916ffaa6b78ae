namespace Ozeki
{
	/// <summary>
    /// Button for the page *_Index.
    /// If the object implements IIndex interface, the button get the details link. 
    /// Otherwise get the basic link: Web/*_details/Default.aspx
	/// </summary>
	public class OzGPC_Button_DetailsBasic : OzGPC_Button_Url
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="OzGPC_Button_DetailsBasic"/> class.
        /// </summary>
        public OzGPC_Button_DetailsBasic() : base("", "Open") { }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzGPC_Button_DetailsBasic"/> class.
        /// </summary>
        /// <param name="label">The label.</param>
        public OzGPC_Button_DetailsBasic(string label) : base("", label) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzGPC_Button_DetailsBasic"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public OzGPC_Button_DetailsBasic(OzManagedItem item) : base(GetUrl(item), "Open") { }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzGPC_Button_DetailsBasic"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="buttonLabel">The button label.</param>
        public OzGPC_Button_DetailsBasic(OzManagedItem item, string buttonLabel) : base(GetUrl(item), buttonLabel) { }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static string GetUrl(OzManagedItem item)
        {
            // A null item gives an empty URL, which the item constructors pass to the base button
            // unchanged.
            string r;
            if (item != null)
            {
                // Joins the entity's DetailsPageName and the item's ID request string with "&".
                // OzGPC_Button_Details falls back to this link when the item's own GetURL returns
                // nothing.
                r = item.EntityDescription.DetailsPageName + "&" + item.IDRequestString();
            }
            else
            {
                r = "";
            }
            return r;
        }
    }
}
