/*
 * Result states of saving the settings, with EMPTY as the first value.
 */
namespace NorlaDex.Models
{
    public enum ApplicationSettingsMessages
    {
        EMPTY,
        SAVED,
        SAVE_ERROR
    }
}
