namespace CardReaders.Cards
{
    /// <summary>
    /// モデル：カードの種類を定義する列挙型。
    /// </summary>
    public enum CardType
    {
        /// <summary>
        /// Only EM_MARINE and the Mifare values get specific card classes.
        /// </summary>
        EM_MARINE,
        MIFARE_CLASSIC,
        MIFARE_CLASSIC_1K,
        MIFARE_PLUS,
        MIFARE,
        UNKNOWN
    }
}
