/*
 * Holds a flags value and color entries; VideoFormat keeps one only for RGB32Indexed.
 */
using System;

namespace Ozeki.Media
{
    public class OzColorPalette
    {
        public int Flags { get; set; }
        public OzColor[] Entries { get; set; }
    }
}
