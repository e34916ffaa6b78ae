/*
 * Tab page with one event log tab for each named log source in a process-wide static registry.
 * Constructing the page first registers the P2P sources for the current client mode. It then
 * builds a tab for every registered source, including any added earlier through RegisterLogSource.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Icon("Page_Events_icon.svg")]
    [OzA_NiceTypeName("Chat events")]
    [OzA_Description("View your chat log messages")]
    public class Page_Chat_EventsTab : OzGPC_TabControl
    {
        /// <summary>
        /// Shared by all instances, created on the first registration and keyed by tab name.
        /// </summary>
        static Dictionary<string, OzLogSource> _logSources;

        /// <summary>
        /// The first source registered under a name wins, and later calls with the same name are
        /// ignored, so constructing the page again adds no duplicates.
        /// </summary>
        public static void RegisterLogSource(string name, OzLogSource logSource)
        {
            if (_logSources == null)
            {
                _logSources = new Dictionary<string, OzLogSource>();
            }
            lock (_logSources)
            {
                if (_logSources.ContainsKey(name) == true)
                {
                    return;
                }
                else
                {
                    _logSources.Add(name, logSource);
                }
            }
        }

        public Page_Chat_EventsTab()
            : base(TabPosition.Left, TabControlStyle.Fullpage, OzContentStoreMode.ClientSide)
        {
            setInitialCSS();

            registreLogs();

            if (_logSources != null)
            { 
                lock (_logSources)
                {
                    foreach (var ls in _logSources)
                    {
                        createEventLog(ls.Key, ls.Value);
                    }
                }
            }
        }

        /// <summary>
        /// If Page_Events throws, the tab shows a label with the error text instead, so one failing
        /// source still leaves the other tabs in place.
        /// </summary>
        void createEventLog(string pageName, OzLogSource logSource)
        {
            OzGPC pageContent;
            try
            {
                pageContent = new Page_Events(logSource);
            }
            catch (Exception e)
            {
                pageContent = new OzGPC_Label("Error while creating logviewer page " + pageName + ". " + e.Message);
            }

            OzGPC_TabItem logTabItem = new OzGPC_TabItem(pageName, pageContent);
            AddTab(logTabItem);
        }

        /// <summary>
        /// Flex display with flex 1 and stretched items lets the tab control fill the space of its
        /// parent flex container.
        /// </summary>
        void setInitialCSS()
        {
            CSS.Box.Display = BoxDisplay.Flex;
            CSS.Box.Flex = "1";
            CSS.Box.AlignItems = BoxAlignItems.Stretch;

            CSSUpdate();
        }

        /// <summary>
        /// Simple clients register three sources from OzChatClientSimple, and others register one.
        /// Both paths use the name P2P Events, so within a process whichever registers first keeps
        /// that name.
        /// </summary>
        void registreLogs()
        {
            if (OzFeatureP2P.IsSimpleClient)
            {
                registerLogSourceSafe("P2P Events", OzChatClientSimple.LogSource);
                registerLogSourceSafe("P2P Comm", OzChatClientSimple.LogSourceCom);
                registerLogSourceSafe("P2P Udp", OzChatClientSimple.LogSourceUdp);
                return;
            }

            registerLogSourceSafe("P2P Events", OzFeatureP2P.Instance.LogSource);
        }

        /// <summary>
        /// Any exception from RegisterLogSource is discarded. The arguments are evaluated before
        /// the try, so reading them is not covered.
        /// </summary>
        void registerLogSourceSafe(string name, OzLogSource logSource)
        {
            try
            {
                RegisterLogSource(name, logSource);
            }
            catch
            {
            }
        }
    }
}
