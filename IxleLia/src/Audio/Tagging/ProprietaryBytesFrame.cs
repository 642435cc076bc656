using System;
using System.Text;
using Autofac;
using IxleLia.Services;
using Newtonsoft.Json;

namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// Stores frame JSON as ASCII bytes of its base64 text, for formats whose frames hold raw
    /// bytes.
    /// </summary>
    public class ProprietaryBytesFrame : ProprietaryFrame<byte[]>
    {
        public ProprietaryBytesFrame(AlgorithmVersionService algorithmVersionService)
            : base(algorithmVersionService)
        {
        }

        protected override byte[] Encode(string value)
        {
            var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));

            return Encoding.ASCII.GetBytes(base64);
        }

        /// <summary>
        /// Throws FormatException if the stored bytes are not valid base64.
        /// </summary>
        protected override string Decode(byte[] encodedValue)
        {
            var base64 = Encoding.ASCII.GetString(encodedValue);

            byte[] bytes = Convert.FromBase64String(base64);

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
    }
}
