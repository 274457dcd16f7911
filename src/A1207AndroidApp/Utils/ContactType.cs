namespace A1207AndroidApp.Utils
{
    /// <summary>
    /// Probe contact levels; only the values 0 and 3 are defined.
    /// </summary>
    public enum ContactType
    {
        No = 0,
        NotEnough = 1,
        Strong = 3
    }
}
