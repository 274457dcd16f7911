/*
 * Five pages with explicit values 0 to 4.
 */
namespace A1207AndroidApp.Utils
{
    public enum Page
    {
        Connectivity = 0,
        Digit = 1,
        Ascan = 2,
        Bscan = 3,
        Settings = 4
    }
}
