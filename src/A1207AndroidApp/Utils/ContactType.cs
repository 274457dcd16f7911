namespace A1207AndroidApp.Utils
{
    /// <summary>
    /// Probe contact levels.
    /// </summary>
    public enum ContactType
    {
        No = 0,
        NotEnough = 1,
        Strong = 3
    }
}
