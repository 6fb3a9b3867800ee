/*
 * Vendor tag reported in EnrollmentCompletedEventArgs; its parameterless constructor sets UNKNOWN.
 */
namespace BiometricScanners
{
    public enum ManufacturerBiometricScanner
    {
        SUPREMA,
        UNKNOWN
    }
}
