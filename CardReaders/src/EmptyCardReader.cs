/*
 * Reader placeholder that always reports disabled, where every operation does nothing and no event
 * is raised.
 */
namespace CardReaders
{
    public class EmptyCardReader : CardReader
    {
        /// <summary>
        /// The setter discards values, so the property stays false.
        /// </summary>
        public override bool IsCardReaderEnabled
        {
            get { return false; }
            protected internal set { }
        }

        public override void CancelGetCardCode()
        {
        }

        public override void CloseReader()
        {
        }

        public override void GetCardCode()
        {
        }

        public override void OpenReader()
        {
        }
    }
}
