/*
 * Supplies fixed branding values for the Modbus gateway application by overriding the
 * OzAppLabeling members, and exposes one shared, lazily created instance. The version string is
 * built on first read from the master version and then cached. Because the constructor is private,
 * Instance is the only way to get an object.
 */
namespace Ozeki
{
    using System;

    /// <summary>
    /// Application labeling information for the OZEKI Modbus Gateway. 
    /// </summary>
    public class FenreRaLabeling_ModbusGw : OzAppLabeling
    {
        public override string BrandName => "OZEKI";

        public override string ProductName => "Modbus Gateway";

        public override Type AppType => typeof(OzAppModbusGw);

        /// <summary>
        /// Holds the formatted version; it stays null until Version is first read.
        /// </summary>
        private string _version;
        public override string Version
        {
            get
            {
                if (_version != null)
                {
                    return _version;
                }

                // Computed only once, so a later change to MasterVersion is not seen by later
                // reads.
                _version = OzFeatureMyComputer.MasterVersion.ToString(3);
                return _version;
            }
        }

        public override string Website => "www.modbusgw.example";

        public override string Email => "info@modbusgw.example";

        /// <summary>
        /// The line breaks and leading spaces are part of the returned text.
        /// </summary>
        public override string ProductDescription => "Various types of device control can be implementd using modbus accross multiple platforms,\r\n"
            + "                    applications, and devices to make it easier to connect internal and external systems. Deliver robust, \r\n"
            + "                    integrated business intelligence solutions\r\n"
            + "                    that help drive informed business decisions and increase productivity across your entire organization. \r\n"
            + "                    Control costs without sacrificing performance,\r\n"
            + "                    availability, or scalability. Your Ozeki Modbus Gateway can deliver in three key areas: \r\n"
            + "                    data acquisition from modbus sensors, device control, and automation.";

        public override string Icon => "ModbusLogo_TypeIcon.svg";

        private static readonly object _sync = new object();
        private static FenreRaLabeling_ModbusGw _instance;

        public static FenreRaLabeling_ModbusGw Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists, and the inner check
                // stops two threads that both saw null from each creating one.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new FenreRaLabeling_ModbusGw();
                        }
                    }
                }

                return _instance;
            }
        }

        private FenreRaLabeling_ModbusGw()
        {
        }
    }
}
