/*
 * Byte-level checks of the gauge frame: a BT_Parameters round trip through BinarySerializer and
 * its fixed 100-byte layout, unpacking of 10-bit samples packed into 16-bit words, and
 * interpolation of the result value between points of a compressed vector.
 */
using System;
using A1207Packet;
using CommunicationCommon;
using Xunit;

namespace A1207.Tests
{
    public class FrameTests
    {
        [Fact]
        public void ParametersSurviveTheByteRoundTrip()
        {
            var parameters = new BT_Parameters { Speed = 5920, Gain = 42, Size = 3500, Noise = new short[10] };
            parameters.SetStartFlag();

            byte[] bytes = BinarySerializer<BT_Parameters>.ToByteArray(parameters);
            var back = BinarySerializer<BT_Parameters>.FromByteArray(bytes);

            // The serialized frame is a fixed 100 bytes.
            Assert.Equal(100, bytes.Length);
            // The flag fills the first six bytes as ASCII "Start" plus a terminating NUL, and Size
            // follows at offset 6.
            Assert.Equal("Start\0", System.Text.Encoding.ASCII.GetString(bytes, 0, 6));
            Assert.Equal(3500, BitConverter.ToInt16(bytes, 6));
            Assert.Equal("Start", back.StartFlag);
            Assert.Equal(5920, back.Speed);
            Assert.Equal(42, back.Gain);
        }

        [Fact]
        public void TenBitParserUnpacksEightSamplesFromFiveWords()
        {
            // Includes the 10-bit extremes 511 and -512 and negatives, so the parser's sign
            // extension is exercised.
            short[] samples = { 1, -1, 511, -512, 0, 300, -300, 7 };
            // 80 bits, most significant first, cut into five 16-bit words
            var bits = new System.Numerics.BigInteger(0);
            foreach (short s in samples)
            {
                // Masking keeps the 10-bit two's complement, so -1 becomes 0x3FF.
                bits = (bits << 10) | (s & 0x3FF);
            }
            var words = new byte[10];
            for (int w = 0; w < 5; w++)
            {
                // Word 0 takes the top 16 of the 80 bits, word 4 the lowest.
                ushort word = (ushort)((bits >> (16 * (4 - w))) & 0xFFFF);
                BitConverter.GetBytes(word).CopyTo(words, w * 2);
            }

            var parser = new Vector10BitParser { StartPosition = 0, Length = 10 };

            // The parser must restore each signed value from 8 samples × 10 bits = 5 words × 16
            // bits.
            Assert.Equal(samples, parser.Parse(words));
        }

        [Fact]
        public void ResultValueIsInterpolatedBetweenTheVectorPointsAroundItsSample()
        {
            // Points every 4 samples from sample 100: the result at sample 106 lies halfway between
            // point 1 (104, value 40) and point 2 (108, value 80).
            var frame = new BT_ParametersWithVectorRaw();
            frame.SetWrappie(new BT_Parameters { StartVectorPoint_samples = 100, VectorCompressionFactor = 4, ResultHigh_samples = 106, PepType = 1 });
            frame.SetRawVector(new short[] { 0, 40, 80, 120 });

            UPoint point = frame.GetClosestResult();

            Assert.Equal(106f, point.Sample);
            // Interpolating halfway between 40 and 80 gives 60, compared to three decimals.
            Assert.Equal(60f, point.Value, 3);
        }
    }
}
