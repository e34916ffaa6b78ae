/*
 * Keeps every open terminal window in one shared static list. Start loads the persisted kernel
 * configuration, initializes features and wires the home button to open a terminal.
 * CreateTerminalForm registers each new window, and RemoveTerminal drops it and closes the
 * application once none remain. Stop closes every window still listed.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Ozeki
{
    public class Kernel : ZaltaVel
    {
        static List<TerminalForm> terminals;

        protected override void Start()
        {
            ProgramSettings.OzekiPubKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA1Leqnq84L7hZibnYINVZXly36L+v7SFr8AFFSA2cu1r708mTb5uqiZsDGyYeqQ/xa/07neRSuBTHTaVQmBuHNfP9diYuygihFS66Kg3ob7fz8rdCovFzVE3pLedCjacFFVGuS+Pt2zaco4tsjD63tAMkGhc3u9WLNUeMUb3M1xvXa/zlSzcfqUbrs78BllWdtpXDF978GCTwoCXjmFIQ3AhVNCM/vxKcViRBtLa7ck/oU0vdrdDKdy5OWHeLG8l37Ft79lwnmni4PH2TzCtshdw323OrkzQXoxocAvDegK2JuqL8jG+b/dMzNMvwvIT+jIjT2x2/GqvNIO2E2v5/6QIDAQAB";

            OzItemManager<OzConf_KernelBase> configManager = new OzItemManager<OzConf_KernelBase>();
            // Persistence is attached before Select, so the kernel settings are looked up from the
            // file-backed store.
            configManager.MakePersistent(new OzPersistenceFileConfig("Config", "Config"));
            OzProgram.Config = configManager.Select<OzConf_KernelBase>(OzConf_KernelBase.ConfigID);

            OzFeatureManager.Instance.InitializeFeatures();

            ProgramInit.Instance.SetOnHomeButtonClickedAction(OpenTerminalForm);
            ProgramInit.Instance.ShowHomeButton("Open terminal");
        }

        protected override void Stop()
        {
            if(terminals == null)
                return;

            lock(terminals)
            {
                // Loops over an array copy so the loop still works if closing a form removes it
                // from the list.
                if(terminals != null)
                    foreach(TerminalForm form in terminals.ToArray())
                        form.Close();
            }
        }

        public static void OpenTerminalForm()
        {
            CreateTerminalForm().Show();
        }

        public static Form CreateTerminalForm()
        {
            // The list is created on the first call, so Stop returns early when no terminal was
            // ever made.
            if(terminals == null)
                terminals = new List<TerminalForm>();

            lock(terminals)
            {
                TerminalForm terminal = new TerminalForm();
                terminals.Add(terminal);
                return terminal;
            }
        }

        public static void RemoveTerminal(TerminalForm form)
        {
            lock(terminals)
            {
                try
                {
                    terminals.Remove(form);
                    // Removing the last terminal closes the whole application; any exception
                    // thrown here is swallowed.
                    if(terminals.Count == 0)
                        StartApplication.Instance.Close();
                }
                catch { }
            }
        }
    }
}
