/*
 * Names the ten fingers plus UNKNOWN. SupremaFingerprintTemplate falls back to UNKNOWN when it is
 * built without a finger.
 */
namespace BiometricScanner.Fingerprints
{
    public enum FingerType
    {
        LEFT_THUMB,
        LEFT_INDEX,
        LEFT_MIDDLE,
        LEFT_RING,
        LEFT_LITTLE,
        RIGHT_THUMB,
        RIGHT_INDEX,
        RIGHT_MIDDLE,
        RIGHT_RING,
        RIGHT_LITTLE,
        UNKNOWN

    }
}
