using System;
using IxleLia.Data;
using System.Globalization;

namespace IxleLia.Audio
{
    public class EnergyInclusion : TagInclusion
    {
        public EnergyInclusion()
        {
            base.Type = TagInclusionType.Energy;
        }

        public override string SampleDisplayValue
        {
            get { return "EL"; }
        }

        public override string GetValue(TagConstructionContext context)
        {
            if (!context.Values.Energy.HasValue)
            {
                // Returning null joins as empty text in TagValueSpecification.
                return null;
            }
            // The invariant culture keeps the tag the same on every system locale.
            return context.Values.Energy.Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
