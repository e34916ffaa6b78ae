namespace Ozeki
{
    /// <summary>
    /// The CRC of a Modbus RTU frame: CRC-16 (polynomial 0xA001 reflected, start 0xFFFF), low byte
    /// first as it goes on the line.
    /// </summary>
    public static class OzCheckSumCRC16
    {
        public static byte[] ComputeCrc(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 1) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc >>= 1;
                }
            }
            return new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
        }
    }

    /// <summary>
    /// The LRC of a Modbus ASCII frame: the two's complement of the byte sum.
    /// </summary>
    public static class OzCheckSumLrc
    {
        public static byte ComputeLrc(byte[] data)
        {
            byte sum = 0;
            foreach (byte b in data)
                sum = (byte)(sum + b);
            return (byte)(-sum);
        }
    }
}
