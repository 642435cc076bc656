/*
 * Reads an artist and a title from a file name written as "Artist - Title". A name without the
 * separator is all title, with an empty artist.
 */
using IxleLia.Data;
using IxleLia.Services;

namespace IxleLia.Domain
{
    internal class FileNameParser : IFileNameParser, IService
    {
        private const string Separator = " - ";

        public Song SongPropertiesFromFileName(string fileName)
        {
            var name = (fileName ?? string.Empty).Trim();
            var separatorIndex = name.IndexOf(Separator, System.StringComparison.Ordinal);

            if (separatorIndex <= 0)
            {
                return new Song { ArtistName = string.Empty, SongName = name };
            }

            return new Song
            {
                ArtistName = name.Substring(0, separatorIndex).Trim(),
                SongName = name.Substring(separatorIndex + Separator.Length).Trim()
            };
        }
    }
}
