/*
 * Supplies file paths of songs flagged as having audio issues.
 */
using System.Collections.Generic;

namespace IxleLia.Domain
{
    public interface ISongsWithAudioIssuesFilePathsProvider
    {
        IEnumerable<string> SongsWithAudioIssuesFilePaths { get; }
    }
}
