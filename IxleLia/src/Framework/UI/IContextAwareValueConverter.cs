namespace IxleLia.Framework.UI
{
   /// <summary>
   /// Provides an alternative to <see cref="System.Windows.Data.IValueConverter"/> that is made to work with <see cref="Converter{T}"/>.
   /// </summary>
   public interface IContextAwareValueConverter
   {
      /// <summary>
      /// Similar to the functionality of <see cref="System.Windows.Data.IValueConverter.Convert(object,System.Type,object,System.Globalization.CultureInfo)"/>
      /// </summary>
      /// <param name="value">The master collectionview item.</param>
      /// <param name="context">The context of the current conversion.</param>
      /// <returns>The converted object.</returns>
      object Convert(object value, ConversionContext context);
   }
}
