/*
 * Base for card reader implementations: subclasses supply the open, close, read and cancel
 * operations and report outcomes through the two events by calling the protected raise helpers.
 */
using CardReaders.Cards;
using CardReaders.EventArgs;
using System;

namespace CardReaders
{
    public abstract class CardReader : ICardReader
    {

        public event EventHandler<CardCodeCapturedEventArgs> CardCodeCaptured;
        public event EventHandler<ExceptionOcceredEventArgs> ExceptionOccured;

        public abstract void CloseReader();

        public abstract void GetCardCode();

        public abstract void OpenReader();

        public abstract void CancelGetCardCode();

        public abstract bool IsCardReaderEnabled { get; protected internal set; }

        /// <summary>
        /// Subclasses call this when a card is read; with no subscribers the null-conditional
        /// invoke does nothing.
        /// </summary>
        protected void RaiseCodeCaptured(ICard card)
        {
            CardCodeCaptured?.Invoke(this, new CardCodeCapturedEventArgs(card));
        }

        /// <summary>
        /// Reports a failure as a message string rather than an exception object.
        /// </summary>
        protected void RaiseException(string message)
        {
            ExceptionOccured?.Invoke(this, new ExceptionOcceredEventArgs(message));
        }
    }
}
