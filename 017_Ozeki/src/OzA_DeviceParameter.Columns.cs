/*
 * Base row for device-parameter tables with four string columns whose OzA_NiceTypeName attributes
 * supply the headers; the Value property is headed "Range".
 */
namespace Ozeki
{
    using System;
    using Ozeki;

    public class OzA_DeviceParameter : OzA_TableRow
    {
        #region Public interface

        [OzA_NiceTypeName("Parameter")]
        public string Parameter { get; set; }

        [OzA_NiceTypeName("Type")]
        public string Type { get; set; }

        [OzA_NiceTypeName("Range")]
        public string Value { get; set; }

        [OzA_NiceTypeName("Functionality")]
        public string Functionality { get; set; }

        #endregion
    }
}
