/*
 * A view model pairing a menu header with the command it invokes; each setter raises a change
 * notification so bound menus update.
 */
using System.Windows.Input;

namespace IxleLia.Framework.UI
{
    public class MenuCommand : ViewModel
    {
        object _header;
        ICommand _command;

        public object Header
        {
            get
            {
                return this._header;
            }
            set
            {
                // The notification is raised on every set, even when the value is unchanged.
                this._header = value;
                this.RaisePropertyChanged(() => this.Header);
            }
        }

        public ICommand Command
        {
            get
            {
                return this._command;
            }
            set
            {
                this._command = value;
                this.RaisePropertyChanged(() => this.Command);
            }
        }


    }
}
