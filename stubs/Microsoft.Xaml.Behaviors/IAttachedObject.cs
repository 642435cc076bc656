// Stand-in for Microsoft.Xaml.Behaviors.Wpf (IAttachedObject): an object that is attached to one
// DependencyObject at a time.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }
}
