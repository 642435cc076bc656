using System;
using System.IO;
using System.Reflection;
using System.Windows;
using IxleLia.Framework.UI;

namespace IxleLia.UI.Converters
{
    /// <summary>
    /// Builds an absolute file URI to a chord sample by resolving a resource key to a relative path
    /// and joining it to the folder of the executing assembly.
    /// </summary>
    public class ChordToChordSampleUriConverter : IContextAwareValueConverter
    {
        #region IContextAwareValueConverter

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var frameworkElement = values[0] as FrameworkElement;
            var resourceKey = values[1] as string;

            // Returns null when the element or key is missing, so the binding gets no URI.
            if (frameworkElement == null || resourceKey == null)
            {
                return null;
            }
            // If the key is not found, resourceValue is null and the binding gets no URI.
            var resourceValue = frameworkElement.TryFindResource(resourceKey) as string;
            if (resourceValue == null)
            {
                return null;
            }
            var chordSampleMediaFile = CreateAbsolutePathTo(resourceValue);

            return new Uri(chordSampleMediaFile,UriKind.Absolute);
        }

        private static string CreateAbsolutePathTo(string mediaFile)
        {
            // Sample files are looked up beside the program's assembly, so with "Samples\\C.wav"
            // and the assembly in C:\\App the result is C:\\App\\Samples\\C.wav.
            return Path.Combine(
                Path.GetDirectoryName(
                        Assembly.GetExecutingAssembly().Location),
                mediaFile);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object Convert(object value, ConversionContext context)
        {            
            var frameworkElement = context.TargetObject as FrameworkElement;
            if (frameworkElement == null)
            {
                return null;
            }
            var resourceValue = frameworkElement.TryFindResource(value) as string;
            if (resourceValue == null)
            {
                return null;
            }
            var chordSampleMediaFile = CreateAbsolutePathTo(resourceValue);

            return new Uri(chordSampleMediaFile, UriKind.Absolute);
        }
        #endregion
    }
}
