// Stand-in for the PC/SC smart-card stack with an ACS ACR1252U reader attached (a device), for running the reader without hardware.
// Inputs, read at each call: PCSC_READER = name of the attached reader (unset = none), PCSC_CARD = UID in hex of the card on it (unset = no card).
namespace PCSC.Iso7816
{
    /// <summary>
    /// Case 2 short: no command data, a response of up to 256 bytes expected (Le).
    /// </summary>
    public enum IsoCase
    {
        Case2Short
    }

    public enum InstructionCode : byte
    {
        GetData = 0xCA
    }
}
