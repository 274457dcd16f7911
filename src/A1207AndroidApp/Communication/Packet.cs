/*
 * Wraps one decoded device packet: the raw bytes, the header reached through a
 * ParametersDelayedWrapper, and the unpacked signed vector. Getters turn raw header codes into app
 * enums and values. GetAscanPoints and GetVisualThickness place vector index i at sample
 * Offset_samples + i * VectorCompressionFactor, shown in the display unit. ComputeThickness_mm
 * either returns the device's own result in Auto mode or reruns gate analysis through ResultMath
 * in Manual mode. The constructor only creates an empty wrapper, and the header is attached by
 * SetPacketContent, which A1207PacketParser.Decode calls right after construction.
 */
using A1207AndroidApp.Utils;
using Android.OS;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using A1207Packet;

namespace A1207AndroidApp.Communication
{
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    [DataContract()]
    public class Packet
    {
        /// <summary>
        /// Full-scale raw amplitude: ComputeThickness_manual scales gate percentages against it, so
        /// 100% maps to 511.
        /// </summary>
        public const double MAX_VALUE = 511;
        public byte[] Bytes { get; protected set; }
        public ParametersDelayedWrapper Parameters { get; protected set; }
        public short[] RawVector { get; set; }
        public int RawVectorLength
        {
            get
            {
                if (RawVector == null)
                    return 0;
                return RawVector.Length;
            }
        }
        public MeasureUnit Unit
        {
            get
            {
                // Any nonzero code reads as millimetres, matching A1207PacketCreator, which sends
                // 0 for inch and 1 otherwise.
                if (Parameters.Metric == 0)
                    return MeasureUnit.Inch;
                return MeasureUnit.Mm;
            }
        }
        public TactMode Mode
        {
            get
            {
                // Any nonzero mode code, including the 2 sent for full-vector manual packets,
                // reads as Manual.
                if (Parameters.Mode == 0)
                    return TactMode.Auto;
                return TactMode.Manual;
            }
        }
        public double Gain
        {
            get
            {
                return Parameters.Gain;
            }
        }
        public double Velocity
        {
            get
            {
                return Parameters.Speed;
            }
        }
        public short VectorCompressionFactor
        {
            get
            {
                return Parameters.VectorCompressionFactor;
            }
        }
        public int BatteryLevel
        {
            get
            {
                return Parameters.BatteryStatus;
            }
        }
        public double Delay_samples
        {
            get
            {
                return Parameters.PepDelay_samples;
            }
        }
        public int Offset_Old
        {
            get
            {
                // Delay rounded down plus one sample, so 12.4 gives 13.
                return (int)Math.Floor(Delay_samples) + 1;
            }
        }
        public int Offset_samples
        {
            get
            {
                return Parameters.StartVectorPoint_samples;
            }
        }
        public PepType PepType
        {
            get
            {
                // Only code 0 is IE; every other code is RS.
                if (Parameters.PepType == 0)
                    return PepType.IE;
                return PepType.RS;
            }
        }
        public ContactType Contact
        {
            get
            {
                // Every nonzero status counts as Strong contact.
                if (Parameters.ContactStatus == 0)
                    return ContactType.No;
                return ContactType.Strong;
            }
        }
        public CalculateMethod AutoMethod
        {
            get
            {
                // Codes 1 to 3 map directly; any other code, including 0, gives None.
                switch (Parameters.Method)
                {
                    case 1:
                        return CalculateMethod.Method1;
                    case 2:
                        return CalculateMethod.Method2;
                    case 3:
                        return CalculateMethod.Method3;
                    default:
                        return CalculateMethod.None;
                }
            }
        }
        public float AutoResult_sample
        {
            get
            {
                return Parameters.Result_samples;
            }
        }
        public double DisplayedThickness
        {
            get
            {
                return Parameters.ResultDisplay;
            }
        }
        public double AutoResult_mm
        {
            get
            {
                // Converts the displayed value back from the packet's own unit into millimetres.
                return DisplayedThickness.ToMeasureValueRevert(Unit);
            }
        }

        public Packet(byte[] bytes)
        {
            Bytes = bytes;
            Parameters = new ParametersDelayedWrapper();
        }

        public void SetPacketContent(A1207Packet.BT_Parameters parameters, short[] rawVector)
        {
            // If the wrapper is null, the call does nothing, and the vector is not stored either.
            if (Parameters == null)
                return;

            Parameters.Wrappie = parameters;
            RawVector = rawVector;
        }

        /// <summary>
        /// Returns the A-scan point that marks a thickness: the device result in Auto mode, or the
        /// given manual millimetres converted to samples in Manual mode.
        /// </summary>
        public DataPoint GetVisualThickness(double thickness_mm_manual)
        {
            // A factor of 0 gives no sample spacing, so the vector cannot be placed and an
            // undefined point is returned.
            if (VectorCompressionFactor == 0)
                return DataPoint.Undefined;

            bool rectified = AppSettings.AscanRectified;
            // value в сэмплах
            float value = (Mode == TactMode.Auto) ? AutoResult_sample : (float)thickness_mm_manual.MmToSample(Velocity);

            // Rejects values outside the span the vector covers; for example, offset 100, 500
            // points and factor 2 cover samples 100 to 1098.
            if (value < Offset_samples || Offset_samples + (RawVectorLength - 1) * VectorCompressionFactor < value)
                return DataPoint.Undefined;

            // Turns the sample into a fractional index; with the numbers above, 151 becomes 25.5,
            // so i1 is 25 and i2 is 26.
            value = (value - Offset_samples) / VectorCompressionFactor;

            int i1 = (int)Math.Floor(value);
            int i2 = (int)Math.Ceiling(value);

            // Uses whichever neighbour has the lower signed raw value, with i1 winning ties,
            // whatever the rectification setting; for a whole-number value both indexes are the
            // same.
            int i = (RawVector[i1] <= RawVector[i2]) ? i1 : i2;

            // x is the chosen point's sample position in the display unit, and y is its
            // percentage, taken from the absolute value when the A-scan is rectified.
            return new DataPoint(
                (Offset_samples + i * VectorCompressionFactor).SampleToMm(Velocity).ToMeasureValue(Unit),
                (rectified) ? Math.Abs(RawVector[i]).SampleValueToPercent() : RawVector[i].SampleValueToPercent());
        }

        /// <summary>
        /// Returns the points whose display-unit x lies within xMin and xMax inclusive; a factor of
        /// 0 yields an empty list.
        /// </summary>
        public IList<DataPoint> GetAscanPoints(double xMin, double xMax)
        {
            var points = new List<DataPoint>();
            if (VectorCompressionFactor == 0)
                return points;

            bool rectified = AppSettings.AscanRectified;
            for (int i = 0; i < RawVectorLength; i++)
            {
                int sample = Offset_samples + i * VectorCompressionFactor;

                double xValue = sample.SampleToMm(Velocity).ToMeasureValue(Unit);
                double yValue = (rectified) ? Math.Abs(RawVector[i]).SampleValueToPercent() : RawVector[i].SampleValueToPercent();

                if (xMin <= xValue && xValue <= xMax)
                    points.Add(new DataPoint(xValue, yValue));

                // Stops at the first point past xMax, which relies on x growing with i.
                if (xValue > xMax)
                    break;
            }
            return points;
        }

        /// <summary>
        /// Auto mode returns the device's displayed result converted to mm, while Manual mode
        /// recomputes the thickness from the vector.
        /// </summary>
        public double ComputeThickness_mm()
        {
            if (Mode == TactMode.Auto)
                return AutoResult_mm;
            return ComputeThickness_manual();
        }

        protected double ComputeThickness_manual()
        {
            // Without contact, 0 is returned before any gate analysis runs.
            if (Contact == ContactType.No)
                return 0;

            double velocity_m_s = Velocity;
            // The delay is rounded to whole samples and added to each gate bound, while the bounds
            // themselves are truncated by the int cast, whereas A1207PacketCreator rounds its
            // gates.
            short skip = (short)Math.Round(Delay_samples);

            int g1_min = (int)AppSettings.AscanStrobe1Min.MmToSample(velocity_m_s) + skip;
            int g2_min = (int)AppSettings.AscanStrobe2Min.MmToSample(velocity_m_s) + skip;
            int g1_max = (int)AppSettings.AscanStrobe1Max.MmToSample(velocity_m_s) + skip;
            int g2_max = (int)AppSettings.AscanStrobe2Max.MmToSample(velocity_m_s) + skip;

            // Gate thresholds are negative raw amplitudes: 50% gives 255.5, which is clamped to 0
            // to 511, truncated to 255 and negated to -255; percentages above 100 saturate at
            // -511.
            int g1_level = -(int)Math.Abs(MathHelper.Clamp(MAX_VALUE * AppSettings.AscanStrobe1Amplitude / 100.0, 0, MAX_VALUE));
            int g2_level = -(int)Math.Abs(MathHelper.Clamp(MAX_VALUE * AppSettings.AscanStrobe2Amplitude / 100.0, 0, MAX_VALUE));

            // ResultMath receives this packet's header and raw vector together in one object.
            A1207Packet.BT_ParametersWithVector vectorParameters = new A1207Packet.BT_ParametersWithVectorDelayed();
            vectorParameters.SetWrappie(Parameters.Wrappie);
            vectorParameters.SetRawVector(RawVector);

            // Both start at zero, and result2 stays zero unless the two-gate algorithm is
            // selected.
            ResultData result1 = new ResultData(0.0, 0),
                       result2 = new ResultData(0.0, 0);

            // IE packets go through CalculateBySingle and RS packets through Calculate5ByDual;
            // PepType yields only these two values, so exactly one branch runs.
            if (PepType == PepType.IE)
            {
                result1 = A1207Packet.ResultMath.CalculateBySingle(vectorParameters, g1_min, g1_max, g1_level);
                if (AppSettings.Algorithm == AlgorithmType.TwoGates)
                    result2 = A1207Packet.ResultMath.CalculateBySingle(vectorParameters, g2_min, g2_max, g2_level);
            }
            if (PepType == PepType.RS)
            {
                result1 = A1207Packet.ResultMath.Calculate5ByDual(vectorParameters, g1_min, g1_max, g1_level);
                if (AppSettings.Algorithm == AlgorithmType.TwoGates)
                    result2 = A1207Packet.ResultMath.Calculate5ByDual(vectorParameters, g2_min, g2_max, g2_level);
            }

            double thicknessMm;
            // With two gates, the thickness is the distance between both gate results, so 300 and
            // 500 samples give the absolute difference of their mm values; otherwise only the
            // first result is converted.
            if (AppSettings.Algorithm == AlgorithmType.TwoGates)
                thicknessMm = Math.Abs(result2.Result.SampleToMm(velocity_m_s) - result1.Result.SampleToMm(velocity_m_s));
            else
                thicknessMm = result1.Result.SampleToMm(velocity_m_s);

            return thicknessMm;
        }

        /// <summary>
        /// Builds a fresh parser for each call and passes on its null for packets with a bad start
        /// flag.
        /// </summary>
        public static Packet CreateFromBytes(byte[] data)
        {
            return new A1207PacketParser().Decode(data);
        }
    }
}
