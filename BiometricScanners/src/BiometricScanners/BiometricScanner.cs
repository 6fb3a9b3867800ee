/*
 * Shared base for scanner drivers. Subclasses implement opening, closing, enrollment, verification
 * and cancel, and they report results by calling the protected raise methods, which fire the
 * matching events with this scanner as sender. Only enrollment completion catches handler
 * exceptions and logs them through NLog; an exception thrown by a handler of any other event
 * propagates back into the subclass that raised it. PutFingerOn and TakeFingerOff have no raise
 * method here, and C# lets only the declaring class invoke a field-like event.
 */
using BiometricScanner.Fingerprints;
using BiometricScanners.EventArgs;
using BiometricScanners.Types;
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace BiometricScanners
{
    public abstract class BiometricScanner : IBiometricScanner
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public abstract bool IsScannerEnabled { get; }

        public abstract void OpenScanner();
        public abstract void CloseScanner();
        public abstract void Enrollment(EnrollmentStartup startup);
        public abstract void Verification(global::BiometricScanner.Types.VerificationStartup startup);
        public abstract void Cancel();

        public event EventHandler PutFingerOn;
        public event EventHandler TakeFingerOff;
        public event EventHandler<BmpCapturedEventArgs> BitmapCaptured;
        public event EventHandler<EnrollmentCompletedEventArgs> EnrollmentCompleted;
        public event EventHandler InitExceptionOccured;
        public event EventHandler<global::BiometricScanner.EventArgs.FingerprintVerificationComplitedEventArgs> VerificationCompleted;

        protected void RaiseBitmapCaptured(Bitmap image)
        {
            // With no subscribers, the null-conditional call skips the invoke, so the captured
            // bitmap goes unused.
            BitmapCaptured?.Invoke(this, new BmpCapturedEventArgs(image));
        }

        protected void RaiseEnrollmentCompleted(IList<IFingerprintTemplate> templates, EnrollmentResult result, ManufacturerBiometricScanner manufacturer, string errorMessage = "")
        {
            try
            {
                EnrollmentCompleted?.Invoke(this, new EnrollmentCompletedEventArgs(result, templates, manufacturer, errorMessage));

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "error call EnrollmentCompleted calback");
            }
        }

        protected void RaiseInitException()
        {
            InitExceptionOccured?.Invoke(this, new System.EventArgs());
        }

        protected void RasiseVerificationCompleted(EnrollmentResult result, bool verifySucceed)
        {
            VerificationCompleted?.Invoke(this, new global::BiometricScanner.EventArgs.FingerprintVerificationComplitedEventArgs(result, verifySucceed));
        }
    }
}
