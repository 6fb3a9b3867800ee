/*
 * Reports itself as always enabled, accepts open, cancel and close calls without acting, and
 * answers every card-code request with an UNKNOWN_ERROR.
 */
using NLog;

namespace CardReaders
{
    public class Emulate_CardReader : CardReader
    {
        private static readonly Logger _logger;

        static Emulate_CardReader()
        {
            _logger = LogManager.GetCurrentClassLogger();
        }

        public override void OpenReader()
        {
        }

        public override void GetCardCode()
        {
            // No card is read here, so each request ends in this error instead of a code.
            RaiseException("UNKNOWN_ERROR");
        }

        public override bool IsCardReaderEnabled
        {
            get { return true; }
            // Assignments are discarded, so the getter keeps returning true.
            protected set { }
        }

        public override void CancelGetCardCode()
        {
        }

        public override void CloseReader()
        {
        }
    }
}
