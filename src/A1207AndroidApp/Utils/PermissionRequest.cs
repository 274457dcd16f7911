/*
 * Permission request codes numbered 100 to 102, starting with All.
 */
namespace A1207AndroidApp.Utils
{
    public enum PermissionRequest
    {
        All = 100,
        Storage = 101,
        BluetoothDevice = 102
    }
}
