// Stand-in for the PC/SC smart-card stack with an ACS ACR1252U reader attached (a device), for running the reader without hardware.
// Inputs, read at each call: PCSC_READER = name of the attached reader (unset = none), PCSC_CARD = UID in hex of the card on it (unset = no card).
namespace PCSC.Iso7816
{
    public class CommandApdu
    {
        public CommandApdu(IsoCase isoCase, SCardProtocol protocol)
        {
            Case = isoCase;
            Protocol = protocol;
        }

        public IsoCase Case { get; private set; }
        public SCardProtocol Protocol { get; private set; }
        public byte CLA { get; set; }
        public InstructionCode Instruction { get; set; }
        public byte P1 { get; set; }
        public byte P2 { get; set; }

        /// <summary>
        /// Expected response length, 0 meaning 256.
        /// </summary>
        public int Le { get; set; }

        /// <summary>
        /// Case 2 short: CLA INS P1 P2 Le.
        /// </summary>
        public byte[] ToArray()
        {
            if (Le < 0 || Le > 256)
            {
                throw new System.ArgumentOutOfRangeException(nameof(Le), "Le must be 0 to 256 in a short APDU");
            }
            return new byte[] { CLA, (byte) Instruction, P1, P2, (byte) (Le == 256 ? 0 : Le) };
        }
    }
}
