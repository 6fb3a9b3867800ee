/*
 * Reads the UID of a contactless card through a PC/SC reader and reports it as a MIFARE card.
 * OpenReader establishes a system-scope context and picks the first reader whose name contains
 * "PICC"; GetCardCode then starts a background thread that polls that reader with the context and
 * name OpenReader set. Each poll connects, sends a GET DATA command and raises RaiseCodeCaptured
 * on returned data. Errors and the timeout go through RaiseException, CancelGetCardCode clears the
 * flag the polling loop checks, and CloseReader releases the context.
 */
using PCSC;
using PCSC.Exceptions;
using PCSC.Iso7816;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CardReaders
{
    public class ACR1252U_M1_CardReader : CardReader
    {
        /// <summary>
        /// Stays empty until OpenReader finds a PICC reader; the polling thread connects by this
        /// name.
        /// </summary>
        private string _readerName = string.Empty;
        private ISCardContext _context;
        private bool _isCardReaderEnabled;
        private bool _scanCardStarted;
        private Thread _mCaptureThread;
        /// <summary>
        /// Raised once per accepted GetCardCode call; each polling thread compares it with the id
        /// it captured.
        /// </summary>
        private int _scanId;
        private System.Threading.Timer _timer;
        /// <summary>
        /// Total polling budget in milliseconds, split into 500 ms steps by GetCardCode.
        /// </summary>
        private const int TIMEOUT = 30000;

        public override void OpenReader()
        {
            // A retry after a failed open releases the context of the earlier attempt.
            _context?.Dispose();
            _context = ContextFactory.Instance.Establish(SCardScope.System);
            var readerNames = _context.GetReaders();

            if (NoReaderFound(readerNames))
            {
                RaiseException("Device is not connected");
                return;
            }
            // FirstOrDefault yields null when no name contains "PICC", which the next check
            // reports as not connected.
            _readerName = readerNames.Where(x => x.Contains("PICC")).ToList().FirstOrDefault();

            if (string.IsNullOrEmpty(_readerName))
            {
                RaiseException("Device is not connected");
                return;
            }

            _isCardReaderEnabled = true;
        }
        public override bool IsCardReaderEnabled
        {
            get => _isCardReaderEnabled;
            // The setter does nothing, so the value only follows the field set by OpenReader.
            protected set { }
        }

        public override void CancelGetCardCode()
        {
            // The loop sees this only at the top of its next pass, so an attempt in progress
            // finishes and sleeps first; no event is raised for a cancel.
            _scanCardStarted = false;
        }

        public override void CloseReader()
        {
            _context.Release();
            _context.Dispose();
        }

        public override void GetCardCode()
        {
            // A second call while a scan runs is refused rather than queued.
            if (_scanCardStarted)
            {
                RaiseException("Alerdy scan card started");
                return;
            }
                
            // Each scan has its own id, so a cancelled scan's thread stops even when a new scan
            // has set the flag again before its next check.
            var scanId = ++_scanId;
            _scanCardStarted = true;

            var iterCount = 0;
            var iterTimeout = 500;
            // 30000 / 500 = 60, and the check below fires once iterCount exceeds 60, so up to 61
            // polls (about 30.5 s) run before TIMEOUT.
            var maxIterCount = TIMEOUT / iterTimeout;

            _mCaptureThread = new Thread(() =>
                {
                    while (_scanCardStarted && scanId == _scanId)
                    {
                        try
                        {
                            if (iterCount > maxIterCount)
                            {
                                RaiseException("TIMEOUT");
                                break;
                            }
                            // Connecting anew on every pass lets a card placed after the scan
                            // began be picked up.
                            using (var iso7816 = _context.ConnectReader(_readerName, SCardShareMode.Shared, SCardProtocol.Any))
                            {
                                // Case2Short with Le 0 sends no data and asks for a response; with
                                // P1 0x00 this fetches the card's UID, as the console line below
                                // says.
                                var apdu = new CommandApdu(IsoCase.Case2Short, iso7816.Protocol)
                                {
                                    CLA = 0xFF,
                                    Instruction = InstructionCode.GetData,
                                    P1 = 0x00,
                                    P2 = 0x00, 
                                    Le = 0x00
                                };
                                using (iso7816.Transaction(SCardReaderDisposition.Leave))
                                {
                                    Console.WriteLine(@"Retrieving the UID .... ");

                                    var receiveBuffer = new byte[256];
                                    var command = apdu.ToArray();


                                    var sendPci = SCardPCI.GetPci(iso7816.Protocol);
                                    var receivePci = new SCardPCI();
                                    var bytesReceived = iso7816.Transmit(sendPci, command, command.Length, receivePci, receiveBuffer, receiveBuffer.Length);
                                    

                                    var responseApdu = new ResponseApdu(receiveBuffer, bytesReceived, IsoCase.Case2Short, iso7816.Protocol);
                                    // A reply with status bytes only has no data, so the loop
                                    // tries again after the sleep.
                                    if (responseApdu.HasData)
                                    {
                                        var cardCode = responseApdu.GetData();
                                        RaiseCodeCaptured(new Cards.MifareCard(cardCode, Cards.CardType.MIFARE));
                                        break;
                                    }
                                }
                            }
                        }
                        catch (RemovedCardException)
                        {
                        }
                        catch (Exception ex)
                        {
                            RaiseException($"Error scan card, {ex.Message}");
                            break;
                        }
                        finally
                        {
                            // Runs after every attempt, including the break paths, so after a
                            // capture or an error the thread still waits 500 ms before clearing
                            // the flag.
                            Thread.Sleep(iterTimeout);
                            iterCount++;
                        }
                    }
                    // Cleared on every exit path of the current scan so a later GetCardCode call is
                    // accepted again; a replaced scan leaves the new scan's flag alone.
                    if (scanId == _scanId)
                    {
                        _scanCardStarted = false;
                    }
                })
            {
                // A background thread does not keep the process alive while it polls.
                IsBackground = true
            };

            _mCaptureThread.Start();

        }

        private static bool NoReaderFound(ICollection<string> readerNames)
        {
            // A null or empty list both count as no reader connected.
            return readerNames == null || readerNames.Count < 1;
        }

    }
}
