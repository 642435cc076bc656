/*
 * Holds the application's Autofac container for code that WPF creates itself (controls, XAML
 * actions) and so cannot receive its dependencies through a constructor. App sets it once the
 * container is built.
 */
using Autofac;

namespace IxleLia.Framework
{
    public static class ContainerProvider
    {
        public static IContainer Container { get; set; }
    }
}
