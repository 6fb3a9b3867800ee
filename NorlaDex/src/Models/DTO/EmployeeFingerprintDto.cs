/*
 * A fingerprint template as the cloud sends it. Type travels as its enum name, and Manufacturer is
 * a plain string here, unlike in EmployeeFingerprint.
 */
using System;
using BiometricScanner.Fingerprints;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NorlaDex.Models.DTO
{
    public class EmployeeFingerprintDto
    {
        public Guid Id { get; set; }
        public Guid EmployeeId { get; set; }
        public byte[] Template { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public FingerType Type { get; set; }
        public uint Quality { get; set; }
        public string Manufacturer { get; set; }
    }
}
