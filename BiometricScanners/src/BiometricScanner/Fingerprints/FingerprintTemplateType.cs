/*
 * Tags which vendor format a template's bytes use; a template built with no arguments reads as
 * SUPREMA.
 */
namespace BiometricScanner.Fingerprints
{
    public enum FingerprintTemplateType
    {
        SUPREMA,
        UNKNOWN
    }
}
