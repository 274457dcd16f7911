/*
 * Tact modes, Auto as 1 and Manual as 2.
 */
namespace A1207AndroidApp.Utils
{
    public enum TactMode
    {
        Auto = 1,
        Manual = 2
    }
}
