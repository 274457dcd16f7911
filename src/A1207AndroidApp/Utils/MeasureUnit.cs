/*
 * Measurement units, Mm and Inch, numbered from 1 instead of 0.
 */
namespace A1207AndroidApp.Utils
{
    public enum MeasureUnit
    {
        Mm = 1,
        Inch = 2
    }
}
