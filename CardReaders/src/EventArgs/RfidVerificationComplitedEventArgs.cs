/*
 * Event data pairing a verification result flag with the code bytes it concerns; both are fixed at
 * construction.
 */
using System;

namespace CardReaders.EventArgs
{
    public class RfidVerificationComplitedEventArgs : System.EventArgs
    {
        public bool VerifySucceed { get; private set; }
        public byte[] Code { get; private set; }

        public RfidVerificationComplitedEventArgs(bool verifySucceed, byte[] code)
        {
            VerifySucceed = verifySucceed;
            Code = code;
        }
    }
}
