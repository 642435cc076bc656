/*
 * Records the energy level of a time span within a song, compared by value.
 */
using System;

namespace IxleLia.Data
{
    public class SongEnergySegment
    {
        public SongEnergySegment()
        {

        }

        public SongEnergySegment(TimeSpan startTime, TimeSpan endTime, int energyLevel)
        {
            StartTime = startTime;
            EndTime = endTime;
            Energy = energyLevel;
        }

        public virtual TimeSpan StartTime { get; set; }

        public virtual TimeSpan EndTime { get; set; }

        public virtual int Energy { get; set; }

        /// <summary>
        /// Two segments are equal only when start, end and energy all match, e.g. 0:00–0:30 at
        /// energy 5 equals another 0:00–0:30 at 5 but not one at 6.
        /// </summary>
        public override bool Equals(object o)
        {
            var energyLevel = o as SongEnergySegment;
            if(energyLevel == null)
            {
                return false;
            }

            return StartTime == energyLevel.StartTime && EndTime == energyLevel.EndTime && Energy == energyLevel.Energy;
        }

        public override int GetHashCode()
        {
            // The hash combines the same three fields that Equals compares, so equal segments
            // always hash alike.
            return StartTime.GetHashCode() ^ EndTime.GetHashCode() ^ Energy.GetHashCode();
        }
    }
}
