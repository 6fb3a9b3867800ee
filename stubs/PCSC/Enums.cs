// Stand-in for the PC/SC smart-card stack with an ACS ACR1252U reader attached (a device), for running the reader without hardware.
// Inputs, read at each call: PCSC_READER = name of the attached reader (unset = none), PCSC_CARD = UID in hex of the card on it (unset = no card).
namespace PCSC
{
    public enum SCardScope
    {
        User,
        System
    }

    public enum SCardShareMode
    {
        Exclusive,
        Shared
    }

    public enum SCardProtocol
    {
        Unset = 0,
        T0 = 1,
        T1 = 2,
        Any = T0 | T1
    }

    public enum SCardReaderDisposition
    {
        Leave,
        Reset
    }
}
