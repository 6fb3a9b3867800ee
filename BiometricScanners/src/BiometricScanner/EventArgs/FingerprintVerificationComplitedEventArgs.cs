/*
 * Carries a verification outcome to VerificationCompleted handlers, pairing the shared
 * EnrollmentResult with a separate success flag. Both values are fixed in the constructor.
 */
using BiometricScanners.Types;
using System;

namespace BiometricScanner.EventArgs
{
    public class FingerprintVerificationComplitedEventArgs : System.EventArgs
    {
        public EnrollmentResult Result { get; private set; }
        public bool VerifySucceed { get; private set; }

        public FingerprintVerificationComplitedEventArgs(EnrollmentResult result, bool verifySucceed)
        {
            Result = result;
            VerifySucceed = verifySucceed;
        }
    }
}
