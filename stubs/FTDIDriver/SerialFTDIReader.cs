// Stand-in for the FTDI USB reader chip and its driver (a device), for running the readers without hardware.
// The serial variant behaves like FTDIReader: same frames from FTDI_FRAMES, same capture rules.
namespace FTDIDriver
{
    public class SerialFTDIReader : FTDIReader
    {
        internal SerialFTDIReader(string frames) : base(frames)
        {
        }
    }
}
