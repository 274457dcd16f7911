/*
 * None is -1, so the implicit values make IE 0 and RS 1.
 */
namespace A1207AndroidApp.Utils
{
    public enum PepType
    {
        None = -1,
        IE,
        RS
    }
}
