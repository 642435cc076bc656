using System;
using System.Text;
using Autofac;
using IxleLia.Services;
using Newtonsoft.Json;

namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// Stores frame JSON as a base64 string, for formats whose fields hold text.
    /// </summary>
    public class ProprietaryStringFrame : ProprietaryFrame<string>
    {
        public ProprietaryStringFrame(AlgorithmVersionService algorithmVersionService)
            : base(algorithmVersionService)
        {
        }

        protected override string Encode(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        protected override string Decode(string encodedValue)
        {
            // Throws FormatException on malformed base64; callers get no fallback here.
            var bytes = Convert.FromBase64String(encodedValue);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
