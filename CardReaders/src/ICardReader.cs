/*
 * Card reader contract: open or close the device, start or cancel a read, and get results or
 * errors through events.
 */
using CardReaders.EventArgs;
using System;

namespace CardReaders
{
    public interface ICardReader
    {
        void OpenReader();
        void CloseReader();
        void GetCardCode();
        void CancelGetCardCode();

        event EventHandler<CardCodeCapturedEventArgs> CardCodeCaptured;
        event EventHandler<ExceptionOcceredEventArgs> ExceptionOccured;

        bool IsCardReaderEnabled { get; }
    }
}
