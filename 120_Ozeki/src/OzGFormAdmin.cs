namespace Ozeki {

    /// <summary>
    /// Hasznos statikus fuggvenyek, amik enged CMS-alkalmazasokba a GPC es GForm elemek hasznalatat.
    /// </summary>
    public static class OzGFormAdmin {




        /// <summary>
        /// Ad a parameterkent kuldott item-hez egy GPC_GForm inputot,
        /// aminek az uzenete a parameterek alapjan modosithato.
        /// Ha tobbet nem kell, csak ex. JumpToUrlOnOK.
        /// </summary>
        public static OzGPC Admin(OzManagedItem item) {
            // The message is shown after a successful save, and both redirect URLs are left empty.
            return Admin(item, "Configuration successfully updated!", "", "");
        }

        /// <summary>
        /// Ad a parameterkent kuldott item-hez egy GPC_GForm inputot,
        /// aminek az uzenete a parameterek alapjan modosithato.
        /// </summary>
        public static OzGPC_GForm Admin(OzManagedItem item, string popupMessageOnOK, string jumpToUrlOnOK = "", string jumpToUrlOnCancel = "") {
            OzFormFactory_DropMsgBox factory = new OzFormFactory_DropMsgBox("", popupMessageOnOK, jumpToUrlOnOK, jumpToUrlOnCancel);
            OzGPC_GForm gpc = factory.Create(item, null, null);
            // Modify marks this as an edit form for an existing item, not one that creates a new
            // item.
            gpc.ActionType = OzGPC_GForm.OzGFormActionType.Modify;
            return gpc;
        }

        /// <summary>
        /// Letrehoz egy editort, ami egy listat, es a listabol mar meglevo itemeket korbejarva megjeleniti
        /// es modosithatova teszi az adatokat (es itemeket, ha az item ki van egesztve form attributummal).
        /// </summary>
        public static OzGPC Admin<T>() where T : OzManagedItem, new() {
            // The registered default manager for T must be an OzItemManager<T>, or this cast
            // throws InvalidCastException.
            return ((OzItemManager<T>)(object)OzDefaultItemManagerList.GetDefaultItemManager(typeof(T))).Admin();
        }

    }


}
