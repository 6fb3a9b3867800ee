/*
 * Adapts a serial FTDI card reader to the CardReader base class. OpenReader opens the default
 * device and wires its data and error events. GetCardCode starts capture on a background thread,
 * and DataCapturedEvent checks each response frame, raises the card code and stops capture. The
 * device handle is static, so all instances share it, and GetCardCode and CloseReader need
 * OpenReader first. CloseReader cancels any capture, then releases and clears the handle so the
 * reader can be opened again, unless the device still reports a working state.
 */
using System;
using FTDIDriver;
using NLog;
using CardReaders.Cards;
using System.Threading;

namespace CardReaders
{
    public class FTDI_7941w_CardReader : CardReader
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static SerialFTDIReader _ftdiReader;

        /// <summary>
        /// True from GetCardCode until Cancel runs; Cancel returns early when it is false, so
        /// StopCapture is only called after a capture was started.
        /// </summary>
        private bool _enrollCardStarted;


        public override void OpenReader()
        {
            _logger.Info("FTDI_7941w_CardReader: start init");
            if (_ftdiReader != null)
            {
                RaiseException("ALREADY_OPENED");
                return;
            }

            _ftdiReader = FTDIReaderFactory.OpenDefaultSerialFTDIReader();

            if (_ftdiReader == null)
            {
                RaiseException("DEVICE_NOT_CONNECTED");
                return;
            }

            _ftdiReader.DataCaptured += DataCapturedEvent;
            _ftdiReader.ExceptionOccured += (sender, args) =>
            {
                RaiseException(args.Message);
            };

            _logger.Info("FTDI_7941w_CardReader - end init");
        }

        public override void GetCardCode()
        {
            _logger.Info("FTDI_7941w_CardReader - get card code call");
            if (_ftdiReader == null)
            {
                RaiseException("DEVICE_NOT_OPENED");
                return;
            }

            // Capture runs on its own thread, so GetCardCode returns at once and the result
            // arrives later through DataCapturedEvent.
            var enrollThread = new Thread(() =>
            {
                _ftdiReader.StartCapture(1000);
            });

            // The flag is set before the thread starts, so a cancel issued right after this call
            // still reaches StopCapture.
            _enrollCardStarted = true;
            enrollThread.Start();
        }

        public override void CloseReader()
        {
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
            // The setter ignores its value; enabled means only that a device handle is held.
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
            _logger.Info("FTDI_7941w_CardReader - data captured event detected");
            if (args.Data == null)
                return;

            var data = args.Data;

            // The status is the byte at index 3. Any value other than 0x81 raises FAIL_RETURN_CODE
            // and stops capture.
            var statusCode = data[3];
            if (statusCode != 0x81)
            {
                _logger.Error("FTDI_7941w_CardReader - error read card code, returnes status: " + statusCode);
                RaiseException("FAIL_RETURN_CODE");
                Cancel();
                return;
            }
            //<STX>0x81<len><Data><check sym>

            byte check = 0;
            
            // The checksum is the XOR of every byte from index 2 up to, but not including, the
            // last byte. For example, 0x81, 0x02, 0x10, 0x20 give 0xB3, which must equal the final
            // byte.
            for (int i = 2; i < data.Length - 1; i++)
            {
                check ^= data[i];
            }

            if (check != data[data.Length - 1])
            {
                _logger.Error(string.Format("FTDI_7941w_CardReader - error read card code, check sym not valid: result={0}, required, {1}", check, data[data.Length - 1]));
                RaiseException("CHECKSUM_ERROR");
                Cancel();
                return;
            }

            // Byte 4 holds the card data length, and the data starts at index 5, so a length of 4
            // copies indexes 5 to 8.
            var length = data[4];
            var cardData = new byte[length];
            
            Array.Copy(data, 5, cardData, 0, length);

            // Capture is also cancelled after a valid read, so it stops once a card code has been
            // delivered.
            RaiseCodeCaptured(new MifareCard(cardData, CardType.MIFARE_CLASSIC));
            Cancel();
        }
    }
}
