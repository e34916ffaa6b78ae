/*
 * Diagnostic page for inspecting memory in a text area. The snapshot button fills it with live
 * object counts per type from OzMemoryManager. The analyze button fills it with details for the
 * class named in the text box. The collect button forces a garbage collection. The handlers run as
 * AJAX callbacks and call Refresh so the new text reaches the browser.
 */
using System;
using Ozeki.Ozbase.Essence;
using Ozeki.UI;
using Ozeki.Ozbase.GPC;

using GC = System.GC;

namespace Ozeki
{
    [OzA_Icon(ResIconSource.OzIcon_tech_support_028_camera)]
    [OzA_NiceTypeName("Memory")]
    [OzA_Description("View memory usage")] 
    public class Page_Memory : OzGPC_List
    {
        /// <summary>
        /// Its Value is read when Analyze is clicked and is passed to OzMemoryManager exactly as
        /// typed.
        /// </summary>
        private OzGPC_TextBox _className;
        /// <summary>
        /// Shared output area that each snapshot or analysis overwrites.
        /// </summary>
        private OzGPC_TextArea _memoryProfile;

        public Page_Memory()
        {
            Add<OzGPC_SectionTitle>(new OzGPC_SectionTitle("Ozeki Memory Profile"));
            Add(createButtonList());
            _memoryProfile = new OzGPC_TextArea();
            _memoryProfile.CSS.Box.Width = styleValue.HundredPercent;
            _memoryProfile.CSS.Box.Height = styleValue.HundredPercent;
            _memoryProfile.CSSUpdate();
            Add<OzGPC_TextArea>(_memoryProfile);
        }

        private OzGPC createButtonList()
        {
            var list = new OzGPC_List();
            list.Orientation = OzListItemType.Horizontal;
            list.ItemDistance = "10px";

            var btnSnapshot = new OzGPC_Button("Take memory snapshot");
            btnSnapshot.Class = "OzBlueControlButton OzControlButton";
            // Handlers are attached through JS.OnClick, so each click is handled on the server as
            // an AJAX update.
            btnSnapshot.JS.OnClick += clickTakeSnapshot;
            list.Add<OzGPC_Button>(btnSnapshot);

            var btnGarbageCollector = new OzGPC_Button("Collect garbage");
            btnGarbageCollector.Class = "OzOrangeControlButton OzControlButton";
            btnGarbageCollector.JS.OnClick += clickCollectGarbage;
            list.Add<OzGPC_Button>(btnGarbageCollector);

            _className = new OzGPC_TextBox();
            list.Add<OzGPC_Label>(new OzGPC_Label("Class name:"));
            list.Add<OzGPC_TextBox>(_className);

            var btnAnalyze = new OzGPC_Button("Analyze");
            btnAnalyze.Class = "OzOrangeControlButton OzControlButton";
            btnAnalyze.JS.OnClick += clickAnalyze;
            list.Add<OzGPC_Button>(btnAnalyze);
            
            return list;
        }

        private void clickTakeSnapshot(object sender, OzAjaxUpdateArgs e)
        {
            var profile = OzMemoryManager.GetLiveObjectCountByType();
            // Replaces any earlier output, whether it came from a snapshot or an analysis.
            _memoryProfile.Value = profile;
            _memoryProfile.Refresh();
        }

        private void clickCollectGarbage(object sender, OzAjaxUpdateArgs e)
        {
            // WaitForPendingFinalizers blocks until the finalizers queued by this collection have
            // run; the text area is not updated, so take a new snapshot to see the effect.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void clickAnalyze(object sender, OzAjaxUpdateArgs e)
        {
            var strClass = _className.Value;
            var info = OzMemoryManager.GetLiveObjectDetails(strClass);
            _memoryProfile.Value = info;
            _memoryProfile.Refresh();
        }
    }
}
