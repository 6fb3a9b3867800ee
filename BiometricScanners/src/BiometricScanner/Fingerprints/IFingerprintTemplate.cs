/*
 * Read-only view of a template except TemplateBytes, whose public setter lets any caller replace
 * the raw data.
 */
namespace BiometricScanner.Fingerprints
{
    public interface IFingerprintTemplate
    {
        FingerprintTemplateType TemplateType { get; }
        FingerType FingerType { get; }
        byte[] TemplateBytes { get; set; }
        uint Quality { get; }
    }
}
