/*
 * Lists the selectable languages; English, the zero value, is the default.
 */
namespace SystemUtilities.Enums
{
    public enum AvailableLanguages
    {
        English,
        Deutsch,
        Español
    }
}
