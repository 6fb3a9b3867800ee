namespace NorlaDex.Models
{
    /// <summary>
    /// Prompts shown on the fingerprint capture page.
    /// </summary>
    public enum EnrollFingerprintMessages
    {
        EMPTY,
        TOUCH_ON_FINGER,
        FINGEPRINT_TEMPLATE_CAPTURED
    }
}
