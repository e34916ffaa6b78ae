/*
 * A page component that delegates rendering, ajax updates, websocket registration and client
 * actions to an admin view built by the item manager for the chosen admin type, which is
 * grid-with-form by default.
 */
using Ozeki;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Ozeki
{
    public class OzGPC_ItemManager<T> : OzGPC where T : OzManagedItem, new()
    {
        protected OzAdminType AdminType;
        protected OzItemManager<T> ItemManager;
        public OzGPC_GWF<T> GWF { get; set; }

        public OzGPC_ItemManager(OzItemManager<T> itemManager) : this(itemManager, OzAdminType.GridWithForm)
        {
            
        }

        public OzGPC_ItemManager(OzItemManager<T> itemManager, OzAdminType type)
        {
            AdminType = type;
            ItemManager = itemManager;
            // Init runs before the admin view is built, so subclasses can prepare state the
            // manager's Admin call uses.
            Init();
            GWF = (OzGPC_GWF<T>)ItemManager.Admin(AdminType);
            _initialized = true;
        }

        /// <summary>
        /// Set in the constructor, so Index rebuilds the view only if the flag is cleared
        /// elsewhere.
        /// </summary>
        bool _initialized = false;
        
        protected virtual void Init()
        {
        }

        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            // Locks the instance so concurrent requests cannot build the view twice.
            lock (this)
            {
                if (!_initialized)
                {
                    _initialized = true;
                    GWF = (OzGPC_GWF<T>)ItemManager.Admin(AdminType);
                }
                return GWF.Index(r);
            }
        }

        /// <summary>
        /// These calls go to the admin view the constructor built.
        /// </summary>
        public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams r)
        {
            return GWF.IndexAjax_UpdateRequestedByID(r);
        }

        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            GWF.IndexAjax_UpdateIfNecessary(request);
        }

        public override void RegisterInSitemapForWebsocket(OzHttpRequestParamsBase r)
        {
            GWF.RegisterInSitemapForWebsocket(r);
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            GWF.OnClientActionReceived(request);
        }

        /// <summary>
        /// Double-checked under SYNC; the owned admin view is disposed and cleared.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                if (GWF != null)
                {
                    GWF.Dispose();
                    GWF = null;
                }
                base.Dispose();
            }
        }
    }
}
