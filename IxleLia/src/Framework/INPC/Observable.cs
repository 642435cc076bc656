/*
 * Minimal INotifyPropertyChanged base for models and data wrappers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IxleLia.Framework.INPC
{
    public class Observable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called from a setter with no argument, CallerMemberName supplies that property's name;
        /// passing null or an empty name signals that all properties changed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Raises nothing when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
