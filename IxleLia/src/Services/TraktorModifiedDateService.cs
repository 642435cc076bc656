/*
 * After the program changes a file's tags, Traktor's collection gets the file's new modified
 * date (when exporting to Traktor is on), so Traktor doesn't take the file as changed by someone
 * else and read its tags over its own data.
 */
using System;
using IxleLia.Audio.Traktor;

namespace IxleLia.Services
{
    public class TraktorModifiedDateService : ITraktorModifiedDateService, IService
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly ITraktorUpdater _traktorUpdater;

        public TraktorModifiedDateService(ISettingsProvider settingsProvider, ITraktorUpdater traktorUpdater)
        {
            _settingsProvider = settingsProvider;
            _traktorUpdater = traktorUpdater;
        }

        public TimeSpan TimeToAddWhenSettingCuePoints => TimeSpan.Zero;

        public void WriteModifiedDateForTagEditing(string filePath)
        {
            if (_settingsProvider.ExportToTraktor)
            {
                _traktorUpdater.UpdateModifiedTimestamp(filePath);
            }
        }
    }
}
