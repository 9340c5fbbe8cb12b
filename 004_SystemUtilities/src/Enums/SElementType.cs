/*
 * Classifies elements as file, folder, free space or unscanned space.
 */
namespace SystemUtilities.Enums
{
    public enum SElementType
    {
        File,
        Folder,
        FreeSpace,
        UnScannedSpace
    }
}
