/*
 * Implements a scanner that does no work: opening, closing, cancelling and enrollment return
 * without effect, and verification completes at once as failed through the base class's completion
 * method.
 */
using BiometricScanners.Types;
using StartupOfVerification = BiometricScanner.Types.VerificationStartup;

namespace BiometricScanners
{
    public class EmptyBiometricScanner : BiometricScanner, IBiometricScanner
    {
        /// <summary>
        /// Fixed at false; no member of this class changes it.
        /// </summary>
        public override bool IsScannerEnabled => false;

        public override void Cancel()
        { }

        public override void CloseScanner()
        { }

        public override void Enrollment(EnrollmentStartup startup)
        { }

        public override void OpenScanner()
        { }

        /// <summary>
        /// Always reports FAIL with false so waiting callers still receive a completion.
        /// </summary>
        public override void Verification(StartupOfVerification startup)
        {
            RasiseVerificationCompleted(EnrollmentResult.FAIL, false);
        }
    }
}
