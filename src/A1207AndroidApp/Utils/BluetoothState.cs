/*
 * Values 10 to 13 equal Android BluetoothAdapter's state numbers; None is -1.
 */
namespace A1207AndroidApp.Utils
{
    public enum BluetoothState
    {
        None = -1,
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13
    }
}
