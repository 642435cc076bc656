/*
 * Checks two parts of the ViewModel base: ObserveProperty, which turns one property's changes into
 * an observable, and the view load lifecycle, whose Unloaded observable ends subscriptions taken
 * with TakeUntil. A nested view model raises its changes through SetValue and records what its
 * OnViewLoaded override saw, so the tests can check the base's state from outside.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using Xunit;

namespace IxleLia.Tests.Framework
{
    public class ViewModelTests
    {
        private class LifecycleViewModel : ViewModel
        {
            /// <summary>
            /// Holds IsViewLoaded as read inside the override; the test expects true, so the base
            /// sets the flag before calling OnViewLoaded, even though the override never calls the
            /// base.
            /// </summary>
            public bool WasLoadedDuringOnViewLoaded;
            /// <summary>
            /// Counts OnViewLoaded calls; the lifecycle test expects one after two NotifyViewLoaded
            /// calls in a row.
            /// </summary>
            public int LoadCount;
            private double _width;
            private string _name;

            public double Width
            {
                get { return _width; }
                // SetValue gets the property as an expression and the backing field by ref, so the
                // base can both write the field and name the changed property.
                set { SetValue(() => Width, ref _width, value); }
            }

            public string Name
            {
                get { return _name; }
                set { SetValue(() => Name, ref _name, value); }
            }

            // Like some view models of the program, this override does not call the base.
            protected override void OnViewLoaded()
            {
                WasLoadedDuringOnViewLoaded = IsViewLoaded;
                LoadCount++;
            }
        }

        [Fact]
        public void ObserveProperty_yields_new_values_of_that_property_only()
        {
            var viewModel = new LifecycleViewModel();
            var widths = new List<double>();
            viewModel.ObserveProperty(x => x.Width).Subscribe(widths.Add);

            viewModel.Width = 120;
            viewModel.Name = "other";
            // Setting the same value again is expected to yield nothing, and the Name change above
            // never reaches this stream, so the list ends as 120 then 80.
            viewModel.Width = 120;
            viewModel.Width = 80;

            Assert.Equal(new[] { 120.0, 80.0 }, widths);
        }

        [Fact]
        public void Subscriptions_taken_until_Unloaded_end_when_the_view_unloads()
        {
            var viewModel = new LifecycleViewModel();
            var widths = new List<double>();

            viewModel.NotifyViewLoaded();
            // A second load with no unload between; LoadCount must stay at 1.
            viewModel.NotifyViewLoaded();
            viewModel.ObserveProperty(x => x.Width).TakeUntil(viewModel.Unloaded).Subscribe(widths.Add);
            viewModel.Width = 1;
            viewModel.NotifyViewUnloaded();
            // Set after the unload, so TakeUntil has already ended the subscription and 2 is not
            // recorded.
            viewModel.Width = 2;

            Assert.True(viewModel.WasLoadedDuringOnViewLoaded);
            Assert.Equal(1, viewModel.LoadCount);
            Assert.False(viewModel.IsViewLoaded);
            Assert.Equal(new[] { 1.0 }, widths);
        }
    }
}
