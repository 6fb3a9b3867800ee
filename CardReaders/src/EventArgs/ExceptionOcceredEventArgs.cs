/*
 * Carries an error message to ExceptionOccured subscribers.
 */
namespace CardReaders.EventArgs
{
    public class ExceptionOcceredEventArgs
    {
        public string Message { get; private set; }

        public ExceptionOcceredEventArgs(string message)
        {
            Message = message;
        }
    }
}
