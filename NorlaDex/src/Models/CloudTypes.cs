namespace NorlaDex.Models
{
    /// <summary>
    /// Only the Production cloud's address is fixed; the others can be edited in the settings.
    /// </summary>
    public enum CloudTypes
    {
        Production,
        Staging,
        Local
    }
}
