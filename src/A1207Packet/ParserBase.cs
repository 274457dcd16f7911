/*
 * Slices packet bytes into typed values, each parser reading the span set by its StartPosition and
 * Length. EndPosition is derived, so setting StartPosition and Length before Parse is all a parser
 * needs. The 10-bit parser unpacks densely packed signed samples: every five 16-bit words hold
 * eight values.
 */
using System;
using System.Linq;

namespace A1207Packet
{
    public abstract class ParserBase
    {
        /// <summary>
        /// Copies the half-open range from..to, so to is excluded; GetSub(bytes, 6, 10) returns
        /// four bytes.
        /// </summary>
        protected byte[] GetSub(byte[] bytes, int from, int to)
        {
            int length = to - from;
            byte[] bytesSub = new byte[length];
            Buffer.BlockCopy(bytes, from, bytesSub, 0, length);
            return bytesSub;
        }
    }

    public abstract class PacketPartParser : ParserBase
    {
        public int Length { set; get; }
        public int EndPosition { get { return StartPosition + Length; } }
        public int StartPosition { set; get; }
    }

    public class StartFlagParser : PacketPartParser
    {
        public byte[] Parse(byte[] packet)
        {
            return GetSub(packet, StartPosition, EndPosition);
        }
    }

    public class PacketSizeParser : PacketPartParser
    {
        public Int16 Parse(byte[] packet)
        {
            // Reads only the two bytes at StartPosition, in the platform's byte order; Length does
            // not affect the result.
            return BitConverter.ToInt16(packet, StartPosition);
        }
    }

    public class Vector10BitParser : PacketPartParser
    {
        public short[] Parse(Byte[] bytes)
        {
            // Byte count of the packed data; each group of eight samples uses 10 bytes, so 20
            // bytes give 16 samples.
            var size = EndPosition - StartPosition;
            short[] source = new short[size / 2];

            // BlockCopy moves raw bytes into the short array, so each word takes the platform's
            // byte order before the bit fields are split.
            Buffer.BlockCopy(bytes, StartPosition, source, 0, size);

            var targetSize = ((size / 2) * 16) / 10;
            var target = new Int16[targetSize];

            // Each pass turns five words (s) into eight outputs (i); the bit fields are taken from
            // the most significant bits of the first word downward, running across word
            // boundaries.
            for (int i = 0, s = 0; i < targetSize; i += 8, s += 5)
            {
                target[i] = (Int16)((UInt16)source[s] >> 6);
                target[i + 1] = (Int16)((((UInt16)source[s] & 0x3F) << 4) | ((UInt16)source[s + 1] >> 12));
                target[i + 2] = (Int16)(((UInt16)source[s + 1] >> 2) & 0x3FF);
                target[i + 3] = (Int16)((((UInt16)source[s + 1] & 0x03) << 8) | ((UInt16)source[s + 2] >> 8));
                target[i + 4] = (Int16)((((UInt16)source[s + 2] & 0xFF) << 2) | ((UInt16)source[s + 3] >> 14));
                target[i + 5] = (Int16)(((UInt16)source[s + 3] >> 4) & 0x3FF);
                target[i + 6] = (Int16)((((UInt16)source[s + 3] & 0x0F) << 6) | ((UInt16)source[s + 4] >> 10));
                target[i + 7] = (Int16)((UInt16)source[s + 4] & 0x3FF);

                // Take into the account sign of the numbers
                unchecked
                {
                    for (int j = 0; j < 8; j++)
                    {
                        // Bit 9 is the sign of a 10-bit value, so anything above 0x1FF is extended
                        // to 16 bits: 0x3FF becomes -1 and 0x200 becomes -512.
                        if (target[i + j] > 0x1FF) target[i + j] |= (Int16)0xFE00;
                    }
                }
            }

            return target;
        }
    }
}
