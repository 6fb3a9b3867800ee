// Stand-in for the FTDI USB reader chip and its driver (a device), for running the readers without hardware.
// The "device" is present when the environment variable FTDI_FRAMES holds frames (see FTDIReader).
using System;

namespace FTDIDriver
{
    public static class FTDIReaderFactory
    {
        public const string FramesVariable = "FTDI_FRAMES";

        /// <summary>
        /// Returns null when no device is connected, i.e. FTDI_FRAMES is unset or empty.
        /// </summary>
        public static FTDIReader OpenDefault()
        {
            var frames = Environment.GetEnvironmentVariable(FramesVariable);
            if (string.IsNullOrEmpty(frames))
            {
                return null;
            }

            return new FTDIReader(frames);
        }

        public static SerialFTDIReader OpenDefaultSerialFTDIReader()
        {
            var frames = Environment.GetEnvironmentVariable(FramesVariable);
            if (string.IsNullOrEmpty(frames))
            {
                return null;
            }

            return new SerialFTDIReader(frames);
        }
    }
}
