/*
 * Serializable entry for a part update that can be installed, recording its version and the Url of
 * the store client that offers it. Its Install property feeds the list's Install button column,
 * and NamePlusVersion is the name that button sends to the store client.
 */
using Ozeki.Base;

using Ozeki.Common;

using System;



using System.Runtime.Serialization;


using Ozeki.Db;

using Ozeki.Ext.Business.Sales;

using Ozeki.LockedSQL.Shared;


using System.Collections.Concurrent;



using System.Linq.Expressions;

namespace Ozeki
{
    [OzA_NiceTypeName("Available update", ShortName = "Update")]
    [OzA_Icon("layers-image.svg")]
    [OzA_Description("Parts updates install new features and fix bugs.")]
    [DataContract(Name = "OzPartAvailableUpdate", Namespace = "Ozeki")]
    public class OzPartAvailableUpdate : OzManagedItemWithVisibleName
    {
        [DataMember]
        [OzA_List("Version")]
        public string Version { get; set; }
        [DataMember]
        public string StoreClientUrl;

        /// <summary>
        /// Returns the item itself so the button column is built with this update.
        /// </summary>
        [OzA_List("ButtonInstall", Label = "Install", Type = typeof(OzGPC_ButtonUpdatePartInstall), Order = 800)]
        public OzPartAvailableUpdate Install => this;

        /// <summary>
        /// Name Foo with Version 1.0 gives Foo v1.0.
        /// </summary>
        public string NamePlusVersion => Name + " v" + Version;

        public OzPartAvailableUpdate()
        {
        }
    }
}
