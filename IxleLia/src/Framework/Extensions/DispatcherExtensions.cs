/*
 * Debounce returns a trigger that enables a DispatcherTimer on the calling thread's dispatcher;
 * the tick runs the action once and stops the timer, so triggers made while it is pending share
 * one run.
 */
using System;
using System.Windows.Threading;

namespace IxleLia.Framework.Extensions
{
    public static class DispatcherExtensions
    {
        public static Action Debounce(this Action action, TimeSpan interval)
        {
            DispatcherTimer timer = new DispatcherTimer() { Interval = interval };
            timer.Tick += (x,y)=>
                {
                    action();
                    timer.IsEnabled = false;
                };
            return () =>
                {
                    timer.IsEnabled = true;
                };
        }
    }
}
