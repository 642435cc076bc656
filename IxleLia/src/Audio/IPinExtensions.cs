using System;
using System.Collections.Generic;
using System.Linq;

namespace IxleLia.Audio
{
    using DirectShowLib;

    public static class IPinExtensions
    {
        public static bool IsAudioPin(this IPin pin)
        {
            // True if any offered media type has the audio major type. Enumeration stops at the
            // first match.
            return pin.GetMediaTypes().Any(m => m.MajorType == MediaType.Audio);
        }

        public static bool IsOutput(this IPin pin)
        {
            PinInfo info;
            // The pin info holds a reference to the owning filter, which must be freed after
            // reading the direction.
            pin.QueryPinInfo(out info);
            var retval = info.dir == PinDirection.Output;
            DsUtils.FreePinInfo(info);
            return retval;
        }

        /// <summary>
        /// This is a lazy sequence, so the enumerator runs only while the caller iterates it. Each
        /// media type is freed before its major type is yielded.
        /// </summary>
        public static IEnumerable<MediaTypeInfo> GetMediaTypes(this IPin pin)
        {
            IEnumMediaTypes mtTypesEnum;
            pin.EnumMediaTypes(out mtTypesEnum);
            AMMediaType[] outputMediaTypes = new AMMediaType[1];
            while (mtTypesEnum.Next(1, outputMediaTypes, IntPtr.Zero) == 0)
            {
                var retval = new MediaTypeInfo()
                {
                    MajorType = outputMediaTypes[0].majorType
                };
                DsUtils.FreeAMMediaType(outputMediaTypes[0]);
                yield return retval;
            }
        }
    }
}
