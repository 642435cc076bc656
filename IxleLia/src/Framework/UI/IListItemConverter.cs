namespace IxleLia.Framework.UI
{
   /// <summary>
   /// Allows the <see cref="ExtendedListCollectionView"/> to have synchronized mapping between two ItemsSource, while allowing to refresh the outer listbox.
   /// </summary>
   /// <remarks>It is normal for a <see cref="IListItemConverter"/> to not define its <see cref="ConvertBack"/> method body if its only used in the OTW list. Inversely if its only used with the TOW list also. However, its best to use the same converter. In the case you don't need the converted value, you might return an <see cref="System.Windows.DependencyProperty.UnsetValue"/> to signify the improper conversion.</remarks>
   public interface IListItemConverter
   {
      /// <summary>
      /// Converts a item from the master to a compatible list, view or observablecollection. Exactly like the <see cref="System.Windows.Data.IValueConverter.Convert(object,System.Type,object,System.Globalization.CultureInfo)"/> method.
      /// </summary>
      /// <param name="masterListItem">The masterlist item.</param>
      /// <returns>The converted item.</returns>
      object Convert(object masterListItem);

      /// <summary>
      /// Converts a item from the compatible list, view or observablecollection to the master list. Exactly like the <see cref="System.Windows.Data.IValueConverter.ConvertBack(object,System.Type,object,System.Globalization.CultureInfo)"/> method.
      /// </summary>
      /// <param name="targetListItem">The targetlist item.</param>
      /// <returns>The converted item.</returns>
      object ConvertBack(object targetListItem);
   }
}
