using IxleLia.Data;
using IxleLia.Services;
using System;
using System.Globalization;
using System.Xml.Linq;

namespace IxleLia.Audio.Pioneer
{
    /// <summary>
    /// Builds rekordbox POSITION_MARK elements from energy segments.
    /// </summary>
    class PioneerCuePointElementBuilder : IPioneerCuePointElementBuilder, IService
    {
        public XElement Create(SongEnergySegment segment, int cuePointIndex)
        {
            var element = new XElement(CuePointElementName);

            // Setting an empty value forces an explicit closing tag instead of a self-closing
            // element.
            element.Value = "";

            element.SetAttributeValue("Name", "Energy " + segment.Energy.ToString());
            element.SetAttributeValue("Type", RegularCuePointType);
            // Start is in seconds with a "." decimal separator, e.g. 90500 ms gives "90.5".
            element.SetAttributeValue("Start", (segment.StartTime.TotalMilliseconds / 1000).ToString(CultureInfo.InvariantCulture));
            element.SetAttributeValue("Num", cuePointIndex);

            return element;
        }

        public const string CuePointElementName = "POSITION_MARK";

        #region Cue Type Values

        /// <summary>
        /// Type values that the collection format uses for cue kinds.
        /// </summary>
        public const string RegularCuePointType = "0";
        public const string FadeInCuePointType = "1";
        public const string FadeOutCuePointType = "2";
        public const string LoadCuePointType = "3";
        public const string LoopCuePointType = "4";

        #endregion
    }
}
