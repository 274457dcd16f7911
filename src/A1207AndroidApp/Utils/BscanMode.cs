/*
 * Three B-scan modes, None first, numbered 0 to 2.
 */
namespace A1207AndroidApp.Utils
{
    public enum BscanMode
    {
        None,
        Cursor,
        Plot
    }
}
