/*
 * Supplies fixed labeling text for the Terminal app: brand, product name, contact fields and a
 * product description. AppType ties this labeling to OzAppTerminal. One shared instance is created
 * lazily through Instance, and the private constructor leaves that property as the only way to get
 * it. OzAppTerminal passes this instance to its About page.
 */
using System;

namespace Ozeki
{
    public class OzAppLabeling_Terminal : OzAppLabeling
    {
        #region SINGLETON

        private static readonly object _sync = new object();
        private static OzAppLabeling_Terminal _instance = null;

        public static OzAppLabeling_Terminal Instance
        {
            get
            {
                // The null check runs once without the lock for the common case and again inside
                // it, so threads racing on first use still create only one object.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppLabeling_Terminal();
                        }
                    }
                }

                return _instance;
            }
        }
        #endregion

        #region PROPERTIES
        public override string BrandName { get { return "OZEKI"; } }
        public override string ProductName { get { return "Terminal"; } }
        public override Type AppType { get { return typeof(OzAppTerminal); } }
        public override string Website { get { return "www.vendor.example"; } }
        public override string Email { get { return "info@vendor.example"; } }

        public override string ProductDescription
        {
            get 
            {
                return "This simple terminal app, allows you to talk with devices over a serial port. You can use a phyiscal serial port, or you can connecto to ports created by driver software. For example USB to serial or USB to RS485 converters. The software allows you tosend cotent in ASCII or you can use the HEX switches to send binary data encoded as a HEX string.";
            }
        }
        #endregion



        #region CONSTRUCTOR
        private OzAppLabeling_Terminal() 
            : base() 
        {

        }
        #endregion

    }
}
