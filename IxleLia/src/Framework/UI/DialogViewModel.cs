/*
 * View model shown in a dialog window: Close records the result and raises Closed, which the
 * dialog service turns into closing the window and returning DialogResult.
 */
using System;

namespace IxleLia.Framework.UI
{
    public class DialogViewModel : ViewModel
    {
        public event EventHandler Closed;

        public bool? DialogResult { get; private set; }

        public void Close(bool? dialogResult)
        {
            DialogResult = dialogResult;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
