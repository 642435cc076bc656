/*
 * Exception type for audio files rejected as too long to analyze.
 */
using System;

namespace IxleLia.Audio
{
    [Serializable]
    public class FileTooLongException : IxleLiaException
    {
        /// <summary>
        /// This is the only constructor, so the message text is always fixed.
        /// </summary>
        public FileTooLongException() : base("File is too long - only files up to 17 minutes long can be analyzed.") { }
    }
    
}
