// Stand-in for the absent media SDK: reads an H.264 sequence parameter set (profile, level, picture
// size and frame rate) from a NAL unit.
using System;
using System.IO;

namespace Ozeki.Common
{
    public class H264Sps
    {
        public uint ProfileIdc { get; private set; }
        public uint LevelIdc { get; private set; }
        public uint Width { get; private set; } = 1;
        public uint Height { get; private set; } = 1;
        public double FrameRate { get; private set; }

        /// <summary>True when the NAL unit (after an optional start code) is a sequence parameter set (type 7).</summary>
        public static bool NaluIsSps(byte[] data)
        {
            int start = PayloadStart(data);
            return start < data.Length && (data[start] & 0x1f) == 7;
        }

        public H264Sps(byte[] data)
        {
            int start = PayloadStart(data) + 1;
            // Emulation prevention: 00 00 03 loses the 03.
            var rbsp = new MemoryStream();
            int zeros = 0;
            for (int i = start; i < data.Length; i++)
            {
                if (zeros >= 2 && data[i] == 3) { zeros = 0; continue; }
                zeros = data[i] == 0 ? zeros + 1 : 0;
                rbsp.WriteByte(data[i]);
            }
            rbsp.Position = 0;
            var r = new BitReader(rbsp, true);
            ProfileIdc = r.ReadUnsignedBits(8);
            r.ReadUnsignedBits(8);
            LevelIdc = r.ReadUnsignedBits(8);
            r.ReadUnsignedGolomb();
            uint chromaFormat = 1;
            if (ProfileIdc == 100 || ProfileIdc == 110 || ProfileIdc == 122 || ProfileIdc == 244 || ProfileIdc == 44 ||
                ProfileIdc == 83 || ProfileIdc == 86 || ProfileIdc == 118 || ProfileIdc == 128)
            {
                chromaFormat = r.ReadUnsignedGolomb();
                if (chromaFormat == 3)
                    r.ReadUnsignedBits(1);
                r.ReadUnsignedGolomb();
                r.ReadUnsignedGolomb();
                r.ReadUnsignedBits(1);
                if (r.ReadUnsignedBits(1) == 1)
                {
                    for (int i = 0; i < (chromaFormat != 3 ? 8 : 12); i++)
                    {
                        if (r.ReadUnsignedBits(1) == 1)
                            SkipScalingList(r, i < 6 ? 16 : 64);
                    }
                }
            }
            r.ReadUnsignedGolomb();
            uint pocType = r.ReadUnsignedGolomb();
            if (pocType == 0)
                r.ReadUnsignedGolomb();
            else if (pocType == 1)
            {
                r.ReadUnsignedBits(1);
                r.ReadSignedGolomb();
                r.ReadSignedGolomb();
                uint cycle = r.ReadUnsignedGolomb();
                for (uint i = 0; i < cycle; i++)
                    r.ReadSignedGolomb();
            }
            r.ReadUnsignedGolomb();
            r.ReadUnsignedBits(1);
            uint widthMbs = r.ReadUnsignedGolomb() + 1;
            uint heightMapUnits = r.ReadUnsignedGolomb() + 1;
            uint frameMbsOnly = r.ReadUnsignedBits(1);
            if (frameMbsOnly == 0)
                r.ReadUnsignedBits(1);
            r.ReadUnsignedBits(1);
            uint cropLeft = 0, cropRight = 0, cropTop = 0, cropBottom = 0;
            if (r.ReadUnsignedBits(1) == 1)
            {
                cropLeft = r.ReadUnsignedGolomb();
                cropRight = r.ReadUnsignedGolomb();
                cropTop = r.ReadUnsignedGolomb();
                cropBottom = r.ReadUnsignedGolomb();
            }
            uint cropUnitX = chromaFormat == 0 || chromaFormat == 3 ? 1u : 2u;
            uint cropUnitY = (chromaFormat == 1 ? 2u : 1u) * (2 - frameMbsOnly);
            Width = widthMbs * 16 - cropUnitX * (cropLeft + cropRight);
            Height = (2 - frameMbsOnly) * heightMapUnits * 16 - cropUnitY * (cropTop + cropBottom);

            // VUI: the timing information gives the frame rate.
            if (r.ReadUnsignedBits(1) == 1)
            {
                if (r.ReadUnsignedBits(1) == 1 && r.ReadUnsignedBits(8) == 255)
                    r.ReadUnsignedBits(32);
                if (r.ReadUnsignedBits(1) == 1)
                    r.ReadUnsignedBits(1);
                if (r.ReadUnsignedBits(1) == 1)
                {
                    r.ReadUnsignedBits(4);
                    if (r.ReadUnsignedBits(1) == 1)
                        r.ReadUnsignedBits(24);
                }
                if (r.ReadUnsignedBits(1) == 1)
                {
                    r.ReadUnsignedGolomb();
                    r.ReadUnsignedGolomb();
                }
                if (r.ReadUnsignedBits(1) == 1)
                {
                    uint unitsInTick = r.ReadUnsignedBits(32);
                    uint timeScale = r.ReadUnsignedBits(32);
                    if (unitsInTick != 0)
                        FrameRate = timeScale / (2.0 * unitsInTick);
                }
            }
        }

        private static int PayloadStart(byte[] data)
        {
            if (data.Length >= 4 && data[0] == 0 && data[1] == 0 && data[2] == 0 && data[3] == 1)
                return 4;
            if (data.Length >= 3 && data[0] == 0 && data[1] == 0 && data[2] == 1)
                return 3;
            return 0;
        }

        private static void SkipScalingList(BitReader r, int size)
        {
            int last = 8, next = 8;
            for (int j = 0; j < size; j++)
            {
                if (next != 0)
                    next = (last + r.ReadSignedGolomb() + 256) % 256;
                last = next == 0 ? last : next;
            }
        }

        public override bool Equals(object obj)
        {
            return obj is H264Sps other && ProfileIdc == other.ProfileIdc && LevelIdc == other.LevelIdc &&
                   Width == other.Width && Height == other.Height && FrameRate == other.FrameRate;
        }

        public override int GetHashCode() => HashCode.Combine(ProfileIdc, LevelIdc, Width, Height, FrameRate);
    }
}
