/*
 * Builds the settings packet the app sends to the device from the current AppSettings: velocity,
 * unit flag, gain, a vector span from sample 0 to Const.VECTOR_LENGTH, and two gate windows. The
 * gate bounds are converted from millimetres to samples and shifted by
 * ApplicationCore.DeviceDelay_sample. The requested packet type changes only the mode byte and the
 * compression factor, and the start flag is stamped last.
 */
using A1207AndroidApp.Utils;
using System;
using A1207Packet;

namespace A1207AndroidApp.Communication
{
    public static class A1207PacketCreator
    {
        public static BT_Parameters CreatePacket(PacketTypeEnum type)
        {
            byte mode = 0; // 0 - auto, 2 - fullvectorreal
            // Both conditions must hold, so asking for FullVectorRealMode while AppSettings.Mode
            // is Auto still sends mode 0.
            if (type == PacketTypeEnum.FullVectorRealMode && AppSettings.Mode == TactMode.Manual)
                mode = 2;

            BT_Parameters packet = new BT_Parameters
            {
                // system
                Speed = (short)AppSettings.Velocity,
                Metric = (byte)((AppSettings.Unit == MeasureUnit.Inch) ? 0 : 1),
                Mode = mode,
                Gain = (sbyte)(AppSettings.Gain),
                // vector
                StartVectorPoint_samples = 0,
                EndVectorPoint_samples = Const.VECTOR_LENGTH,
                // ascan
                StartFirstGate_samples = (short)Math.Round(ApplicationCore.DeviceDelay_sample + AppSettings.AscanStrobe1Min.MmToSample(AppSettings.Velocity)),
                EndFirstGate_samples = (short)Math.Round(ApplicationCore.DeviceDelay_sample + AppSettings.AscanStrobe1Max.MmToSample(AppSettings.Velocity)),
                FirstGateLevel_percent = (short)Math.Round(AppSettings.AscanStrobe1Amplitude),
                StartSecondGate_samples = (short)Math.Round(ApplicationCore.DeviceDelay_sample + AppSettings.AscanStrobe2Min.MmToSample(AppSettings.Velocity)),
                EndSecondGate_samples = (short)Math.Round(ApplicationCore.DeviceDelay_sample + AppSettings.AscanStrobe2Max.MmToSample(AppSettings.Velocity)),
                SecondGateLevel_percent = (short)Math.Round(AppSettings.AscanStrobe2Amplitude),
                // compression
                VectorCompressionFactor = (short)((type == PacketTypeEnum.FullVectorRealMode) ? 1 : 0)
            };
            // Stamped after the initializer so the header carries the start marker that
            // A1207PacketParser.Decode checks on BT_Parameters headers.
            packet.SetStartFlag();
            return packet;
        }
    }
}
