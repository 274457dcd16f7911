/*
 * Four algorithm choices with explicit values 0 to 3.
 */
namespace A1207AndroidApp.Utils
{
    public enum AlgorithmType
    {
        ACF = 0,
        OnePeak = 1,
        TwoPeaks = 2,
        TwoGates = 3
    }
}
