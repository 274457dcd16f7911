/*
 * Holds the fixed-layout parameter block that goes with each packet to and from the device, as
 * private fields behind plain get/set properties. Sequential layout with Pack = 1 keeps the fields
 * in declaration order with no padding, so the block can be marshalled straight to or from bytes.
 * DataContract lets the same private fields be serialized by name. ResultMath reads
 * PepDelay_samples, PepDelayPseudo_samples, Noise, CalibrationSpeed and the VDelay pairs from it
 * when it locates echoes in the sample vector. StartFlag and three byte-wide fields are the only
 * ones whose properties convert values instead of passing them through.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;

namespace A1207Packet
{
    /// <summary>
    /// With the MarshalAs sizes shown, the block is 100 bytes: a 6-byte flag, 15 two-byte fields, 2
    /// bytes, 12 two-byte fields, a 10-entry noise table, 8 two-byte fields and 2 final bytes.
    /// </summary>
    [DataContract]
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class BT_Parameters
    {
        /// <summary>
        /// Exactly six bytes in the marshalled layout; SetStartFlag fills them with five ASCII
        /// letters and a trailing zero.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        [DataMember]
        private Byte[] BT_START_FLAG;
        /// <summary>
        /// Stored as sent; nothing in this class checks it against the actual packet length.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 size;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 protocolVersion;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 designVersion;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 systemReserved1;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 systemReserved2;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 speed;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 metric;
        /// <summary>
        /// One of the few unsigned fields; UInt16 is marshalled as I2, so it still takes two bytes,
        /// with values 0 to 65535.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private UInt16 commandType;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 commandValue;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 mode;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 gain;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 startVectorPoint_samples;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 endVectorPoint_samples;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 startFirstGate_samples;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 endFirstGate_samples;
        /// <summary>
        /// The two gate levels are single bytes in the layout, but their properties are Int16, so
        /// callers can pass values that do not fit.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        [DataMember]
        private Byte firstGateLevel_percent;
        [MarshalAs(UnmanagedType.I1)]
        [DataMember]
        private Byte secondGateLevel_percent;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 vectorCompressionFactor;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 startSecondGate_samples;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 endSecondGate_samples;
        /// <summary>
        /// VDelay41 and VDelay42 feed VCorrection.Calculate4 as delay1 and delay2 for the
        /// fourth-signal correction.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private UInt16 vDelay41;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private UInt16 vDelay42;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 method;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 resultHigh_samples;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 resultLow_samples;
        /// <summary>
        /// VDelay51 and VDelay52 feed VCorrection.Calculate5 for the fifth-signal correction, which
        /// both dual calculations use.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private UInt16 vDelay51;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private UInt16 vDelay52;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 resultDisplayHigh;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 resultDisplayLow;
        /// <summary>
        /// Ten noise thresholds; ResultMath picks one per 50-sample band and uses entry 9 for all
        /// later bands, and it returns a zero result if the array is null or shorter than 10.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.I2)]
        [DataMember]
        private Int16[] noise;
        /// <summary>
        /// ResultMath subtracts this from the found sample position and also uses it as the
        /// earliest sample the search may start from.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 pepDelay_samples;
        /// <summary>
        /// Used only by Calculate4ByDual, in place of PepDelay_samples, for the fourth-signal
        /// result and its correction parameters.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 pepDelayPseudo_samples;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 sampling_mhz;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 event_variable;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 battery_status;
        /// <summary>
        /// The divisor from which VCorrection derives its reference spans.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 calibrationSpeed;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 compressedVectorLength_bytes;
        [MarshalAs(UnmanagedType.I2)]
        [DataMember]
        private Int16 pepType;
        [MarshalAs(UnmanagedType.I1)]
        [DataMember]
        private Byte contactStatus;
        /// <summary>
        /// The last byte of the layout; it has no property and is reached only through marshalling
        /// or serialization.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        [DataMember]
        private Byte contactStatus_255;

        /// <summary>
        /// The getter drops the final character, which is the zero that the setter appends: setting
        /// "Start" stores the six bytes of "Start\0", and the getter returns "Start" again.
        /// </summary>
        public String StartFlag
        {
            get
            {
                string startFlag = Encoding.ASCII.GetString(BT_START_FLAG);
                return startFlag.Remove(startFlag.Length - 1);
            }
            set { SetStartFlag(Encoding.ASCII.GetBytes(value + "\0")); }
        }

        /// <summary>
        /// Replaces the array reference as given; its length is not checked against the six bytes
        /// the layout reserves.
        /// </summary>
        void SetStartFlag(Byte[] startFlag)
        {
            BT_START_FLAG = startFlag;
        }

        /// <summary>
        /// Writes the standard marker, which fills the six-byte flag exactly.
        /// </summary>
        public void SetStartFlag()
        {
            StartFlag = "Start";
        }

        public Int16 Size
        {
            get { return size; }
            set { size = value; }
        }

        public Int16 ProtocolVersion
        {
            get { return protocolVersion; }
            set { protocolVersion = value; }
        }

        public Int16 DesignVersion
        {
            get { return designVersion; }
            set { designVersion = value; }
        }

        public Int16 SystemReserved1
        {
            get { return systemReserved1; }
            set { systemReserved1 = value; }
        }

        public Int16 SystemReserved2
        {
            get { return systemReserved2; }
            set { systemReserved2 = value; }
        }

        public Int16 Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public Int16 Metric
        {
            get { return metric; }
            set { metric = value; }
        }
        
        public UInt16 CommandType
        {
            get { return commandType; }
            set { commandType = value; }
        }

        public Int16 CommandValue
        {
            get { return commandValue; }
            set { commandValue = value; }
        }

        public Int16 Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public Int16 Gain
        {
            get { return gain; }
            set { gain = value; }
        }

        public Int16 StartVectorPoint_samples
        {
            get { return startVectorPoint_samples; }
            set { startVectorPoint_samples = value; }
        }

        public Int16 EndVectorPoint_samples
        {
            get { return endVectorPoint_samples; }
            set { endVectorPoint_samples = value; }
        }

        public Int16 StartFirstGate_samples
        {
            get { return startFirstGate_samples; }
            set { startFirstGate_samples = value; }
        }

        public Int16 EndFirstGate_samples
        {
            get { return endFirstGate_samples; }
            set { endFirstGate_samples = value; }
        }

        /// <summary>
        /// The setter truncates to a byte; in the default unchecked context 300 is stored as 44 and
        /// -1 as 255. The getter always returns 0 to 255.
        /// </summary>
        public Int16 FirstGateLevel_percent
        {
            get { return firstGateLevel_percent; }
            set { firstGateLevel_percent = (Byte)value; }
        }

        /// <summary>
        /// Same truncation as FirstGateLevel_percent.
        /// </summary>
        public Int16 SecondGateLevel_percent
        {
            get { return secondGateLevel_percent; }
            set { secondGateLevel_percent = (Byte)value; }
        }

        public Int16 VectorCompressionFactor
        {
            get { return vectorCompressionFactor; }
            set { vectorCompressionFactor = value; }
        }

        public Int16 StartSecondGate_samples
        {
            get { return startSecondGate_samples; }
            set { startSecondGate_samples = value; }
        }

        public Int16 EndSecondGate_samples
        {
            get { return endSecondGate_samples; }
            set { endSecondGate_samples = value; }
        }
        
        public UInt16 VDelay41
        {
            get { return vDelay41; }
            set { vDelay41 = value; }
        }

        public UInt16 VDelay42
        {
            get { return vDelay42; }
            set { vDelay42 = value; }
        }

        public Int16 Method
        {
            get { return method; }
            set { method = value; }
        }

        public Int16 ResultHigh_samples
        {
            get { return resultHigh_samples; }
            set { resultHigh_samples = value; }
        }

        public Int16 ResultLow_samples
        {
            get { return resultLow_samples; }
            set { resultLow_samples = value; }
        }
        
        public UInt16 VDelay51
        {
            get { return vDelay51; }
            set { vDelay51 = value; }
        }

        public UInt16 VDelay52
        {
            get { return vDelay52; }
            set { vDelay52 = value; }
        }

        public Int16 ResultDisplayHigh
        {
            get { return resultDisplayHigh; }
            set { resultDisplayHigh = value; }
        }

        public Int16 ResultDisplayLow
        {
            get { return resultDisplayLow; }
            set { resultDisplayLow = value; }
        }

        /// <summary>
        /// The setter stores the given array as is; a length other than 10 breaks the ten-entry
        /// layout, and ResultMath rejects arrays shorter than 10.
        /// </summary>
        public Int16[] Noise
        {
            get { return noise; }
            set { noise = value; }
        }

        public Int16 PepDelay_samples
        {
            get { return pepDelay_samples; }
            set { pepDelay_samples = value; }
        }

        public Int16 PepDelayPseudo_samples
        {
            get { return pepDelayPseudo_samples; }
            set { pepDelayPseudo_samples = value; }
        }

        public Int16 Sampling_mhz
        {
            get { return sampling_mhz; }
            set { sampling_mhz = value; }
        }

        public Int16 EventVariable
        {
            get { return event_variable; }
            set { event_variable = value; }
        }

        public Int16 BatteryStatus
        {
            get { return battery_status; }
            set { battery_status = value; }
        }

        public Int16 CalibrationSpeed
        {
            get { return calibrationSpeed; }
            set { calibrationSpeed = value; }
        }

        public Int16 CompressedVectorLength_bytes
        {
            get { return compressedVectorLength_bytes; }
            set { compressedVectorLength_bytes = value; }
        }

        public Int16 PepType
        {
            get { return pepType; }
            set { pepType = value; }
        }

        /// <summary>
        /// Backed by contactStatus, a single byte, so it truncates like the gate levels;
        /// contactStatus_255 is separate and untouched.
        /// </summary>
        public Int16 ContactStatus
        {
            get { return contactStatus; }
            set { contactStatus = (Byte)value; }
        }
    }

}
