/*
 * The RIFF INFO chunk of a WAV file, through which its artist is read.
 */
namespace IxleLia.Audio.Tagging
{
    internal partial class WavFileTagManipulator
    {
        protected TagLib.Riff.InfoTag RiffInfoTag
        {
            get { return File.GetTag(TagLib.TagTypes.RiffInfo, true) as TagLib.Riff.InfoTag; }
        }
    }
}
