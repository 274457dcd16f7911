/*
 * Plot styles Empty and Filled, numbered 1 and 2.
 */
namespace A1207AndroidApp.Utils
{
    public enum PlotType
    {
        Empty = 1,
        Filled = 2
    }
}
