/*
 * Contract the view models use for a fingerprint scanner. Init comes first. Enroll and
 * Verification start scanner work whose results arrive through the three events, and the arguments
 * of a completed enrolment are handed back to SendToServer.
 */
using System;
using System.Collections.Generic;
using BiometricScanner.EventArgs;
using BiometricScanner.Fingerprints;
using BiometricScanners;
using BiometricScanners.EventArgs;

namespace NorlaDex.Services
{
    public interface IBiometricEnrollService
    {
        event EventHandler<BmpCapturedEventArgs> BitmapCaptured;
        event EventHandler<EnrollmentCompletedEventArgs> EnrollmentCompleted;
        event EventHandler<FingerprintVerificationComplitedEventArgs> VerificationCompleted;

        bool IsScannerEnabled { get; }

        void Init(IBiometricScanner biometricScanner, ISelrinexCloudService selrinexCloudService);
        void Enroll(uint count);
        void Verification(IList<IFingerprintTemplate> fingerprints);
        void CancelEnroll();
        void SendToServer(EnrollmentCompletedEventArgs args, Guid employeeId, FingerType fingerType);
    }
}
