/*
 * A stored template with finger, quality and maker; here the maker is an enum, not the DTO's
 * string.
 */
using System;
using BiometricScanner.Fingerprints;
using BiometricScanners;

namespace NorlaDex.Models
{
    public class EmployeeFingerprint
    {
        public Guid Id { get; set; }
        public Guid EmployeeId { get; set; }
        public FingerType Type { get; set; }
        public uint Quality { get; set; }
        public ManufacturerBiometricScanner Manufacturer { get; set; }
        public byte[] Template { get; set; }
    }
}
