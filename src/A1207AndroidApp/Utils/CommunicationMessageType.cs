/*
 * Communication message kinds, numbered 1 to 5, starting with Write and Read.
 */
using A1207AndroidApp.Communication;

namespace A1207AndroidApp.Utils
{
    public enum CommunicationMessageType
    {
        Write = 1,
        Read = 2,
        DeviceFailed = 3,
        DeviceLost = 4,
        DeviceConnected = 5
    }
}
