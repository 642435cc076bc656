/*
 * Two values, File and Folder; File is the default.
 */
namespace LANRAVAN.Infrastructure.Helpers
{
    public enum FileOrFolder
    {
        File,
        Folder
    }
}
