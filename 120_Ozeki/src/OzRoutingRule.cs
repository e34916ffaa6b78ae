/*
 * Describes a route that forwards messages from a source connection to a destination, together
 * with small request holders and UI controls used to list and pick routes. Match conditions and
 * message modifiers are kept in two lazily created item managers. A rule is evaluated either
 * directly against those managers (the Classic methods) or through a snapshot built by GetFastCopy
 * that pre-filters conditions and modifiers into lists; MatchingConditions and Modify take the
 * snapshot path whenever its caches are set. Matching first applies any active decryption modifier
 * and then requires every configured condition to pass. Modify then runs the remaining modifiers
 * in order until one returns something other than Accept.
 */
using ObmeLia.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Bundles what is needed to test one rule against a request: the request, the connection it
    /// would go through, the rule, and a match mode that defaults to CheckConditions.
    /// </summary>
    public class OzRoutingMatchRequest
    {
        public OzRoutingRequest RoutingRequest;
        public OzC Through;
        public OzRoutingRule Rule;
        public OzRouter.MatchMode Mode;
        public OzRoutingMatchRequest(OzRoutingRequest routingRequest, OzC destination, OzRoutingRule rule, OzRouter.MatchMode mode = OzRouter.MatchMode.CheckConditions)
        {
            RoutingRequest = routingRequest;
            Through = destination;
            Rule = rule;
            Mode = mode;
        }

        public override string ToString()
        {
            return "MatchRequest " + Rule.ToString();
        }

    }

    /// <summary>
    /// Carries one routing attempt: the sending connection, the delivery task, and a list of
    /// envelopes already processed for it.
    /// </summary>
    public class OzRoutingRequest
    {
        public OzC Sender;
        public OzMessageDeliveryTask Task;
        public List<OzMessageDeliveryTask> ProcessedEnvelopes;

        public OzRoutingRequest(OzC sender, OzMessageDeliveryTask task, List<OzMessageDeliveryTask> processedEnvelopes)
        {
            Sender = sender;
            Task = task;
            ProcessedEnvelopes = processedEnvelopes;
        }
    }

    public class OzGPC_OzRouteConnectionCombo : OzGPC_ComboBox4GlobalItemManager<OzC>
    {
        public OzGPC_OzRouteConnectionCombo()
        {
        }

        /// <summary>
        /// Ignores any filter passed in and always offers only visible connections plus any OzC_Any
        /// entry.
        /// </summary>
        protected override void FillOptions(System.Linq.Expressions.Expression<Func<OzC, bool>> filter = null)
        {
            base.FillOptions(x => isValidCForRouting(x));
        }

        private bool isValidCForRouting(OzC x)
        {
            return x.GetVisiblity() == OzVisibility.Visible || x is OzC_Any;
        }
    }

    /// <summary>
    /// Shows a connection in route lists by its display name, cut to 20 characters with dots, and
    /// shows its ID as a tooltip.
    /// </summary>
    public class OzGPC_RouteConnectionInfo : OzGPC_Label
    {
        public OzGPC_RouteConnectionInfo(OzC connection)
        {
            // Uses IOzDisplayName when the connection implements it, and otherwise falls back to
            // Name.
            String displayName = connection.Name;
            IOzDisplayName prov = connection as IOzDisplayName;
            if (prov!=null)
            {
                displayName = prov.GetDisplayName();
            }
            Text = CyneTraStrings.GetFrontWithDots(displayName, 20);
            OzGPCEx_ToolTip.AddToolTip(this, connection.ID);
        }
    }

    public class OzGPC_RoutingHyperLink : OzGPC_Hyperlink
    {
        /// <summary>
        /// Links the rule name to the route_details page for this rule ID, with the
        /// NoCacheRandomString result appended to the query.
        /// </summary>
        public OzGPC_RoutingHyperLink(OzRoutingRule rule) : 
            base("?a=route_details&route_id=" + rule.ID + CyneTraStrings.NoCacheRandomString(), rule.Name)
        {
        }
    }

    [OzA_NiceTypeName("Route")]
    [OzA_Description("Routes are used to forward messages/calls between connections. When a message/call is about to be routed, the appropriate route is selected using match conditions.")]
    [OzA_Icon("Page_Routing_icon.svg")]
    [DataContract(Name = "OzRoutingRule", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Setup routes to control how messages/calls go from one connection to another")]
    [OzA_ListHeader(OrderColumn = true)]
    public class OzRoutingRule
       : OzManagedItemWithName, IOzUpdateNotification, IOzTabpageProvider, IOzConfigProvider
    {
        #region Fields

        /// <summary>
        /// Property-change names raised by the Destination and Source setters. DetailsString is the
        /// caption handed to the Advanced button control.
        /// </summary>
        public const string DestinationString = "Destination";
        public const string SourceString = "Source";
        public const string DetailsString = "Advanced";
        /// <summary>
        /// Connection IDs are what gets serialized. The matching OzC objects are cached next to
        /// them and resolved on first read.
        /// </summary>
        private string _srcID;
        private OzC _sourceCache;
        private string _destID;
        private OzC _destinationCache;
        private OzRoutingAction _routingAction;
        /// <summary>
        /// Snapshot lists filled only by GetFastCopy. While they are null, matching and modifying
        /// read the managers directly.
        /// </summary>
        private List<OzRoutingCondition> ConditionCache;
        private List<OzRoutingModifier> ModifierCache;
        /// <summary>
        /// Holds the single active decryption modifier found by GetFastCopy. It is kept apart
        /// because it runs before the conditions rather than with the other modifiers.
        /// </summary>
        private OzRoutingModifier_Decryption DecryptionCache;

        #endregion Fields

        #region PCIs

        [DataMember]
        [OzA_Details_ControlTable("Route Name", Label = "Name", Section = "Identification")]
        [OzA_ComboOption]
        [OzA_Form("Name", GroupBox = "Identification", Label = "Route name", TabPage = "General", Description = "Provide a unique name for this route.", Popup = "This name will appear in the delivery event log of each message, to help you identify which route was used to forward the message.")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Returns the rule itself so the hyperlink column control receives it.
        /// </summary>
        [OzA_List("Route name", Type = typeof(OzGPC_RoutingHyperLink))]
        public OzRoutingRule NameLink
        {
            get
            {
                return this;
            }
        }

        [OzA_Details_ControlTable("Source", Name = "From", Section = "Route", Type = typeof(OzGPC_LabelShortened_Expand), InitParameters = new object[] { 20 })]
        public string SrcIDInControlTable
        {
            get
            {
                return _srcID.Replace("@localhost", "");
            }
        }

        [DataMember]
        public string SrcID
        {
            get { return _srcID; }
            set { _srcID = value; }
        }




        [OzA_List("Source", Type = typeof(OzGPC_RouteConnectionInfo), Label = "From")]
        [OzA_Form("Source", 
            Label = "From", 
            Type = typeof(OzGPC_ComboBox_Connection_Filtered), 
            InitParameters = new object[] { 99999, false}, 
            GroupBox = "Settings", 
            TabPage = "General", 
            Order = 1,
            Description = "Messages are forwarded from one connection to another. Please specify the message route.",
            Popup = "If the message comes from a different source, this routing rule will not be applied.",
            Nullable = true)]
        public OzC Source
        {
            // Resolves the connection by SrcID through OzConnectionManager on first read and
            // caches it. Assigning SrcID afterwards does not clear this cache.
            get 
            { 
                return _sourceCache?? (_sourceCache= OzConnectionManager.Instance[_srcID]); 
            }
            // Updates the cached object and its ID together, then raises a Source property change.
            set
            {
                _sourceCache = value;
                _srcID = value.ID;
                CallOnPropertyChanged(SourceString);
            }
        }

        [OzA_Details_ControlTable("Source", Name = "To", Section = "Route", Type = typeof(OzGPC_LabelShortened_Expand), InitParameters = new object[] { 20 })]
        public string DestIDInControlTable
        {
            get
            {
                
                return _destID.Replace("@localhost", "");
            }
        }

        [DataMember]
        public string DestID
        {
            get { return _destID; }
            set { _destID = value; }
        }

        [OzA_List("Destination", Type = typeof(OzGPC_RouteConnectionInfo), Label = "To") ]
        [OzA_Form("Destination",
                Label = "To",
                Type = typeof(OzGPC_ComboBox_Connection_Filtered),
                InitParameters = new object[] { 9999, false },
                GroupBox = "Settings",
                TabPage = "General",
                Order = 2,
                Popup = "This is the preferred target. If the source and the conditions match, the message will be forwarded to this destination.",
                Nullable = true)]
        public OzC Destination
        {
            // Same lazy lookup and caching as Source, keyed by DestID.
            get { return _destinationCache ?? (_destinationCache = OzConnectionManager.Instance[_destID]); }
            set
            {
                _destinationCache = value;
                _destID = value.ID;
                CallOnPropertyChanged(DestinationString);
            }
        }

        /// <summary>
        /// The setter raises the change under "Mode", the name used for the list and details
        /// columns.
        /// </summary>
        [DataMember]
        [OzA_Details_ControlTable("Mode", Name = "Mode", Section = "Route")]
        [OzA_Form("RoutingAction",
                Label = "Mode",
                Type = typeof(OzGPC_ComboBox_Enum<OzRoutingAction>),
                GroupBox = "Settings",
                TabPage = "General",
                Order = 3,
                Popup = "<b>Move:</b>If you select move, a copy of the message will be forwarded to the selected destination, and no further routing will be done.<br><b>Copy:</b>If you select copy, a copy of the message will be forwarded to the selected destination, and routing will continue.<br><b>Drop:</b>Drop means, the message will be deleted. It will not be sent.",
                Description = "Make a <B>copy</B> of the message and send it to the destination, or <B>move</B> the message to the destination.",
                CSSStyle="width: 60px"
                )]
        [OzA_List("Mode", Collapse=OzA_List.OzCollapse.None)]
        public OzRoutingAction RoutingAction
        {
            get { return _routingAction; }
            set 
            { 
                _routingAction = value;
                CallOnPropertyChanged("Mode");
            }
        }

        /// <summary>
        /// Returns the rule itself so the Advanced button control receives it.
        /// </summary>
        [OzA_List("Advanced",
            Type = typeof(OzGPC_Button_Details),
            InitParameters = new object[] { DetailsString}, Order=9999, Collapse = OzA_List.OzCollapse.None)]
        public OzRoutingRule Details
        {
            get
            {
                return this;
            }
        }

        #endregion PCIs

        #region Methods

        /// <summary>
        /// Formats as the name followed by the source and destination IDs, for example "R1
        /// a-&gt;b"; null IDs print as empty.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} {1}->{2}", Name, SrcID ?? String.Empty, DestID ?? String.Empty);
        }

        /// <summary>
        /// Builds a lightweight copy for matching. Identity, endpoints, cached connections and mode
        /// are copied field by field, while conditions and modifiers are frozen into lists. Only
        /// conditions reporting Configured are kept, and only modifiers whose ShouldApply is true.
        /// A decryption modifier goes to DecryptionCache; if several apply, the last one in manager
        /// order wins. The copy's managers are created only if something later reads
        /// ConditionManager or ModifierManager.
        /// </summary>
        public OzRoutingRule GetFastCopy()
        {
            OzRoutingRule ret = new OzRoutingRule();
            ret.ID = this.ID;
            ret.Name = this.Name;
            ret._srcID = this._srcID;
            ret._sourceCache = this._sourceCache;
            ret._destID = this._destID;
            ret._destinationCache = this._destinationCache;
            ret.RoutingAction = this.RoutingAction;

            ret.ConditionCache = new List<OzRoutingCondition>();
            foreach (var item in ConditionManager.Select().Query())
            {
                if (item.Configured())
                    ret.ConditionCache.Add(item);
            }

            ret.ModifierCache = new List<OzRoutingModifier>();
            foreach (var item in ModifierManager.Select().Query())
            {
                if (item is OzRoutingModifier_Decryption)
                {
                    if (item.ShouldApply())
                        ret.DecryptionCache = (OzRoutingModifier_Decryption)item;
                }
                else  
                {
                    if (item.ShouldApply())
                        ret.ModifierCache.Add(item);
                }
            }

            return ret;
        }



        /// <summary>
        /// Fast path for copies made by GetFastCopy; a rule without the snapshot falls through to
        /// MatchingConditionsClassic. Returns true only if every cached condition matches, so an
        /// empty list matches everything.
        /// </summary>
        public bool MatchingConditions(OzMessage env)
        {
            if (ConditionCache == null)
                return MatchingConditionsClassic(env);

            //before conditions, we have to do an eventual decryption
            if (DecryptionCache != null)
            {
                // Only the effect of Process on env matters here; the result value is ignored.
                OzRoutingModifier_ResultType result;
                DecryptionCache.Process(env, out result);
            }

            //check the conditions
            foreach (var item in ConditionCache)
            {
                if (!item.Match(env))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the live managers. It applies active decryption modifiers, then tests each
        /// condition that reports Configured and stops at the first mismatch. Unconfigured
        /// conditions are skipped, so with none configured the rule matches.
        /// </summary>
        public bool MatchingConditionsClassic(OzMessage env)
        {
            if (ConditionManager == null) //if there is no condition, we match everything
            {
                return true;
            }

            //before conditions, we have to do an eventual decryption
            decryptIfNeccessary(env);

            //check the conditions
            List<OzRoutingCondition> configuredConditions = ConditionManager.Select().Where(x => x.Configured()).Query().ToList();
            foreach (OzRoutingCondition cond in configuredConditions)
            {
                if (!cond.Match(env))
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Runs, in manager order, every decryption modifier whose ShouldApply is true, ignoring
        /// their results.
        /// </summary>
        private void decryptIfNeccessary(OzMessage env)
        {
            if(ModifierManager==null)
            {
                return;
            }
            List<OzRoutingModifier> decryptions = ModifierManager.Select().Where(x => x is OzRoutingModifier_Decryption).Query().ToList();
            foreach (var modif in decryptions)
            {
                OzRoutingModifier_Decryption decryption = modif as OzRoutingModifier_Decryption;
                if(decryption.ShouldApply())
                {
                    OzRoutingModifier_ResultType result;
                    decryption.Process(env, out result);
                } 
            }

        }



        /// <summary>
        /// Serialized view of the conditions. Reading it queries the manager, assigning it replaces
        /// the manager's whole content, and assigning null leaves the existing conditions
        /// untouched.
        /// </summary>
        [DataMember]
        [OzA_Form("Conditions", TabPage = "Match", TabpageMode=OzA_Form.DisplayMode.New, GroupBoxHidden = true, Order=100)]
        public List<OzRoutingCondition> Conditions
        {
            get
            {
                return ConditionManager.Select().Query();
            }
            set
            {
                if (value == null)
                    return;
                // Going through the ConditionManager property creates the manager if needed, which
                // is why the loop can then use the field directly.
                this.ConditionManager.Clear();
                foreach (OzRoutingCondition item in value)
                {
                    _conditionManager.Add(item);
                }
            }
        }

        private OzRoutingCondition_Manager _conditionManager;
        /// <summary>
        /// Created on first access and subscribed to Manager_OnModified, so edits to conditions
        /// reach the owning rule manager.
        /// </summary>
        public OzRoutingCondition_Manager ConditionManager
        {
            get
            {
                if(this._conditionManager!=null)
                    return _conditionManager;
                return createConditionManager();
            }
        }

        private OzRoutingCondition_Manager createConditionManager()
        {
            if(this._conditionManager!=null)
                return _conditionManager;
             _conditionManager = new OzRoutingCondition_Manager();
           
            _conditionManager.OnModified += new EventHandler(Manager_OnModified);
            return _conditionManager;
        }

        /// <summary>
        /// Serialized list of modifiers, placed on the Modify tab under the name "Chains". It
        /// follows the same replace-all and ignore-null rules as Conditions.
        /// </summary>
        [DataMember]
        [OzA_Form("Chains", TabPage = "Modify", TabpageMode = OzA_Form.DisplayMode.New, GroupBoxHidden = true, Order = 200)]
        public List<OzRoutingModifier> Modifiers
        {
            get
            {
                return ModifierManager.Select().Query();
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                // Reading ModifierManager ensures _modifierManager exists before the loop adds to
                // the field.
                ModifierManager.Clear();
                foreach (var modifier in value)
                {
                    _modifierManager.Add(modifier);
                }
            }
        }

        private OzRoutingModifier_Manager _modifierManager;
        /// <summary>
        /// Created lazily like ConditionManager. A new manager already holds the default modifiers
        /// added by OzRoutingModifier_Manager's constructor.
        /// </summary>
        public OzRoutingModifier_Manager ModifierManager
        {
            get
            {
                if (this._modifierManager != null)
                    return _modifierManager;
                return createModifierManager();
            }
        }

        private OzRoutingModifier_Manager createModifierManager()
        {
            if (this._modifierManager != null)
                return _modifierManager;

            _modifierManager = new OzRoutingModifier_Manager();
            _modifierManager.OnModified += new EventHandler(Manager_OnModified);
            return _modifierManager;
        }

        
        /// <summary>
        /// Fast path over the GetFastCopy snapshot, which already excludes decryption and inactive
        /// modifiers. Runs the modifiers in order and returns the first result other than Accept at
        /// once, skipping the rest. With an empty list the result stays Accept.
        /// </summary>
        public OzRoutingModifier_ResultType Modify(OzMessage env)
        {
            if (ModifierCache == null)
                return ModifyClassic(env);

            OzRoutingModifier_ResultType result = OzRoutingModifier_ResultType.Accept;
            foreach (OzRoutingModifier item in ModifierCache)
            {
                item.Process(env, out result);
                if (result != OzRoutingModifier_ResultType.Accept)
                    return result;
            }

            return result;
        }

        /// <summary>
        /// Same contract as Modify but reads the live manager. It skips decryption modifiers, which
        /// the matching step already applied, and any modifier whose ShouldApply is false.
        /// </summary>
        public OzRoutingModifier_ResultType ModifyClassic(OzMessage env)
        {
            OzRoutingModifier_ResultType result = OzRoutingModifier_ResultType.Accept;
            if (ModifierManager == null)
                return result;

            List<OzRoutingModifier> processors = ModifierManager.Select().Query();
            foreach (OzRoutingModifier processor in processors)
            {
                if (processor is OzRoutingModifier_Decryption)
                    continue;
                if (!processor.ShouldApply())
                    continue;
                processor.Process(env, out result);
                if (result != OzRoutingModifier_ResultType.Accept)
                {
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the three editor tabs in display order: Configure, Conditions, Modifications.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> tabs = new List<OzProvidedTabPage>();

            OzProvidedTabPage configTab = createTabConfigure();
            tabs.Add(configTab);

            OzProvidedTabPage conditionsTab = createTabConditions();
            tabs.Add(conditionsTab);

            OzProvidedTabPage modificationsTab = createTabModificationss();
            tabs.Add(modificationsTab);

            return tabs;
        }

        private OzProvidedTabPage createTabConfigure()
        {
            OzGPC_ConfigFormRoute conf = new OzGPC_ConfigFormRoute(this);
            
            return new OzProvidedTabPage("Configure", conf, "configure.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }

        /// <summary>
        /// Both list tabs show their manager's grid admin control.
        /// </summary>
        private OzProvidedTabPage createTabConditions()
        {
            OzGPC gpc = ConditionManager.Admin(OzAdminType.Grid);
            return new OzProvidedTabPage("Conditions", gpc, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }

        private OzProvidedTabPage createTabModificationss()
        {
            OzGPC gpc = ModifierManager.Admin(OzAdminType.Grid);
            return new OzProvidedTabPage("Modifications", gpc, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }

        #endregion Methods

        #region Constructors

        public OzRoutingRule()
        {
            RoutingAction = OzRoutingAction.Move;
        }

        /// <summary>
        /// When a flag is false, Clear is called on the list returned by the Conditions or
        /// Modifiers getter, and that read also creates the corresponding manager.
        /// </summary>
        public OzRoutingRule(bool initConditions, bool initPCIs)
            : this()
        {
            if (!initConditions)
                Conditions.Clear();
            if (!initPCIs)
                Modifiers.Clear();
        }

        /// <summary>
        /// Source and Destination need non-null connections here, because their setters read ID.
        /// </summary>
        public OzRoutingRule(OzC src, OzC dst, bool initConditions = true, bool initPCIs = true)
            : this(initConditions, initPCIs)
        {
            Source = src;
            Destination = dst;
        }

        public OzRoutingRule(OzC src, OzC dst, OzRoutingAction routingAction, bool initConditions = true, bool initPCIs = true)
            : this(src, dst, initConditions, initPCIs)
        {
            RoutingAction = routingAction;
        }

        /// <summary>
        /// Chains through all the shorter constructors, so the name is set last, after the
        /// endpoints and the mode.
        /// </summary>
        public OzRoutingRule(string name, OzC src, OzC dst, OzRoutingAction routingAction, bool initConditions = true, bool initPCIs = true)
            : this(src, dst, routingAction, initConditions, initPCIs)
        {
            Name = name;
        }

        #endregion Constructors

        #region Event handlers

        /// <summary>
        /// This event is invoked when a field or the condition/modifications are changed
        /// </summary>
        private void Manager_OnModified(object sender, System.EventArgs e)
        {
            // Pushes this rule into the default OzRoutingRule item manager only when an item
            // manager exists, provides that typed manager, and already holds this rule's ID. Rules
            // not yet registered are left alone.
            OzItemManager im = M.GetItemManager() as OzItemManager;
            if (im == null)
            {
                return;
            }
            OzItemManager<OzRoutingRule> destIm= im.GetDefaultItemManagerWithType<OzRoutingRule>();
            if (destIm == null)
            {
                return;
            }
            if (!destIm.ContainsKey(this.ID))
            {
                return;
            }
            destIm.MasterUpdate(this, false);

            // Property changes are raised under the form names of the two lists.
            CallOnPropertyChanged("Conditions");

            CallOnPropertyChanged("Chains");
        }

        #endregion Event handlers

        #region IManagedItem

        /// <summary>
        /// Releases the modifier manager first, then the condition manager.
        /// </summary>
        protected override void SafeDispose()
        {
            this.disposePorcessingChains();
            this.disposeConditions();
        }

        /// <summary>
        /// Unsubscribes before disposing and nulls the field, so a later read of ModifierManager
        /// would build a fresh manager with the default modifiers.
        /// </summary>
        private void disposePorcessingChains()
        {
            if (_modifierManager != null)
            {
                _modifierManager.OnModified -= new EventHandler(this.Manager_OnModified);
                _modifierManager.Dispose();
                _modifierManager = null;
            }
        }

        /// <summary>
        /// Same teardown for the condition manager.
        /// </summary>
        private void disposeConditions()
        {
            if (_conditionManager != null)
            {
                _conditionManager.OnModified -= new EventHandler(this.Manager_OnModified);
                _conditionManager.Dispose();
                _conditionManager = null;
            }
        }

        #endregion IManagedItem
    }
}
