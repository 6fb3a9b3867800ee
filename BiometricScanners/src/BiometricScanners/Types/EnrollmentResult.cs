/*
 * Outcome of an enrollment, also reused as the outcome reported for verification.
 */
namespace BiometricScanners.Types
{
    public enum EnrollmentResult
    {
        SUCCESS,
        FAIL,    
    }
}
