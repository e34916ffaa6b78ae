/*
 * Records one installed package for the installed-packages list and detail form. It exposes the
 * store name, an information text that defaults to "Installed", and repair and uninstall button
 * columns that receive the item itself. ReinstallRequired and CanDelete are plain flags: the
 * installed-package manager reads the first, and the deletion constraint reads the second. GetTabs
 * always adds an Actions tab, then adds the optional tabs for each interface this instance
 * implements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Installed package", ShortName = "Installed")]
    [OzA_Icon("layers-image.svg")]
    [OzA_Description("Software packages installed on your system.")]
    [DataContract(Name = "OzProductSoftwareInstalled", Namespace = "Ozeki")]
    [OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Form, AddButtonVisible = OzVisibility.Hidden)]
    public class OzProductSoftwareInstalled : OzProductSoftwareContainer, IOzTabpageProvider
    {
        private string _information;

        [OzA_List("StoreName", Label = "Store", Order = 25)]
        [OzA_Details_ControlTable(Name = "StoreName", Label = "Store")]
        public string StoreURL => this.Product.StoreName;
        
        [OzA_List("Information", Order = 30)]
        [OzA_Details_ControlTable(Name = "Information")]
        public string Information
        {
            get
            {
                // A null value reads as "Installed", so the column is never empty.
                return _information ?? "Installed";
            }

            set
            {
                _information = value;
                CallOnPropertyChanged("Information");
            }
        }

        /// <summary>
        /// While true, IsInstalled_OrNewer_AndNoReinstallRequired does not count this package.
        /// </summary>
        public bool ReinstallRequired;
        
        [OzA_Details_ControlTable("ButtonRepair", Label = "Repair", Type = typeof(OzGPC_Button_Repair), Order = 35)]
        [OzA_List("ButtonRepair", Label = "Repair", Type = typeof(OzGPC_Button_Repair), Order = 35)]
        public OzProductSoftwareInstalled ButtonRepair => this;



        [OzA_Details_ControlTable("ButtonUninstall", Label = "Uninstall", Type = typeof(OzGPC_Button_Uninstall), Order = 36)]
        [OzA_List("ButtonUninstall", Label = "Uninstall", Type = typeof(OzGPC_Button_Uninstall), Order = 36)]
        public OzProductSoftwareInstalled ButtonUninstall => this;

        /// <summary>
        /// OzConstraint_RejectDeletion_IfCanDeleteFalse allows removal only when this is true.
        /// Otherwise the package goes to the uninstall queue and stays listed.
        /// </summary>
        public bool CanDelete;

        /// <summary>
        /// Runs when the item is loaded or created. It does nothing when Product is null.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            //Turn on logging
            if(Product == null)
                return;
            
            Product.EnableLogging();
        }

        /// <summary>
        /// The Actions tab always comes first. Each later tab is added only when the cast to its
        /// interface succeeds.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> list = new List<OzProvidedTabPage>();
            list.Add(this.createTabInstallActions());

            {
                IOzTestFormProvider provider = this as IOzTestFormProvider;
                if (provider != null)
                    list.Add(OzGPC_EntityDetails.createTab_Test(provider));
            }
            {
                IOzConfigProvider provider = this as IOzConfigProvider;
                if (provider != null)
                    list.Add(OzGPC_EntityDetails.createTab_Configure(provider));
            }
            {
                IOzLogSource provider = this as IOzLogSource;
                if (provider != null)
                    list.Add(OzGPC_EntityDetails.createTab_Events(provider));
            }
            {
                IOzHelp provider = this as IOzHelp;
                if (provider != null)
                    list.Add(OzGPC_EntityDetails.createTab_Help(provider));
            }
            return list;
        }

        private OzProvidedTabPage createTabInstallActions()
        {
            // Joins the product's install actions with HTML line breaks, one action per line.
            OzGPC_Label label = new OzGPC_Label(string.Join("<br>", this.Product.InstallActions));
            return new OzProvidedTabPage("Actions", label, "events.svg",
                OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }
    }
}
