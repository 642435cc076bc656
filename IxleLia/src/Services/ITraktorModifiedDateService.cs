using System;

namespace IxleLia.Services
{
    public interface ITraktorModifiedDateService
    {
        /// <summary>
        /// The TimeSpan that is added when cue points are set.
        /// </summary>
        TimeSpan TimeToAddWhenSettingCuePoints { get;  }
        void WriteModifiedDateForTagEditing(string filePath);
    }
}
