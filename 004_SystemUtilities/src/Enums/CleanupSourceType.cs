/*
 * Tells apart two cleanup sources: a Windows folder or a browser file.
 */
namespace SystemUtilities.Enums
{
    public enum CleanupSourceType
    {
         WindowsFolder,
         BrowserFile
    }
}
