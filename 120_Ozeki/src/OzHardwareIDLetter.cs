namespace Ozeki
{
    /// <summary>
    /// Letter code of a hardware component in the hardware ID; the enum name itself is the letter
    /// written into the ID.
    /// </summary>
    public enum OzHardwareIDLetter : byte
    {
        /// <summary>Motherboard</summary>
        A,
        /// <summary>Kernel origin time</summary>
        D,
        /// <summary>Volume serial number</summary>
        K,
        /// <summary>Network adapter</summary>
        M,
        /// <summary>Operating system</summary>
        O,
        /// <summary>Processor</summary>
        P,
        /// <summary>Memory</summary>
        R,
        /// <summary>Mass storage</summary>
        T,
        /// <summary>Video card</summary>
        V,
        /// <summary>Ethernet MAC address</summary>
        Y
    }
}
