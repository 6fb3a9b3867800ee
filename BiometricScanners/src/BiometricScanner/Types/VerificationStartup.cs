/*
 * Input for IBiometricScanner.Verification. The field is readonly, but it holds the caller's own
 * list, which stays mutable.
 */
using BiometricScanner.Fingerprints;
using System.Collections.Generic;

namespace BiometricScanner.Types
{
    public class VerificationStartup
    {
        public readonly IList<IFingerprintTemplate> Fingerprints;

        public VerificationStartup(IList<IFingerprintTemplate> fingerprints)
        {
            Fingerprints = fingerprints;
        }
    }
}
