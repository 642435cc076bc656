/*
 * Maps key format enums to strings: analytics names for both format types, and a notation word for
 * reference formats.
 */
using System;

namespace IxleLia.Data
{
    public static class KeyFormatExtensions
    {
        public static string ToAnalyticsFriendlyString(this KeyFormat format)
        {
            switch (format)
            {
                case KeyFormat.Camelot:
                    return KeyFormat.Camelot.ToString();

                case KeyFormat.Flats:
                    return "MusicalFlat";

                case KeyFormat.Sharps:
                    return "MusicalSharp";
            }

            // Values outside the three listed cases produce an empty string instead of an
            // exception.
            return string.Empty;
        }

        public static string ToAnalyticsFriendlyString(this ReferenceKeyFormat format)
        {
            switch (format)
            {
                case ReferenceKeyFormat.None:
                    return ReferenceKeyFormat.None.ToString();

                // Flats and Sharps reuse the KeyFormat mapping, so both enums report the same
                // names, such as MusicalFlat.
                case ReferenceKeyFormat.Flats:
                    return KeyFormat.Flats.ToAnalyticsFriendlyString();

                case ReferenceKeyFormat.Sharps:
                    return KeyFormat.Sharps.ToAnalyticsFriendlyString();
            }

            return string.Empty;
        }

        public static string ToNotationString(this ReferenceKeyFormat format)
        {
            switch (format)
            {
                case ReferenceKeyFormat.None:
                    return string.Empty;

                case ReferenceKeyFormat.Sharps:
                    return "SHARP";

                case ReferenceKeyFormat.Flats:
                    return "FLAT";
            }

            // Unlike the analytics mappings, an unlisted value throws here, while None maps to an
            // empty notation.
            throw new ArgumentOutOfRangeException("format: " + format);
        }
    }
}
