namespace SetupUI.Framework.UI
{
    /// <summary>
    /// Base for view models: notifies changes and keeps one command per command property.
    /// </summary>
    public class ViewModel : NotifyingObject
    {
        private readonly CommandHolder _commands = new CommandHolder();

        protected CommandHolder Commands
        {
            get { return _commands; }
        }
    }
}
