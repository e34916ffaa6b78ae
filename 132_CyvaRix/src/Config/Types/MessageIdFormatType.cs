/*
 * Hex, Int or Guid valued 0 to 2; Hex is the default.
 */
using System;

namespace CyvaRix.Config.Types
{
    public enum MessageIdFormatType
    {
        Hex,
        Int,
        Guid
    }
}
