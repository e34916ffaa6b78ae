/*
 * Supplies fixed branding texts for the Control Panel app as a lazily created singleton, which
 * OzAppControlPanel.DefaultLabel returns; AppType links the labeling back to that app class.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The explicit data contract name and namespace keep the serialized type identity fixed even
    /// if the class is renamed or moved.
    /// </summary>
    [DataContract(Name = "OzAppLabeling_ControlPanel", Namespace = "Ozeki")]
    public class OzAppLabeling_ControlPanel : OzAppLabeling
    {
        private static OzAppLabeling_ControlPanel _instance;
        private static readonly object _sync = new object();

        public override string BrandName
        {
            get
            {
                return string.Empty;
            }
        }

        public override string ProductName
        {
            get
            {
                return "Control Panel";
            }
        }

        public override Type AppType
        {
            get
            {
                return typeof (OzAppControlPanel);
            }
        }

        public override string Website
        {
            get
            {
                return "www.vendor.example";
            }
        }

        public override string Email
        {
            get
            {
                return "info@vendor.example";
            }
        }

        public override string ProductDescription
        {
            get
            {
                // The literal contains a line break followed by the source indentation spaces, and
                // both become part of the description text.
                return "The control panel allows you to take control of the shared hardware and software resources in your system. \r\n                        It offers real time information, and provides various configuration options";
            }
        }

        public override string Icon
        {
            get
            {
                return "napoleon_redchest.svg";
            }
        }

        /// <summary>
        /// Uses the same double-checked locking as the app singleton: only the first caller that
        /// finds no instance creates one, under _sync.
        /// </summary>
        public static OzAppLabeling_ControlPanel Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppLabeling_ControlPanel();
                        }
                    }
                }

                return _instance;
            }
        }
    }
}
