/*
 * Rounds tempos for display. AsNumber reads the precision setting on every call, so a change
 * applies at once, and AsString renders that result with invariant culture, or empty text for
 * null. AsRoundedString ignores the setting and rounds to whole units.
 */
using System;
using System.Globalization;
using IxleLia.Services;

namespace IxleLia.UI
{
    /// <summary>
    /// Formats tempos with the number of decimals that the TempoPrecision setting gives.
    /// </summary>
    public class TempoPresenter : ITempoPresenter, IService
    {
        private readonly ISettingsProvider _settingsProvider;

        public TempoPresenter(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public double AsNumber(double actualTempo)
        {
            // A negative precision counts as zero; with a precision of 2, 120.456 becomes 120.46.
            return Math.Round(actualTempo, Math.Max(0, _settingsProvider.TempoPrecision));
        }

        public string AsString(double? actualTempo)
        {
            return actualTempo.HasValue ? AsNumber(actualTempo.Value).ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        public string AsRoundedString(double actualTempo)
        {
            return Math.Round(actualTempo).ToString(CultureInfo.InvariantCulture);
        }
    }
}
