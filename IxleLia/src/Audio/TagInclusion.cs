using Newtonsoft.Json;
using System;

namespace IxleLia.Audio
{
    [Serializable]
    public abstract class TagInclusion
    {
        public TagInclusionType Type { get; protected set; }

        [JsonIgnore]
        public abstract string SampleDisplayValue { get; }

        public abstract string GetValue(TagConstructionContext context);
    }
}
