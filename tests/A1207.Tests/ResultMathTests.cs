/*
 * Checks ResultMath's echo search on synthetic vectors. Packet builds a frame with equal noise
 * levels in all ten bands and an optional probe delay in hundredths of a sample. The single search
 * finds a negative echo and subtracts the delay. The dual search finds a zero crossing and the
 * following echo.
 */
using A1207Packet;
using Xunit;

namespace A1207.Tests
{
    public class ResultMathTests
    {
        private static BT_ParametersWithVector Packet(short[] vector, short noise, short pepDelayHundredths = 0)
        {
            var packet = new BT_ParametersWithVectorRaw();
            short[] noiseBands = new short[10];
            for (int i = 0; i < noiseBands.Length; i++)
            {
                noiseBands[i] = noise;
            }
            // The fixed calibration velocity and VDelay51/52 values are the calibration under
            // which the dual correction leaves the echo unmoved.
            packet.SetWrappie(new BT_Parameters { PepType = 1, PepDelay_samples = pepDelayHundredths, Noise = noiseBands, CalibrationSpeed = 5000, VDelay51 = 10000, VDelay52 = 20000 });
            packet.SetRawVector(vector);
            return packet;
        }

        /// <summary>
        /// A negative peak at the given sample, with half-depth shoulders on each side.
        /// </summary>
        private static short[] SingleEcho(int at, short depth)
        {
            var vector = new short[2720];
            vector[at - 1] = (short)(depth / 2);
            vector[at] = depth;
            vector[at + 1] = (short)(depth / 2);
            return vector;
        }

        [Fact]
        public void SingleFindsTheEchoAfterTheProbeDelay()
        {
            // Gate 0 to 2720 and threshold 0. The echo at 1000 minus the 2000-hundredths
            // (20-sample) delay gives 980.
            var result = ResultMath.CalculateBySingle(Packet(SingleEcho(1000, -200), -50, 2000), 0, 2720, 0);

            Assert.Equal(980, result.Result, 3);
            Assert.Equal(-200, result.Amplitude);
        }

        [Fact]
        public void SingleEchoHiddenByNoiseOrThresholdOrShortVectorGivesNoResult()
        {
            // Noise of -300 is deeper than the -200 echo. A threshold of 250 is above its
            // magnitude. A 100-sample vector is too short. Each of these gives a result of 0.
            Assert.Equal(0, ResultMath.CalculateBySingle(Packet(SingleEcho(1000, -200), -300), 0, 2720, 0).Result);
            Assert.Equal(0, ResultMath.CalculateBySingle(Packet(SingleEcho(1000, -200), -50), 0, 2720, 250).Result);
            Assert.Equal(0, ResultMath.CalculateBySingle(Packet(new short[100], -50), 0, 2720, 0).Result);
            // an echo outside the gate is not seen
            Assert.Equal(0, ResultMath.CalculateBySingle(Packet(SingleEcho(1000, -200), -50), 1100, 2720, 0).Result);
        }

        private static short[] DualEcho()
        {
            // The signal crosses zero between 405 (40) and 406 (-60), then peaks at 407 (-200).
            var vector = new short[2720];
            vector[404] = 100;
            vector[405] = 40;
            vector[406] = -60;
            vector[407] = -200;
            vector[408] = -60;
            return vector;
        }

        [Fact]
        public void DualFindsTheZeroCrossingAndTheEcho()
        {
            ResultMath.FindSignalOverThresholdsByDual(out ResultData res4, out ResultData res5, Packet(DualEcho(), -50), 0, 2720, 0);

            // Linear interpolation of the crossing: 405 + 40 / (40 + 60) = 405.4.
            Assert.Equal(405.4, res4.Result, 3);
            Assert.Equal(407, res5.Result, 3);
            Assert.Equal(-200, res5.Amplitude);
            // with this calibration the correction leaves the echo where it is
            Assert.Equal(407, ResultMath.Calculate5ByDual(Packet(DualEcho(), -50), 0, 2720, 0).Result, 3);
        }

        [Fact]
        public void DualEchoHiddenByNoiseOrShortVectorGivesNoResult()
        {
            // Noise deeper than the echo, or a short vector, gives 0 for the dual search as well.
            Assert.Equal(0, ResultMath.Calculate5ByDual(Packet(DualEcho(), -300), 0, 2720, 0).Result);
            Assert.Equal(0, ResultMath.Calculate5ByDual(Packet(new short[100], -50), 0, 2720, 0).Result);
        }
    }
}
