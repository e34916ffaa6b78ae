/*
 * Feature singleton that registers the formula routing modifier and the C# and Visual Basic script
 * connection types with type selectors. It also registers help pages and adds an Expired site map
 * node. Instance is created lazily with double-checked locking on _sync, and the same lock guards
 * the static HelpPages list. DoAddSitemapNodes does its work once per instance, guarded by
 * _nodesAdded, and fills the page-name fields from help node URLs.
 */
using System;
using System.Collections.Generic;


namespace Ozeki
{
    [OzA_NiceTypeName("CSharpCompiler")]
    public class OzFeatureCSharpCompiler : OzFeature
    {
        public static List<Type> HelpPages = new List<Type>();
        private static readonly object _sync = new object();
        
        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzPCI_Formula));
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_ASP_CSharp));
			OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_ASP_VisualBasic));
            // Also offered in the Control Panel's connection type list.
            OzTypeSelector_Reg<OzC>.RegisterType(typeof(OzC_ASP_CSharp));
            OzTypeSelector_Reg<OzC>.RegisterType(typeof(OzC_ASP_VisualBasic));
        }

        protected override void DoInitialize()
        {
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzPCI_Formula));
		}

        public string PageName_SystemEvents;
        public string PageName_SystemReset;
        public string PageName_ProductActivation;
        public const string Pagename_Documentation = "www.docs.example";
        public const string PageName_HelpGeneral = "Help";

        bool _nodesAdded;
        protected override void DoAddSitemapNodes()
        {
            // A second call returns at once, leaving the page-name fields as first set.
            if (_nodesAdded) return;

            RegisterHelpPage(typeof(Page_CHelp));
            RegisterHelpPage(typeof(OzGPC_MessageTags));
            RegisterHelpPage(typeof(Page_SystemReset));

            // These fields stay null until this method has run; the two help names are "Help&"
            // followed by the node URL of the page type.
            PageName_SystemEvents = "Help&" + Page_Help.GetNodeUrl(typeof(Page_Events));
            PageName_SystemReset = "Help&" + Page_Help.GetNodeUrl(typeof(Page_SystemReset));
            PageName_ProductActivation = "/License+Manager/?a=Activation";

            var expired = OzSiteMap.Instance.AddChildLayoutType("Expired", typeof(Page_ProductExpired), OzSessionType.Dynamic);
            // Guests are added only if their group ID is not already present, so the allowed
            // groups hold no duplicate.
            if (expired.AllowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupGuests.ID) == false)
                expired.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupGuests);

            _nodesAdded = true;
        }

        /// <summary>
        /// Adds a page type at most once; the lock keeps concurrent registrations from both passing
        /// the Contains check and adding the same type twice.
        /// </summary>
        public static void RegisterHelpPage(Type s)
        {
            lock (_sync)
            {
                if(HelpPages.Contains(s) == false)
                    HelpPages.Add(s);
            }
        }

        static OzFeatureCSharpCompiler _instance;
        public static OzFeatureCSharpCompiler Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from each creating an instance.
                if(_instance == null)
                {
                    lock(_sync)
                    {
                        if(_instance == null)
                            _instance = new OzFeatureCSharpCompiler();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain the feature.
        /// </summary>
        private OzFeatureCSharpCompiler() { }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[0];
        }
    }
}
