namespace NorlaDex.Models
{
    /// <summary>
    /// UI languages; the name, with '-' for '_', is the culture set at start.
    /// </summary>
    public enum Locales
    {
        en_US,
        ru_RU
    }
}
