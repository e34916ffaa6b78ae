/*
 * Eight file layouts valued 0 to 7; Simple is the default.
 */
using System.Collections.Generic;

namespace CyvaRix.Config.Types
{
    public enum FileFormat
    {
        Simple,
        Verbose,
        List,
        Csv,
        Xml,
        Sap,
        Atf,
        Kal
    }
}
