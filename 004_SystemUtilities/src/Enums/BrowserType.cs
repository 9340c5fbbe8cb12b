/*
 * Names browser kinds; None is the zero value a default instance holds.
 */
namespace SystemUtilities.Enums
{
    public enum BrowserType
    {
        None,
        Firefox,
        Chrome,
        Edge
    }
}
