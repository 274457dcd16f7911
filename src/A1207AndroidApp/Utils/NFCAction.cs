/*
 * NFC actions; None is -1 and DeviceFound is 1.
 */
namespace A1207AndroidApp.Utils
{
    public enum NFCAction
    {
        None = -1,
        DeviceFound = 1
    }
}
