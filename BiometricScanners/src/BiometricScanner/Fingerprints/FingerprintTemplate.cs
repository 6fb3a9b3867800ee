/*
 * Base for vendor-specific fingerprint templates, holding the format, finger, raw bytes and
 * quality behind IFingerprintTemplate. Subclasses fix the format by passing it to the
 * four-argument constructor. Outside this assembly and subclasses, only TemplateBytes can be
 * replaced, because the other setters are protected internal.
 */
namespace BiometricScanner.Fingerprints
{
    public abstract class FingerprintTemplate : IFingerprintTemplate
    {
        private FingerprintTemplateType _templateType;
        private FingerType _fingerType;
        private uint _quality;
        private byte[] _templateBytes;

        /// <summary>
        /// Leaves every field at its default: format SUPREMA and finger LEFT_THUMB, as the first
        /// enum members, with null bytes and quality 0.
        /// </summary>
        public FingerprintTemplate()
        {

        }

        public FingerprintTemplate(FingerprintTemplateType templateType, FingerType fingerType, byte[] templateBytes, uint quality)
        {
            TemplateType = templateType;
            FingerType = fingerType;
            TemplateBytes = templateBytes;
            Quality = quality;
        }

        public FingerprintTemplateType TemplateType
        {
            get => _templateType;
            protected internal set => _templateType = value;
        }

        public FingerType FingerType
        {
            get => _fingerType;
            protected internal set => _fingerType = value;
        }

        public byte[] TemplateBytes
        {
            get => _templateBytes;
            // Keeps the caller's array reference without copying, so later writes to that array
            // show through this template.
            set => _templateBytes = value;
        }

        public uint Quality
        {
            get => _quality;
            protected internal set => _quality = value;
        }
    }
}
