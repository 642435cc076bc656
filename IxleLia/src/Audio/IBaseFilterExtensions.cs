using System;

namespace IxleLia.Audio
{
    using DirectShowLib;

    public static class IBaseFilterExtensions
    {
        /// <summary>
        /// Returns the pin at a zero-based index in enumeration order, or null when the filter has
        /// fewer pins. The loop calls Next index+1 times, and the last result is kept.
        /// </summary>
        public static IPin GetPin(this IBaseFilter filter, int pin)
        {
            IEnumPins pinEnum = null;
            IPin[] retval = new IPin[1];
            filter.EnumPins(out pinEnum);
            // Each pass clears the slot, so a Next that returns nothing leaves null instead of the
            // previous pin.
            for (; pin >= 0; pin--)
            {
                retval[0] = null;
                pinEnum.Next(1, retval, IntPtr.Zero);
            }

            return retval[0];
        }

        /// <summary>
        /// Returns the first output pin that offers at least one audio media type, or null if there
        /// is none.
        /// </summary>
        public static IPin GetAudioOutputPin(this IBaseFilter filter)
        {
            IEnumPins pinEnum = null;
            IPin[] pins = new IPin[1];
            filter.EnumPins(out pinEnum);
            while (pinEnum.Next(1, pins, IntPtr.Zero) == 0)
            {
                var pin = pins[0];
                if (pin.IsOutput() && pin.IsAudioPin())
                    return pin;
            }
            return null;
        }

        public static IPin GetOutputPin(this IBaseFilter filter)
        {
            IEnumPins pinEnum = null;
            IPin[] pins = new IPin[1];
            filter.EnumPins(out pinEnum);
            while (pinEnum.Next(1, pins, IntPtr.Zero) == 0)
            {
                var pin = pins[0];
                if (pin.IsOutput())
                    return pin;
            }
            return null;
        }

        /// <summary>
        /// Falls back to the first output pin of any kind, for source filters whose output is not
        /// yet typed as audio.
        /// </summary>
        public static IPin GetAudioOutputPinOrJustOutputPin(this IBaseFilter filter)
        {
            var pin = filter.GetAudioOutputPin();
            if (pin != null)
                return pin;

            return filter.GetOutputPin();
        }

        public static IPin GetInputPin(this IBaseFilter filter)
        {
            return DsFindPin.ByDirection(filter, PinDirection.Input, 0);
        }
    }
}
