/*
 * Cuts a byte buffer into fixed-size frames, and joins a list of buffers back into one, copying
 * the bytes in order both ways.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Media
{
    internal static class ArrayUtil
    {
        public static List<byte[]> Split(byte[] array, int frameSize)
        {
            List<byte[]> frameList = new List<byte[]>();
            // Only whole frames are taken. For example, 10 bytes with a frameSize of 4 give two
            // frames, and the last 2 bytes are dropped.
            for (int i = 0; i <= array.Length - frameSize; i += frameSize)
            {
                byte[] frameArray = new byte[frameSize];
                Array.Copy(array, i, frameArray, 0, frameSize);
                frameList.Add(frameArray);
            }

            return frameList;
        }

        public static byte[] Aggregate(List<byte[]> arrays)
        {
            var result = new byte[arrays.Sum(bytese => bytese.Length)];
            int offset = 0;
            foreach (var array in arrays)
            {
                Array.Copy(array, 0, result, offset, array.Length);
                offset += array.Length;
            }

            return result;
        }
    }
}
