/*
 * A named item that has its own details page. ButtonDetails returns the item itself so that lists
 * can show a details button. GPC_Details_Main renders an OzGPC_EntityDetails view, and GetURL
 * points to the details page for this item's ID.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace Ozeki
{
    [DataContract(Name = "OzManagedItemWithDetails", Namespace = "Ozeki")]
    public class OzManagedItemWithDetails : OzManagedItemWithName
    {
        public OzManagedItemWithDetails()
        {
        }

        /// <summary>
        /// Order 1000 places the button column after most others; SearchIgnore keeps it out of
        /// search.
        /// </summary>
        [OzA_List("Details", Type = typeof(OzGPC_Button_Details), Order = 1000, SearchIgnore = true)]
        public virtual OzManagedItemWithDetails ButtonDetails
        {
            get { return this; }
        }

        public override OzGPC GPC_Details_Main(OzHttpRequestParams r)
        {
            return new OzGPC_EntityDetails(r, this);
        }

        public override string GetURL()
        {
            // The details page name and the ID request string are joined with "&".
            return EntityDescription.DetailsPageName + "&" + IDRequestString();
        }
    }
}
