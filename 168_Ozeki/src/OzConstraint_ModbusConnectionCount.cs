/*
 * Limits how many Modbus connections the connection manager accepts. Add lets items that are not
 * Modbus connections through and checks Modbus ones against MaxModbusConnectionCount, which
 * UpdateLimitations copies from the limit inspector. ToString gives the refusal message, and
 * Instance shares one object.
 */
using System;

namespace Ozeki
{

    public class OzConstraint_ModbusConnectionCount : OzConstraint<OzC>
    {

        /// <summary>
        /// Stays zero, meaning no limit, until UpdateLimitations runs.
        /// </summary>
        public int MaxModbusConnectionCount;
        private static readonly object _sync = new object();
        private static OzConstraint_ModbusConnectionCount _instance;

        public override bool Add(OzC item)
        {
            if (item is OzC_ModbusConn)
                return CanInstallModbusC();

            return true;
        }

        public bool CanInstallModbusC()
        {
            if (MaxModbusConnectionCount == 0) //unlimited
                return true;

            // Counts every Modbus connection the manager holds. With a limit of 4, three existing
            // connections give 4 > 3 and allow the add, while four give 4 > 4 and refuse it.
            int counter = ItemManager.Select()
                .Count(x => x is OzC_ModbusConn);

            return MaxModbusConnectionCount > counter;
        }

        public void UpdateLimitations()
        {
            MaxModbusConnectionCount = OzModbusLimitInspector.MaxModbusLineCount;
        }

        public override string ToString()
        {
            return "You have reached the maximum number of Modbus connections for your license. visit <a href=\"https://gateway-licensing.example\" target=\"_blank\">gateway-licensing.example</a> to upgrade your license to support more connections.";
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// check stops two threads from each creating one.
        /// </summary>
        public static OzConstraint_ModbusConnectionCount Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzConstraint_ModbusConnectionCount();
                    return _instance;
                }
            }
        }

        protected OzConstraint_ModbusConnectionCount()
        { }
    }
}
