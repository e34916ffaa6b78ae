/*
 * Keeps the SMS wall's background images as a lazily created singleton item manager. Construction
 * registers it as the default manager for OzBackground, enforces unique names, ties its storage to
 * the SMS wall app and then protects each held background whose name is one of the built-in names
 * in _defaults. CreateDefaultEntries builds the built-in backgrounds from that same name list, so
 * the names it creates and the names the protection check looks for stay matched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ozeki
{
    public class OzBackgroundManager : OzItemManager<OzBackground>
    {
        static OzBackgroundManager _instance;
        public static OzBackgroundManager Instance
        {
            get
            {
                // _sync gets its value from a static field initializer, so it is set before this
                // getter first runs even though it is declared further down.
                if (_instance == null)//double chech locking pattern
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzBackgroundManager();
                        }
                    }
                }
                return _instance;
            }
        }
        readonly IList<string> _defaults = new ReadOnlyCollection<string>(new List<string>
        {
            "Default blue flow",
            "Default green",
            "Default orange flow",
            "Default orange",
            "Default red",
            "Default red flow",
            "Default yellow sunflower"
        });
        OzBackgroundManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzBackground), this);
            AddConstraint_UniqueName();
            MakePersistent(OzAppSMSWall.Instance);
            SetProtectedBackgrounds();
        }

        /// <summary>
        /// Names come from _defaults by index, so reordering either list changes which image file
        /// each built-in name points to.
        /// </summary>
        public override List<OzBackground> CreateDefaultEntries()
        {
            var backgrounds = new List<OzBackground> {
                new OzBackground(_defaults[0], "smswall_blue_glowing_flow.png"),
                new OzBackground(_defaults[1], "smswall_green_glow.png" ),
                new OzBackground(_defaults[2], "smswall_orange_flow.png" ),
                new OzBackground(_defaults[3], "smswall_orange_glow.png"),
                new OzBackground(_defaults[4], "smswall_red_design.png"),
                new OzBackground(_defaults[5], "smswall_red_flow.png"),
                new OzBackground(_defaults[6], "smswall_yellow_sunflower.png")
            };
            backgrounds.ForEach(x => MasterUpdate(x, false));
            return backgrounds;
        }
        private void SetProtectedBackgrounds()
        {
            var backgrounds = Select();
            var items = backgrounds.Where(x => x is OzBackground).Query();
            foreach (OzBackground item in items)
            {
                // Only names found in _defaults qualify, and IDs already in ProtectedItems are
                // skipped so no background is added twice.
                if (_defaults.Contains(item.Name) && !ConstraintProtectedItems.ProtectedItems.ContainsKey(item.ID))
                {
                    AddProtectedItem(item);
                }
            }
        }

        private static readonly object _sync = new object();
   
    }
}
