/*
 * Builds a Song's properties by parsing a file name.
 */
using IxleLia.Data;

namespace IxleLia.Domain
{
    public interface IFileNameParser
    {
        Song SongPropertiesFromFileName(string fileName);
    }
}
