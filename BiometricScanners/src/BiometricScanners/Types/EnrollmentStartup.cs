/*
 * Enrollment request passed to IBiometricScanner.Enrollment, holding only an unsigned count fixed
 * at construction.
 */
namespace BiometricScanners.Types
{
    public class EnrollmentStartup
    {
        public uint Count { get; private set; }

        public EnrollmentStartup(uint count)
        {
            Count = count;
        }
    }
}
