/*
 * Two-state switch values, Off as 1 and On as 2.
 */
namespace A1207AndroidApp.Utils
{
    public enum Switcher
    {
        Off = 1,
        On = 2
    }
}
