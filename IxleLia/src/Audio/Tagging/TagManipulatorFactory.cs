using System.IO;
using IxleLia.Audio.Tagging;
using TagLib.Asf;

namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// Chooses a tag handler by file type. Checks run in order, so a file carrying several tag
    /// types gets the first match.
    /// </summary>
    public class TagManipulatorFactory
    {
        private readonly ProprietaryStringFrame _stringFrameCreator;
        private readonly ProprietaryBytesFrame _bytesFrameCreator;

        public TagManipulatorFactory(ProprietaryStringFrame stringFrameCreator, ProprietaryBytesFrame bytesFrameCreator)
        {
            _stringFrameCreator = stringFrameCreator;
            _bytesFrameCreator = bytesFrameCreator;
        }

        public TagManipulator GetFor(TagLib.File file)
        {
            if ((file.TagTypes & TagLib.TagTypes.Apple) == TagLib.TagTypes.Apple)
            {
                return new M4aTagManipulator(file, _stringFrameCreator);
            }

            // RIFF files are matched by file type before the ID3v2 check, so WAV files with ID3
            // tags still use the WAV handler.
            if (file is TagLib.Riff.File)
            {
                return new WavFileTagManipulator(file);
            }

            if ((file.TagTypes & TagLib.TagTypes.Id3v2) == TagLib.TagTypes.Id3v2)
            {
                return new Id3v2TagManipulator(file, _bytesFrameCreator);
            }

            if ((file.TagTypes & TagLib.TagTypes.Asf) == TagLib.TagTypes.Asf)
            {
                return new AsfTagManipulator(file);
            }

            if ((file.TagTypes& TagLib.TagTypes.Xiph) == TagLib.TagTypes.Xiph)
            {
                return new VorbisTagManipulator(file, _stringFrameCreator);
            }

            // Fallback handler that quietly ignores writes.
            return new UnrecognizedFileTypeTagManipulator(file);
        }
    }
}
