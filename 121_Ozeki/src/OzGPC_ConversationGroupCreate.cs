/*
 * Chat group creation page section laid out as a centred column at most 280px wide. On each IndexB
 * request it looks up the chat account and rebuilds its children as a header, the group creation
 * form, a gradient divider and a Back button, or as a single error label when no account is found.
 */
using System;

namespace Ozeki
{
    public class OzGPC_ConversationGroupCreate : OzGPC_List
    {        
        /// <summary>
        /// When set, the account name comes from a persistent session value keyed with this postfix
        /// instead of the account manager's request-based lookup.
        /// </summary>
        private readonly string _sessionVarPostfix;
        private OzChatAccount _account;
        public OzGPC_ConversationGroupCreate(string sessionVarPostfix) : this()
        {
            _sessionVarPostfix = sessionVarPostfix;
        }
        
        public OzGPC_ConversationGroupCreate()
        {
            ItemDistance = "0";
            CSS.Box.Width = "100%";
            CSS.Box.MaxWidth = "280px";
            CSS.Box.Height = "100%";
            CSS.Box.Margin = "0 auto";
            CSS.Box.Padding = "10px 0";
            CSSUpdate();            
        }

        private void loadContent(OzChatAccount me)
        {
            Add(createHeader());
            Add(createGroupCreateForm(me));
            Add(createHR());
            Add(createBackBtn());
        }

        private OzGPC createHeader()
        {
            OzGPC container = new OzGPC_Label("Create group");
            container.CSS.Text.FontSize = "32px";
            container.CSS.Box.MarginLeft = "auto";
            container.CSS.Box.MarginRight = "auto";
            container.CSSUpdate();
            return container;
        }

        private OzGPC createGroupCreateForm(OzChatAccount me)
        {
            OzGPC container = new OzGPC_ChatClientGroupCreate(me);
            container.CSS.Box.Flex = "1";
            container.CSSUpdate();
            return container;
        }

        private OzGPC createHR()
        {
            OzGPC_HR hr = new OzGPC_HR("210px", "1px");
            hr.CSS.BuildCSSFromString("background-image: linear-gradient(to right, #ccc, #333, #ccc); border: 0; margin-top:15px;");
            return hr;
        }

        private OzGPC createBackBtn()
        {
            OzGPC backBtn = new OzGPC_Button("Back");
            backBtn.AddClass("OzGrayControlButton OzControlButton");
            backBtn.CSS.Box.MarginLeft = "auto";
            backBtn.CSS.Box.MarginRight = "auto";
            backBtn.CSSUpdate();
            // Back only navigates the browser history.
            backBtn.JS.Script.OnClick.Function.Custom = "window.history.back();";
            backBtn.JS.Script.OnClick.Function.SendDefault = false;
            return backBtn;
        }

        /// <summary>
        /// Children are cleared and rebuilt on every request, so they match the account found for
        /// that request; base.IndexB runs only when an account was found.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            OzChatAccount ca;
            bool loaded = tryFindChatAccount(r, out ca);

            if (!loaded)
            {
                _account = null;
                Clear(true);
                Add(new OzGPC_Label("Could not find chat account."));
                return;
            }
            _account = ca;
            Clear(true);
            loadContent(ca);
            base.IndexB(r);
        }

        private bool tryFindChatAccount(OzHttpRequestParams reqParams, out OzChatAccount account)
        {
            account = null;
            if (_sessionVarPostfix == null)
            {
                return OzChatAccountManager.Instance.FindChatAccount(reqParams, out account);
            }

            // E.g. the postfix "Main" gives the key "LoginForm_Main_ChatAccount".
            string chatAccSV = "LoginForm_" + _sessionVarPostfix + "_ChatAccount";
            string chatAccName;
            if(!reqParams.Session.TryGetPersistentSessionData(chatAccSV, out chatAccName))
            {
                return false;
            }

            // Names starting with guest@localhost, in any letter case, are refused.
            if (chatAccName.ToLowerInvariant().StartsWith("guest@localhost"))
            {
                return false;
            }

            return OzChatAccountManager.Instance.TryFindChatAccount(chatAccName, out account);
        }
    }
}
