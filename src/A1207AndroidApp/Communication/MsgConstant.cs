using A1207AndroidApp.Utils;

namespace A1207AndroidApp.Communication
{
    /// <summary>
    /// Message codes (Message.What) sent to CommunicationHandler. They take the values of
    /// CommunicationMessageType, as int constants so they can be case labels.
    /// </summary>
    public static class MsgConstant
    {
        public const int MESSAGE_WRITE = (int)CommunicationMessageType.Write;
        public const int MESSAGE_READ = (int)CommunicationMessageType.Read;
        public const int MESSAGE_OPEN_FAILED = (int)CommunicationMessageType.DeviceFailed;
        public const int MESSAGE_CONNECTION_LOST = (int)CommunicationMessageType.DeviceLost;
        // Carries the device address, not its name.
        public const int MESSAGE_DEVICE_NAME = (int)CommunicationMessageType.DeviceConnected;
    }
}
