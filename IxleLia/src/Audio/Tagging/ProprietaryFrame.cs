using System.Collections.Generic;
using IxleLia.Domain;
using IxleLia.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// Builds and parses the proprietary JSON frames. The JSON is tagged with Source and the
    /// current algorithm version, then encoded by the subclass into the storage type.
    /// </summary>
    public abstract class ProprietaryFrame<TStoredAs> where TStoredAs : class
    {
        private readonly AlgorithmVersionService _algorithmVersionService;

        public ProprietaryFrame(AlgorithmVersionService algorithmVersionService)
        {
            _algorithmVersionService = algorithmVersionService;
        }
        public TStoredAs ToKeyFrameData(string key)
        {
            // Each frame kind records its own algorithm version, so key, energy and cue data can
            // be judged stale independently.
            var algorithmVersion = _algorithmVersionService.GetLatest().Key;

            var contents = new KeyFrameContents
            {
                Key = key,
                Algorithm = algorithmVersion,
                Source = "ixlelia"
            };

            return ToFrameData(contents);
        }

        public TStoredAs ToEnergyFrameData(int? energyLevel)
        {
            var algorithmVersion = _algorithmVersionService.GetLatest().Energy;

            var contents = new EnergyFrameContents
            {
                EnergyLevel = energyLevel,
                Algorithm = algorithmVersion,
                Source = "ixlelia"
            };

            return ToFrameData(contents);
        }

        public TStoredAs ToCuePointFrameData(IEnumerable<CuePoint> cuePoints)
        {
            var algorithmVersion = _algorithmVersionService.GetLatest().CuePoints;

            var contents = new CuePointFrameContents()
            {
                Cues = cuePoints,
                Algorithm = algorithmVersion,
                Source = "ixlelia"
            };

            return ToFrameData(contents);
        }

        public TReturn ToObject<TReturn>(TStoredAs data)
        {
            // A missing frame yields null or the default instead of an exception; malformed
            // content still throws from Decode or the JSON parse.
            if (data == null)
            {
                return default(TReturn);
            }

            var serialized = Decode(data);
            return Deserialize<TReturn>(serialized);
        }

        protected abstract TStoredAs Encode(string value);
        protected abstract string Decode(TStoredAs value);

        TStoredAs ToFrameData<T>(T value)
        {
            var serializedValue = Serialize(value);
            return Encode(serializedValue);
        }

        protected virtual string Serialize(object value)
        {
            var settings = new JsonSerializerSettings();
            // Camel-case names are used both ways, so the stored JSON keys stay readable in both
            // directions; changing this would break reading frames already written.
            settings.ContractResolver = new CamelCasePropertyNamesContractResolver();

            return JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.None, settings);
        }

        protected virtual T Deserialize<T>(string serializedValue)
        {
            var settings = new JsonSerializerSettings();
            settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            return JsonConvert.DeserializeObject<T>(serializedValue, settings);
        }
    }
}
