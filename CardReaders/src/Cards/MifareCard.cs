/*
 * Mifare card whose code renders as uppercase hex in both string forms.
 */
namespace CardReaders.Cards
{
    public class MifareCard : Card
    {
        public MifareCard(byte[] code, CardType type) : base(code, type)
        {
        }

        /// <summary>
        /// Конвертировать код карты в hex строку
        /// </summary>
        public override string GetHexStringCode()
        {
            // データ列を16進文字列に変換する
            return string.Join(string.Empty, System.Array.ConvertAll<byte, string>(Code, b => b.ToString("X2")));
        }

        /// <summary>
        /// Delegates to the hex form, so bytes {0x0A, 0xFF} give "0AFF" from either method.
        /// </summary>
        public override string GetStringCode()
        {
            return GetHexStringCode();
        }
    }
}
