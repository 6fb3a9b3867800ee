// Stand-in for the Suprema fingerprint scanner (a device), for running enrollment and verification without hardware.
// Input: FINGERPRINT_SCANNER_FINGER = the finger on the scanner as "<template hex>:<quality 0-100>",
// e.g. "0102030405060708:80"; unset or empty means no finger. It is read at each capture.
using BiometricScanner.Fingerprints;
using BiometricScanners.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using StartupOfVerification = BiometricScanner.Types.VerificationStartup;

namespace BiometricScanners
{
    public class SupremaBiometricScanner : BiometricScanner
    {
        public const string FingerVariable = "FINGERPRINT_SCANNER_FINGER";

        private const int CapturePauseMs = 200;
        private const int ImageSize = 16;

        private readonly object _sync = new object();
        private bool _isScannerEnabled;
        private bool _running;
        private int _run;

        public override bool IsScannerEnabled
        {
            get
            {
                lock (_sync)
                {
                    return _isScannerEnabled;
                }
            }
        }

        public override void OpenScanner()
        {
            lock (_sync)
            {
                _isScannerEnabled = true;
            }
        }

        public override void CloseScanner()
        {
            lock (_sync)
            {
                StopRun();
                _isScannerEnabled = false;
            }
        }

        /// <summary>
        /// Stops the current enrollment or verification; no completion arrives for it afterwards.
        /// </summary>
        public override void Cancel()
        {
            lock (_sync)
            {
                StopRun();
            }
        }

        /// <summary>
        /// Returns at once; the captures run on a background thread and end with EnrollmentCompleted.
        /// </summary>
        public override void Enrollment(EnrollmentStartup startup)
        {
            int run;
            string error;
            lock (_sync)
            {
                error = TryStartRun(out run);
            }
            if (error != null)
            {
                RaiseEnrollmentCompleted(new List<IFingerprintTemplate>(), EnrollmentResult.FAIL, ManufacturerBiometricScanner.SUPREMA, error);
                return;
            }

            StartThread(() => Enroll(run, startup.Count));
        }

        /// <summary>
        /// Returns at once; the finger is read on a background thread and compared with the given
        /// templates.
        /// </summary>
        public override void Verification(StartupOfVerification startup)
        {
            int run;
            string error;
            lock (_sync)
            {
                error = TryStartRun(out run);
            }
            if (error != null)
            {
                RasiseVerificationCompleted(EnrollmentResult.FAIL, false);
                return;
            }

            StartThread(() => Verify(run, startup.Fingerprints));
        }

        private void Enroll(int run, uint count)
        {
            var templates = new List<IFingerprintTemplate>();
            for (uint i = 0; i < count; i++)
            {
                Thread.Sleep(CapturePauseMs);
                if (!IsCurrentRun(run))
                {
                    return;
                }

                byte[] templateBytes;
                uint quality;
                var error = ReadFinger(out templateBytes, out quality);
                if (error != null)
                {
                    Finish(run, () => RaiseEnrollmentCompleted(new List<IFingerprintTemplate>(), EnrollmentResult.FAIL, ManufacturerBiometricScanner.SUPREMA, error));
                    return;
                }

                RaiseBitmapCaptured(MakeImage(templateBytes));
                templates.Add(new SupremaFingerprintTemplate(FingerType.UNKNOWN, templateBytes, quality));
            }

            Finish(run, () => RaiseEnrollmentCompleted(templates, EnrollmentResult.SUCCESS, ManufacturerBiometricScanner.SUPREMA));
        }

        private void Verify(int run, IList<IFingerprintTemplate> fingerprints)
        {
            Thread.Sleep(CapturePauseMs);
            if (!IsCurrentRun(run))
            {
                return;
            }

            byte[] templateBytes;
            uint quality;
            // A finger matches here only when its template bytes equal a stored template byte for
            // byte. A real fingerprint matcher instead scores two templates of the same finger by
            // similarity, because separate captures of one finger rarely give identical bytes.
            var matched = ReadFinger(out templateBytes, out quality) == null
                && fingerprints != null
                && fingerprints.Any(x => x != null && x.TemplateBytes != null && x.TemplateBytes.SequenceEqual(templateBytes));

            Finish(run, () => RasiseVerificationCompleted(matched ? EnrollmentResult.SUCCESS : EnrollmentResult.FAIL, matched));
        }

        /// <summary>
        /// Returns null when a run was started, else the reason it was not.
        /// </summary>
        private string TryStartRun(out int run)
        {
            run = _run;
            if (!_isScannerEnabled)
            {
                return "Scanner is not opened";
            }
            if (_running)
            {
                return "Scanner is busy";
            }
            _running = true;
            _run++;
            run = _run;
            return null;
        }

        private void StopRun()
        {
            _running = false;
            _run++;
        }

        private bool IsCurrentRun(int run)
        {
            lock (_sync)
            {
                return _running && _run == run;
            }
        }

        /// <summary>
        /// Raises the completion under the lock, so that once Cancel has returned none can arrive.
        /// </summary>
        private void Finish(int run, Action raiseCompletion)
        {
            lock (_sync)
            {
                if (!_running || _run != run)
                {
                    return;
                }
                _running = false;
                raiseCompletion();
            }
        }

        private static void StartThread(ThreadStart work)
        {
            var thread = new Thread(work)
            {
                IsBackground = true
            };
            thread.Start();
        }

        /// <summary>
        /// Reads the finger on the scanner; returns null on success, else what is wrong.
        /// </summary>
        private static string ReadFinger(out byte[] templateBytes, out uint quality)
        {
            templateBytes = null;
            quality = 0;
            var finger = Environment.GetEnvironmentVariable(FingerVariable);
            if (string.IsNullOrWhiteSpace(finger))
            {
                return "No finger on the scanner";
            }

            var separator = finger.LastIndexOf(':');
            if (separator < 0)
            {
                return "Finger is not in the form <template hex>:<quality>";
            }

            var hex = finger.Substring(0, separator).Replace(" ", string.Empty);
            if (hex.Length == 0 || hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
            {
                return "Finger template is not valid hex";
            }
            if (!uint.TryParse(finger.Substring(separator + 1).Trim(), out quality) || quality > 100)
            {
                return "Finger quality must be 0 to 100";
            }

            templateBytes = new byte[hex.Length / 2];
            for (int i = 0; i < templateBytes.Length; i++)
            {
                templateBytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return null;
        }

        /// <summary>
        /// A small grayscale image whose pixels repeat the template bytes row by row.
        /// </summary>
        private static Bitmap MakeImage(byte[] templateBytes)
        {
            var image = new Bitmap(ImageSize, ImageSize);
            for (int y = 0; y < ImageSize; y++)
            {
                for (int x = 0; x < ImageSize; x++)
                {
                    // Pixels are made from the template bytes rather than from a captured finger
                    // image as on a real scanner. With an 8-byte template, for example, each row
                    // of 16 pixels shows the 8 gray levels twice.
                    var gray = templateBytes[(y * ImageSize + x) % templateBytes.Length];
                    image.SetPixel(x, y, Color.FromArgb(gray, gray, gray));
                }
            }
            return image;
        }
    }
}
