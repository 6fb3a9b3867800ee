/*
 * Adapts one IBiometricScanner for the pages. Init stores the scanner and the cloud service,
 * re-raises the scanner's three events as this service's own, and then opens the scanner. Enroll,
 * Verification and CancelEnroll pass straight through to the scanner, wrapping their arguments in
 * startup objects where needed. SendToServer turns a completed enrolment into a single
 * EmployeeFingerprint record and posts it through the cloud service.
 */
using BiometricScanner.EventArgs;
using BiometricScanner.Fingerprints;
using BiometricScanner.Types;
using BiometricScanners;
using BiometricScanners.EventArgs;
using BiometricScanners.Types;
using NLog;
using System.Collections.Generic;
using System.Linq;
using NorlaDex.Models;

namespace NorlaDex.Services.EnrollServices
{
    /// <summary>
    /// Wraps one fingerprint scanner: enrolment and verification go to the scanner, and its events
    /// are handed on to the pages.
    /// </summary>
    public class BiometricEnrollService : IBiometricEnrollService
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private IBiometricScanner _biometricScanner;
        private ISelrinexCloudService _selrinexCloudService;

        /// <summary>
        /// Must be called before any other member, since they all use the scanner and cloud
        /// service set here.
        /// </summary>
        public void Init(IBiometricScanner biometricScanner, ISelrinexCloudService selrinexCloudService)
        {
            _logger.Info("BiometricEnrollService - start init");
            _biometricScanner = biometricScanner;
            _selrinexCloudService = selrinexCloudService;
            // Each lambda reads this service's event field when the scanner raises, so page
            // handlers added after Init still receive events. When nobody is subscribed, the
            // null-conditional makes the forward do nothing. Each call to Init attaches another
            // set of these lambdas.
            _biometricScanner.BitmapCaptured += (sender, e) => BitmapCaptured?.Invoke(sender, e);
            _biometricScanner.EnrollmentCompleted += (sender, e) => EnrollmentCompleted?.Invoke(sender, e);
            _biometricScanner.VerificationCompleted += (sender, e) => VerificationCompleted?.Invoke(sender, e);
            // The scanner is opened only after the forwarding handlers are attached, so events it
            // raises right after opening are not lost.
            _biometricScanner.OpenScanner();
        }

        public bool IsScannerEnabled
        {
            get { return _biometricScanner.IsScannerEnabled; }
        }

        public event System.EventHandler<BmpCapturedEventArgs> BitmapCaptured;
        public event System.EventHandler<EnrollmentCompletedEventArgs> EnrollmentCompleted;
        public event System.EventHandler<FingerprintVerificationComplitedEventArgs> VerificationCompleted;

        public void Enroll(uint count)
        {
            _logger.Info("BiometricEnrollService - start enroll, count: " + count);
            _biometricScanner.Enrollment(new EnrollmentStartup(count));
        }

        public void Verification(IList<IFingerprintTemplate> fingerprints)
        {
            _logger.Info("BiometricEnrollService - start verification");
            _biometricScanner.Verification(new VerificationStartup(fingerprints));
        }

        public void CancelEnroll()
        {
            _logger.Info("BiometricEnrollService - cancel enroll");
            _biometricScanner.Cancel();
        }

        /// <summary>
        /// Sends the best of the captured templates as the employee's fingerprint for the finger.
        /// </summary>
        public void SendToServer(EnrollmentCompletedEventArgs args, System.Guid employeeId, FingerType fingerType)
        {
            _logger.Info("BiometricEnrollService - start send to server");
            // The template with the highest Quality wins. For qualities 40, 85 and 70 the one with
            // 85 is sent. OrderByDescending is stable, so among equal qualities the earliest wins.
            // First throws InvalidOperationException on an empty list, so args must hold at least
            // one template.
            var template = args.FingerprintTemplates.OrderByDescending(x => x.Quality).First();
            var enrollFingerprintRequests = new List<EmployeeFingerprint>
            {
                new EmployeeFingerprint
                {
                    // A new Id is made on every call, so sending the same enrolment twice creates
                    // two separate records.
                    Id = System.Guid.NewGuid(),
                    EmployeeId = employeeId,
                    Type = fingerType,
                    Quality = template.Quality,
                    Manufacturer = args.Manufacturer,
                    Template = template.TemplateBytes
                }
            };
            // Any exception from the cloud call goes to the caller, and the success line below is
            // logged only once this returns.
            _selrinexCloudService.SendEnrollFingerprintRequests(enrollFingerprintRequests);
            _logger.Info("BiometricEnrollService - send to server success");
        }
    }
}
