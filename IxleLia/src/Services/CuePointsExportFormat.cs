/*
 * The two cue point export formats this setting can select.
 */
namespace IxleLia.Services
{
    public enum CuePointsExportFormat
    {
        Serato,
        Traktor
    }
}
