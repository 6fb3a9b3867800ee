/*
 * Contract every scanner driver exposes: open and close, Enrollment, Verification and Cancel, plus
 * events for finger prompts, captured images, results and init failure. The alias and the global::
 * qualifiers are needed because, inside BiometricScanners, the name BiometricScanner resolves to
 * the abstract class rather than to the namespace of that name.
 */
using BiometricScanner.Fingerprints;
using BiometricScanners.EventArgs;
using BiometricScanners.Types;
using System;
using StartupOfVerification = BiometricScanner.Types.VerificationStartup;

namespace BiometricScanners
{
    public interface IBiometricScanner
    {
        void OpenScanner();
        void CloseScanner();
        void Enrollment(EnrollmentStartup startup);
        void Cancel();
        void Verification(StartupOfVerification startup);


        bool IsScannerEnabled { get; }

        event EventHandler PutFingerOn;
        event EventHandler TakeFingerOff;
        event EventHandler<BmpCapturedEventArgs> BitmapCaptured;
        event EventHandler<EnrollmentCompletedEventArgs> EnrollmentCompleted;
        event EventHandler<global::BiometricScanner.EventArgs.FingerprintVerificationComplitedEventArgs> VerificationCompleted;
        event EventHandler InitExceptionOccured;

    }
}
