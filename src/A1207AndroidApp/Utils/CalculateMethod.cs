/*
 * Calculation methods: None is 0, and Method1 to Method3 are 1 to 3.
 */
namespace A1207AndroidApp.Utils
{
    public enum CalculateMethod
    {
        None,
        Method1,
        Method2,
        Method3
    }
}
