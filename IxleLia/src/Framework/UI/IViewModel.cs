/*
 * Base contract for view models: property change notification, plus callbacks as the view is
 * loaded, unloaded, shown or hidden.
 */
using System.ComponentModel;

namespace IxleLia.Framework.UI
{
   /// <summary>
   /// Inherits INotifyPropertyChanged so WPF bindings can follow property changes; IsViewLoaded
   /// reads back the loaded state that the view reported.
   /// </summary>
   public interface IViewModel : INotifyPropertyChanged
   {
      /// <summary>
      /// Notifies the <see cref="IViewModel"/> that its <see cref="DataTemplate"/> has been loaded into a visual tree.
      /// </summary>
      void NotifyViewLoaded();

      /// <summary>
      /// Notifies the <see cref="IViewModel"/> that its <see cref="DataTemplate"/> is no longer part of the visual tree.
      /// </summary>
      void NotifyViewUnloaded();

      /// <summary>
      /// Returns whether the view has indicated that its fully loaded and rendered
      /// </summary>
      bool IsViewLoaded { get; }

      /// <summary>
      /// Notifies the <see cref="IViewModel"/> that its <see cref="DataTemplate"/> became invisible.
      /// </summary>
      void NotifyViewInvisible();

      /// <summary>
      /// Notifies the <see cref="IViewModel"/> that its <see cref="DataTemplate"/> became visible.
      /// </summary>
      void NotifyViewVisible();

   }
}
