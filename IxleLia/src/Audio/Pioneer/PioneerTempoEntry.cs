namespace IxleLia.Audio.Pioneer
{
    /// <summary>
    /// One TEMPO entry from a track's beat grid; StartTime is in seconds.
    /// </summary>
    public class PioneerTempoEntry
    {
        public double StartTime
        {
            get;
            set;
        }

        public double Tempo
        {
            get;
            set;
        }

        public string Meter
        {
            get;
            set;
        }

        public int BeatNumberInBar
        {
            get;
            set;
        }
    }
}
