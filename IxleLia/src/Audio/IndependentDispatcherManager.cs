using System.Threading;
using System.Windows.Threading;

namespace IxleLia.Audio
{
    /// <summary>
    /// Runs a WPF dispatcher on its own background STA thread, so work can be queued to it away
    /// from the UI thread.
    /// </summary>
    class IndependentDispatcherManager
    {
        public IndependentDispatcherManager()
        {
            this.Initialise();
        }

        public Dispatcher Dispatcher
        {
            get
            {
                return _dispatcher;
            }
        }

        public void Shutdown()
        {
            // Shutdown is asynchronous; the thread ends after queued work at Normal priority or
            // higher has run.
            _dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        }

        Dispatcher _dispatcher;

        void Initialise()
        {
            using (var threadStartedWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset))
            {
                var thread = new Thread(delegate()
                {
                    _dispatcher = Dispatcher.CurrentDispatcher;
                    threadStartedWaitHandle.Set();
                    Dispatcher.Run();
                });
                thread.Name = "DirectShowDispatcherThread";
                // As a background thread, it does not keep the process alive if Shutdown is never
                // called.
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

                // Blocks until the thread has set _dispatcher, so the Dispatcher property is never
                // null after construction.
                threadStartedWaitHandle.WaitOne();
            }
        }
    
    }
}
