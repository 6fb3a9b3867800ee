/*
 * Drives a card reader over an FTDI device. OpenReader opens the shared handle and subscribes to
 * its capture and error events. GetCardCode starts capturing on a background thread, and
 * DataCapturedEvent checks each frame's XOR checksum and reports a three-byte EM_MARINE card ID
 * before stopping capture. CloseReader cancels any capture first and refuses to close while the
 * device still reports a working state.
 */
using CardReaders.Cards;
using FTDIDriver;

namespace CardReaders
{
    public class DalsaVel : CardReader
    {
        /// <summary>
        /// Static, so every DalsaVel instance shares one device handle and one open/close state.
        /// </summary>
        private static FTDIReader _ftdiReader;

        private bool _enrollCardStarted;


        public override void OpenReader()
        {
            if (_ftdiReader != null)
            {
                RaiseException("Already opened");
                return;
            }
            _ftdiReader = FTDIReaderFactory.OpenDefault();
            if (_ftdiReader == null)
            {
                RaiseException("Device is not connected");
                return;
            }

            _ftdiReader.DataCaptured += DataCapturedEvent;
            _ftdiReader.ExceptionOccured += (sender, args) => RaiseException(args.Message);
        }

        public override void GetCardCode()
        {
            if (_ftdiReader == null)
            {
                RaiseException("You must open device");
                return;
            }
            // StartCapture runs on its own thread, so GetCardCode does not wait on it; results
            // arrive only through the DataCaptured handler.
            var thread = new System.Threading.Thread(() =>
            {
                _ftdiReader.StartCapture(1000);
            });
            // Set before Start so that a Cancel or captured frame arriving at once still sees
            // capture as started and calls StopCapture.
            _enrollCardStarted = true;
            thread.Start();
        }


        public override void CloseReader()
        {
            // Runs first so an active capture is stopped before the working-state check below.
            Cancel();
            if (_ftdiReader == null)
                return;
            if (_ftdiReader.CurrentState)
            {
                RaiseException("Cant close reader in working state, please cancel capturing");
                return;
            }

            _ftdiReader.CloseReader();
            _ftdiReader = null;
        }

        public override void CancelGetCardCode()
        {
            Cancel();
        }

        public override bool IsCardReaderEnabled
        {
            get { return _ftdiReader != null; }
            // Values passed to the setter are ignored; the enabled state depends only on whether
            // the shared handle exists.
            protected set { }
        }

        private void Cancel()
        {
            if (!_enrollCardStarted)
                return;
            if (_ftdiReader == null)
            {
                RaiseException("You must open device");
                return;
            }
            _ftdiReader.StopCapture();
            _enrollCardStarted = false;
        }

        private void DataCapturedEvent(object sender, DataCapturedEventArgs args)
        {
            if (args.Data == null)
                return;
            var message = args.Data;
            byte checkSum = 0;
            // The XOR of bytes 1 to 7 must equal byte 8, so the frame needs at least nine bytes;
            // for example, bytes 01 02 03 00 00 00 00 give 00.
            for (int i = 1; i <= 7; i++)
            {
                checkSum ^= message[i];
            }

            if (checkSum != message[8])
            {
                RaiseException("check sum not valid");
                Cancel();
                return;
            }

            // Bytes 5 to 7 of the frame form the card ID.
            var cardId = new byte[3]
            {
                message[5],
                message[6],
                message[7]
            };
            RaiseCodeCaptured(new RfidCard(cardId, CardType.EM_MARINE));
            // Stops capture after one card, so each GetCardCode reports at most one code.
            Cancel();
        }
    }
}
