// Stand-in for the FTDI USB reader chip and its driver (a device), for running the readers without hardware.
// Event data: the bytes of one captured frame, and the message of a reader error.
using System;

namespace FTDIDriver
{
    public class DataCapturedEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }

        public DataCapturedEventArgs(byte[] data)
        {
            Data = data;
        }
    }

    public class ExceptionOccuredEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public ExceptionOccuredEventArgs(string message)
        {
            Message = message;
        }
    }
}
