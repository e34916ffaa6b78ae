using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A named item that holds powers (history, comments ...) as connections do: CreatePowers
    /// names the item's own powers, which are created when the item is created or loaded.
    /// </summary>
    [DataContract(Name = "OzManagedItemWithPowers", Namespace = "Ozeki")]
    public class OzManagedItemWithPowers : OzManagedItemWithName, IOzPowerHost
    {
        private OzPowerHost _powerHost;

        [DataMember]
        public OzPowerHost PowerHost
        {
            get
            {
                if (_powerHost == null)
                {
                    _powerHost = new OzPowerHost(this);
                }
                _powerHost.Owner = this;
                return _powerHost;
            }
            set { _powerHost = value; }
        }

        public OzPower CreatePower(Type powerType)
        {
            return PowerHost.CreatePower(powerType);
        }

        protected virtual void CreatePowers()
        {
        }

        public void InitPowers()
        {
            PowerHost.CreateRegisteredPowers(CreateAction, true);
            CreatePowers();
            PowerHost.CreateRegisteredPowers(CreateAction, false);
        }

        public void InitAndStartPowers()
        {
            InitPowers();
            foreach (Type t in PowerHost.GetPowers())
            {
                OzPower p = PowerHost.GetPower(t);
                if (p != null)
                {
                    p.DoStart();
                }
            }
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            CreateAction = createAction;
            InitPowers();
        }
    }
}

namespace Ozeki
{
    /// <summary>
    /// An item with powers that also has a Details button in lists and its own details page, as
    /// OzManagedItemWithDetails has.
    /// </summary>
    [DataContract(Name = "OzManagedItemWithPowersAndDetails", Namespace = "Ozeki")]
    public class OzManagedItemWithPowersAndDetails : OzManagedItemWithPowers
    {
        [OzA_List("Details", Type = typeof(OzGPC_Button_Details), Order = 1000, SearchIgnore = true)]
        public virtual OzManagedItemWithPowersAndDetails ButtonDetails
        {
            get { return this; }
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            InitLoadedOrCreated2(createAction);
        }

        /// <summary>The subclass's own start work, after the powers are set up.</summary>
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
