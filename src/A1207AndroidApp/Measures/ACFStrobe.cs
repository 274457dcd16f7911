/*
 * Converts the fixed ACF delay window, given in samples, into left and right strobe bounds in
 * millimetres, shifted by the packet's own delay and converted with its velocity.
 */
using A1207AndroidApp.Communication;
using A1207AndroidApp.Utils;

namespace A1207AndroidApp.Measures
{
    public class ACFStrobe
    {
        public static int StartInterval => A1207Packet.Const.MIN_DELAY_ACF;
        public static int EndInterval => A1207Packet.Const.MAX_DELAY_ACF;

        public static void DefaultAcfStrobe (Packet packet, out double left, out double right)
        {
            left =  MathHelper.SampleToMm(StartInterval - packet.Delay_samples, packet.Velocity);
            right = MathHelper.SampleToMm(EndInterval - packet.Delay_samples, packet.Velocity);
        }
    }
}
