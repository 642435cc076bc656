/*
 * Tests how ViewModel command caching and conditions behave. Commands created without a name must
 * stay separate per property and be cached on repeat access. A condition built on PropertyChanged
 * must re-read its value and raise CanExecuteChanged when the source notifies.
 */
using System.Windows.Input;
using IxleLia.Framework.Conditions;
using IxleLia.Framework.UI;
using Xunit;

namespace IxleLia.Tests.Framework
{
    public class CommandHolderTests
    {
        private class CommandsViewModel : ViewModel
        {
            public int FirstRuns;
            public int SecondRuns;
            public bool IsEnabled;

            /// <summary>
            /// The condition reads the IsEnabled field, but only this setter raises
            /// PropertyChanged. Writing the field directly would not update the command.
            /// </summary>
            public bool Enabled
            {
                get { return IsEnabled; }
                set { IsEnabled = value; RaisePropertyChanged(); }
            }

            public ICommand First => Commands.GetOrCreateCommand(() => FirstRuns++);

            public ICommand Second => Commands.GetOrCreateCommand(() => SecondRuns++);

            public ICommand Guarded => Commands.GetOrCreateCommand(() => Guarded, () => { },
                EventDrivenDynamicCondition.CreateForPropertyChanged(this, () => IsEnabled));
        }

        [Fact]
        public void Unnamed_commands_of_different_properties_stay_distinct_and_each_is_cached()
        {
            var viewModel = new CommandsViewModel();

            // Two properties must not share a command, and reading one property twice must return
            // the same instance.
            Assert.NotSame(viewModel.First, viewModel.Second);
            Assert.Same(viewModel.First, viewModel.First);

            // Running Second must not touch First's counter.
            viewModel.Second.Execute(null);
            Assert.Equal(0, viewModel.FirstRuns);
            Assert.Equal(1, viewModel.SecondRuns);
        }

        [Fact]
        public void Condition_is_re_evaluated_when_its_source_raises_PropertyChanged()
        {
            var viewModel = new CommandsViewModel();
            var command = viewModel.Guarded;
            var changes = 0;
            command.CanExecuteChanged += (s, e) => changes++;

            // IsEnabled starts false, so the command starts disabled.
            Assert.False(command.CanExecute(null));

            viewModel.Enabled = true;

            // One property change gives exactly one CanExecuteChanged.
            Assert.Equal(1, changes);
            Assert.True(command.CanExecute(null));
        }
    }
}
