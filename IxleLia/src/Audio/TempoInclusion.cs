using System;
using IxleLia.Data;
using IxleLia.UI;

namespace IxleLia.Audio
{
    public class TempoInclusion : TagInclusion
    {
        public TempoInclusion()
        {
            base.Type = TagInclusionType.Tempo;
        }

        public override string SampleDisplayValue
        {
            get { return "BPM"; }
        }

        public override string GetValue(TagConstructionContext context)
        {
            // The presenter owns formatting, so it must be set on the context before this is
            // called.
            return context.TempoPresenter.AsString(context.Values.Tempo);
        }
    }
}
