using System;
using IxleLia.Data;
using IxleLia.UI;

namespace IxleLia.Audio
{
    public class KeyInclusion : TagInclusion
    {
        public KeyInclusion()
        {
            base.Type = TagInclusionType.Key;
        }

        public KeyFormat Format { get; set; }

        public override string SampleDisplayValue
        {
            get { return CamelotKey.DFlatMinor.ToString(Format); }
        }

        public override string GetValue(TagConstructionContext context)
        {
            string keyText;

            if (context.Values.InitialKey != CamelotKey.None)
            {
                keyText = context.Values.InitialKey.ToString(Format, useConsoleConstant: true);
                if (context.Values.SecondKey != CamelotKey.None)
                {
                    keyText += "/" + context.Values.SecondKey.ToString(Format, useConsoleConstant: true);
                }
            }
            else if (context.Values.SecondKey != CamelotKey.None)
            {
                keyText = context.Values.SecondKey.ToString(Format, useConsoleConstant: true);
            }
            else
            {
                // Neither key present gives an empty string, which adds nothing to the tag.
                keyText = string.Empty;
            }

            return keyText;
        }
    }
}
