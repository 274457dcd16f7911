// Stand-in for the A1207 gauge: its measurement frames, computed from the simulated test block and the app's last settings.
using System;
using A1207Packet;
using CommunicationCommon;

namespace A1207.Host
{
    /// <summary>
    /// A frame is a marshalled BT_Parameters (Size = whole frame), then, when compression 1 is
    /// asked for, the 2720-sample vector packed 8 ten-bit samples in 5 words.
    /// </summary>
    internal static class GaugeFrames
    {
        public const int HeaderLength = 100;
        public static readonly byte[] StartFlag = { (byte)'S', (byte)'t', (byte)'a', (byte)'r', (byte)'t', 0 };

        private const int VectorLength = Const.VECTOR_LENGTH;
        private const double SamplesPerSecond = Const.ADC_FREQUENCY * 1e6;
        private const double SingleDelay_samples = 26.5;
        private const double DualDelay_samples = 200.0;
        private const short CalibrationSpeed = 5920;

        /// <summary>
        /// What the gauge works with until the app's first settings frame: 5920 m/s, mm, auto,
        /// no vector.
        /// </summary>
        public static BT_Parameters DefaultSettings()
        {
            var settings = new BT_Parameters { Speed = 5920, Metric = 1, EndVectorPoint_samples = VectorLength, Noise = new short[10] };
            settings.SetStartFlag();
            return settings;
        }

        public static byte[] Measure(Gauge gauge, BT_Parameters settings, Random random)
        {
            bool dual = gauge.DualProbe;
            bool contact = gauge.Contact;
            double delay = dual ? DualDelay_samples : SingleDelay_samples;
            double speed = settings.Speed > 0 ? settings.Speed : 5920;
            // Round trip through the block at its true velocity, in samples after the probe delay.
            double roundTrip = gauge.Thickness_mm / 1000.0 * 2.0 / gauge.Velocity_m_s * SamplesPerSecond;
            bool echo = contact && roundTrip > 0 && delay + roundTrip < VectorLength - 8;

            // Echo height at 0 dB falls with the path; auto mode picks the gain (5 dB steps) that
            // brings the first echo near 400, manual mode takes the app's.
            int maxGain = dual ? Const.GAIN_RANGE_DUAL : Const.GAIN_RANGE_SINGLE;
            double height0 = 300.0 * Math.Exp(-gauge.Thickness_mm / 150.0);
            int gain = settings.Mode != 0 ? settings.Gain
                : !echo ? maxGain
                : Math.Clamp((int)Math.Round(20 * Math.Log10(400 / height0) / Const.GAIN_STEP) * Const.GAIN_STEP, 0, maxGain);

            var p = new BT_Parameters
            {
                ProtocolVersion = 1,
                DesignVersion = 100,
                Speed = (short)speed,
                Metric = settings.Metric,
                Mode = settings.Mode,
                Gain = (short)gain,
                StartVectorPoint_samples = settings.StartVectorPoint_samples,
                EndVectorPoint_samples = settings.EndVectorPoint_samples,
                StartFirstGate_samples = settings.StartFirstGate_samples,
                EndFirstGate_samples = settings.EndFirstGate_samples,
                FirstGateLevel_percent = settings.FirstGateLevel_percent,
                StartSecondGate_samples = settings.StartSecondGate_samples,
                EndSecondGate_samples = settings.EndSecondGate_samples,
                SecondGateLevel_percent = settings.SecondGateLevel_percent,
                VectorCompressionFactor = (short)(settings.VectorCompressionFactor == 1 ? 1 : 0),
                // Delays in hundredths of a sample; the calibration delays describe a straight
                // V path, so the app's V-path correction leaves a dual result as it is.
                PepDelay_samples = (short)Math.Round(delay * 100),
                PepDelayPseudo_samples = (short)Math.Round(delay * 100),
                CalibrationSpeed = CalibrationSpeed,
                VDelay41 = CalibrationDelay((int)delay, 1),
                VDelay42 = CalibrationDelay((int)delay, 2),
                VDelay51 = CalibrationDelay((int)delay, 1),
                VDelay52 = CalibrationDelay((int)delay, 2),
                Noise = new short[10],
                Sampling_mhz = Const.ADC_FREQUENCY,
                BatteryStatus = (short)gauge.Battery,
                PepType = (short)(dual ? 1 : 0),
                ContactStatus = (short)(contact ? 3 : 0),
            };
            p.SetStartFlag();

            // Noise track: a sample counts as an echo only below these, per 50-sample band.
            for (int i = 0; i < p.Noise.Length; i++)
            {
                p.Noise[i] = (short)-(2 * (dual ? Const.MIN_NOISE_LEVEL_DUAL : Const.MIN_NOISE_LEVEL_SINGLE));
            }

            if (echo)
            {
                p.Method = 1;
                Split(roundTrip, out short high, out short low);
                p.ResultHigh_samples = high;
                p.ResultLow_samples = low;
                // Shown thickness: the round trip at the speed set, in the unit set.
                double shown_mm = roundTrip * speed / 1e5;
                Split(settings.Metric == 0 ? shown_mm / 25.4 : shown_mm, out high, out low);
                p.ResultDisplayHigh = high;
                p.ResultDisplayLow = low;
            }

            byte[] vector = p.VectorCompressionFactor == 1
                ? Pack10(Signal(p.StartVectorPoint_samples, delay, echo ? roundTrip : 0, height0 * Math.Pow(10, gain / 20.0), random))
                : new byte[0];
            p.CompressedVectorLength_bytes = (short)vector.Length;
            p.Size = (short)(HeaderLength + vector.Length);

            byte[] header = BinarySerializer<BT_Parameters>.ToByteArray(p);
            byte[] frame = new byte[header.Length + vector.Length];
            header.CopyTo(frame, 0);
            vector.CopyTo(frame, header.Length);
            return frame;
        }

        /// <summary>
        /// Samples from `start`: noise, and with a round trip the back-wall echoes at delay + k *
        /// roundTrip, each a negative-going pulse of half the one before.
        /// </summary>
        private static short[] Signal(int start, double delay, double roundTrip, double height, Random random)
        {
            var signal = new double[VectorLength];
            for (int i = 0; i < VectorLength; i++)
            {
                signal[i] = (random.NextDouble() - 0.5) * 12;
            }

            for (int k = 1; roundTrip > 0 && height >= 2; k++, height /= 2)
            {
                double centre = delay + k * roundTrip - start;
                if (centre > VectorLength + 16)
                {
                    break;
                }
                for (int i = Math.Max(0, (int)centre - 16); i < Math.Min(VectorLength, (int)centre + 17); i++)
                {
                    // A 5 MHz pulse: ten samples a period under a short envelope.
                    double x = i - centre;
                    signal[i] -= height * Math.Exp(-(x * x) / 16) * Math.Cos(2 * Math.PI * x / 10);
                }
            }

            var samples = new short[VectorLength];
            for (int i = 0; i < VectorLength; i++)
            {
                samples[i] = (short)Math.Clamp(Math.Round(signal[i]), Const.MIN_SIGNAL_AMPLITUDE, Const.MAX_SIGNAL_AMPLITUDE);
            }
            return samples;
        }

        /// <summary>
        /// Ten bits a sample, first sample in the high bits, 16-bit words in little-endian order:
        /// 8 samples fill 5 words.
        /// </summary>
        private static byte[] Pack10(short[] samples)
        {
            var bytes = new byte[samples.Length / 8 * 10];
            int bits = 0;
            int pending = 0;
            int o = 0;
            foreach (short sample in samples)
            {
                bits = (bits << 10) | (sample & 0x3FF);
                pending += 10;
                if (pending >= 16)
                {
                    pending -= 16;
                    int word = bits >> pending;
                    bytes[o++] = (byte)word;
                    bytes[o++] = (byte)(word >> 8);
                    bits &= (1 << pending) - 1;
                }
            }
            return bytes;
        }

        // Integer part and ten-thousandths, as ParametersWrapper reads a result.
        private static void Split(double value, out short high, out short low)
        {
            long units = (long)Math.Round(value * 10000);
            high = (short)(units / 10000);
            low = (short)(units % 10000);
        }

        // Delays (hundredths of a sample) with which VCorrection.Calculate4/5 find no V-path error.
        private static ushort CalibrationDelay(int delay, int n)
        {
            return (ushort)Math.Round((delay + n * 500000.0 / CalibrationSpeed) * 100);
        }
    }
}
