/*
 * Result of an enrollment run as handed to EnrollmentCompleted handlers: the outcome, the
 * templates produced, the scanner vendor and an error text. All four values are fixed at
 * construction.
 */
using BiometricScanner.Fingerprints;
using BiometricScanners.Types;
using System;
using System.Collections.Generic;

namespace BiometricScanners.EventArgs
{
    public class EnrollmentCompletedEventArgs : System.EventArgs
    {
        public EnrollmentResult Result { get; private set; }
        public IList<IFingerprintTemplate> FingerprintTemplates { get; private set; }
        public ManufacturerBiometricScanner Manufacturer { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Defaults to a failure with an empty template list, vendor UNKNOWN and an empty message,
        /// so FingerprintTemplates is not null through this constructor.
        /// </summary>
        public EnrollmentCompletedEventArgs() :
            this(EnrollmentResult.FAIL,
                new List<IFingerprintTemplate>(),
                ManufacturerBiometricScanner.UNKNOWN,
                string.Empty)
        { }

        public EnrollmentCompletedEventArgs(EnrollmentResult result, IList<IFingerprintTemplate> fingerprintTemplates, ManufacturerBiometricScanner manufacturer, string errorMessage = "")
        {
            Result = result;
            FingerprintTemplates = fingerprintTemplates;
            Manufacturer = manufacturer;
            ErrorMessage = errorMessage;
        }
    }
}
