using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An item with powers (OzManagedItemWithPowers) that also has a Details button in lists and
    /// a details page of its own, as OzManagedItemWithDetails gives. Subclasses hook their own
    /// set-up in InitLoadedOrCreated2, which runs after the powers are created.
    /// </summary>
    [DataContract(Name = "OzManagedItemWithPowersAndDetails", Namespace = "Ozeki")]
    public class OzManagedItemWithPowersAndDetails : OzManagedItemWithPowers
    {
        [OzA_List("Details", Type = typeof(OzGPC_Button_Details), Order = 1000, SearchIgnore = true)]
        public virtual OzManagedItemWithPowersAndDetails ButtonDetails
        {
            get { return this; }
        }

        public override OzGPC GPC_Details_Main(OzHttpRequestParams r)
        {
            return new OzGPC_EntityDetails(r, this);
        }

        public override string GetURL()
        {
            return EntityDescription.DetailsPageName + "&" + IDRequestString();
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            InitLoadedOrCreated2(createAction);
        }

        protected virtual void InitLoadedOrCreated2(OzCreateAction createAction)
        {
        }
    }
}
