using IxleLia.Audio.Tagging;
using IxleLia.Framework.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace IxleLia.Audio
{
    /// <summary>
    /// Builds one tag's value by joining inclusions with " - ", then overwriting, prepending to or
    /// appending to the existing text.
    /// </summary>
    public class TagValueSpecification
    {
        private const string Separator = " - ";

        public TagValueSpecification()
        {
            Inclusions = new List<TagInclusion>();
        }

        public string TagKey { get; set; }

        public TagInclusionsPosition Position { get; set; }

        public IList<TagInclusion> Inclusions { get; set; }

        public void UpdateTags(AudioFileTags tags, TagConstructionContext context)
        {
            string value = tags[this.TagKey];
            // The existing value is cleaned before combining, so earlier inclusions do not pile
            // up.
            value = TaggingTools.CleanupTag(value);
            tags[this.TagKey] = CreateTagValue(value, context);
        }

        private string CreateTagValue(string originalValue, TagConstructionContext context)
        {
            string inclusionsValue =
                string.Join(Separator, from inclusion in Inclusions.OrderBy(i => i.Type)
                                       select inclusion.GetValue(context));

            if (inclusionsValue.IsNullOrEmpty())
            {
                // With nothing to add, the cleaned original is written back, even when Position is
                // Overwrite.
                return originalValue;
            }

            if (originalValue.IsNullOrEmpty() || Position == TagInclusionsPosition.Overwrite)
            {
                return inclusionsValue;
            }

            if (Position == TagInclusionsPosition.Before)
            {
                return inclusionsValue + Separator + originalValue;
            }

            // Any position other than Overwrite or Before appends.
            return originalValue + Separator + inclusionsValue;
        }
    }
}
