using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Named item with powers (074's OzManagedItemWithPowers) and its own details page (as 120's
    /// OzManagedItemWithDetails). The subclass's own start work runs in InitLoadedOrCreated2, after
    /// the powers are set up.
    /// </summary>
    [DataContract(Name = "OzManagedItemWithPowersAndDetails", Namespace = "Ozeki")]
    public class OzManagedItemWithPowersAndDetails : OzManagedItemWithPowers
    {
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            InitLoadedOrCreated2(createAction);
        }

        protected virtual void InitLoadedOrCreated2(OzCreateAction createAction)
        {
        }

        public override OzGPC GPC_Details_Main(OzHttpRequestParams r)
        {
            return new OzGPC_EntityDetails(r, this);
        }

        public override string GetURL()
        {
            return EntityDescription.DetailsPageName + "&" + IDRequestString();
        }
    }
}
