using System;
using System.Collections.Generic;
using System.Timers;

namespace Ozeki
{
    /// <summary>
    /// Navigation page whose entries are refreshed on every Elapsed event of the shared
    /// OzSystemInformationManager.Timer.
    /// </summary>
    public class Page_SystemInformation_Base : OzGPC_NavigationPanel
    {
        #region Members
        /// <summary>
        /// Stores performance entries that can be added to the page
        /// </summary>
        protected List<OzGPC_PerformanceEntry> _performanceIcons;
        #endregion

        #region Overrides
        protected override List<OzHtmlHead> HeadElements()
        {
            var elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("SystemInformation.css"));
            return elements;
        }
        #endregion

        #region Ctor
        /// <summary>
        /// Constructor of the <see cref="Page_SystemInformation_Base"/> class.
        /// </summary>
        public Page_SystemInformation_Base() : base(OzContentStoreMode.ClientSide)
        {
            _performanceIcons = new List<OzGPC_PerformanceEntry>();
            // The shared timer's event holds a reference to this page until disposeTimer runs.
            // Dispose must therefore run, or the page stays alive and keeps updating.
            createTimer();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Adds performance entry to the page.
        /// </summary>
        /// <param name="entry">OzGPC_PerformanceEntry to add</param>
        /// <param name="updateEnable"> Sets if the entry's data should be updated, if true on each call to the Timer's Elapsed event</param>
        protected void AddPerformanceEntry(OzGPC_PerformanceEntry entry, bool updateEnable = true)
        {
            entry.UpdateEnable = updateEnable;
            AddNode(entry, entry.Content);
            _performanceIcons.Add(entry);
        }
        #endregion

        #region Public dispose methods
        /// <summary>
        /// Dispose the page data, e.g.: detach the timer's event, and dispose the performance icons
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // The handler is detached before the entries are disposed, so later Elapsed events no
            // longer reach this page.
            disposeTimer();
            disposePerformanceIcons();

            base.Dispose();
        }
        #endregion

        #region Private dispose methods
        /// <summary>
        /// Disposes all performance icons
        /// </summary>
        private void disposePerformanceIcons()
        {
            if (_performanceIcons == null)
            {
                return;
            }
            foreach (OzGPC_PerformanceEntry entry in _performanceIcons)
            {
                if (entry == null)
                {
                    continue;
                }
                entry.Dispose();
            }
            _performanceIcons.Clear();
            _performanceIcons = null;
        }
        #endregion

        #region Private Methods (Timer - update)
        /// <summary>
        /// Attaches "CallOnUpdate" to the timer's Elapsed event
        /// </summary>
        public void createTimer()
        {
            // With no timer at construction, nothing is attached later and the entries never
            // refresh on a timer.
            if (OzSystemInformationManager.Timer != null)
            {
                OzSystemInformationManager.Timer.Elapsed += CallOnUpdate;
            }
        }

        /// <summary>
        /// Detaches "CallOnUpdate" from the timer's Elapsed event.
        /// </summary>
        public void disposeTimer()
        {
            if (OzSystemInformationManager.Timer != null)
            {
                OzSystemInformationManager.Timer.Elapsed -= CallOnUpdate;
            }
        }

        /// <summary>
        /// Invoked when the timer elapses, and loops on performance entries and calls their Update() method, thereby updating the data and the GPC
        /// </summary>
        /// <param name="sender">Sender calling this method.</param>
        /// <param name="e">EventArguments</param>
        private void CallOnUpdate(object sender, EventArgs e)
        {
            // Null once Dispose has run; an Elapsed callback arriving after that returns without
            // updating.
            if (_performanceIcons == null)
            {
                return;
            }
            foreach (OzGPC_PerformanceEntry entry in _performanceIcons)
            {
                entry.Update(true);
            }
        }
        #endregion
    }
}
