/*
 * Three A-scan modes, None first, numbered 0 to 2.
 */
namespace A1207AndroidApp.Utils
{
    public enum AscanMode
    {
        None,
        Strobe,
        Plot
    }
}
