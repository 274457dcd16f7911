/*
 * Bluetooth actions; None is -1 and Enable is 1.
 */
namespace A1207AndroidApp.Utils
{
    public enum BluetoothAction
    {
        None = -1,
        Enable = 1
    }
}
