/*
 * Lets callers run a command without a parameter, passing null as the command parameter.
 */
namespace IxleLia.Framework.UI.Extensions
{
    using System.Windows.Input;

    public static class ICommandExtensions
    {
        /// <summary>
        /// Executes the specified command with a null parameter
        /// </summary>
        public static void Execute(this ICommand command)
        {
            command.Execute(null);
        }
    }
}
