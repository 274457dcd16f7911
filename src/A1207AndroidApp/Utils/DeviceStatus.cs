/*
 * Defines four device states, numbered zero to three in declaration order.
 */
namespace A1207AndroidApp.Utils
{
    public enum DeviceStatus
    {
        NotPaired,
        Offline,
        Online,
        Connected,
    }

}
