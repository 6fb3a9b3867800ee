/*
 * Template in the SUPREMA format. The shorter constructors chain down to the three-argument one,
 * so a template built with no arguments has finger UNKNOWN, null bytes and quality 0.
 */
namespace BiometricScanner.Fingerprints
{
    public class SupremaFingerprintTemplate : FingerprintTemplate
    {
        public SupremaFingerprintTemplate() : this(0)
        { }

        public SupremaFingerprintTemplate(uint enrollQuality) : this(
            FingerType.UNKNOWN,
            null,
            enrollQuality)
        { }

        public SupremaFingerprintTemplate(
        FingerType fingerType,
        byte[] templateBytes,
        uint quality) : base(FingerprintTemplateType.SUPREMA, fingerType, templateBytes, quality)
        {

        }
    }
}
