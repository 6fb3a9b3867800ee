/*
 * A fingerprint enrolment: template bytes, finger by name, quality and maker as a string; the base
 * class adds ids and time.
 */
using BiometricScanner.Fingerprints;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NorlaDex.Models.DTO
{
    public class EnrollFingerprintRequestDto : EnrollRequestDto
    {
        public byte[] Template { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public FingerType Type { get; set; }
        public uint Quality { get; set; }
        public string Manufacturer { get; set; }
    }
}
