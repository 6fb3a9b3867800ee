namespace NorlaDex.Models
{
    /// <summary>
    /// Grade of an enrolled fingerprint's quality, from Utilits.GetEmployeeFingerQuality.
    /// </summary>
    public enum EmployeeFingerQuality
    {
        UNKNOWN,
        BAD,
        NORMAL,
        GOOD,
        EXCELLENT
    }
}
