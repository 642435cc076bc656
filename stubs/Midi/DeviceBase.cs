// Stand-in for midi-dot-net (DeviceBase): what input and output devices share, their name and
// opening and closing.
using System;

namespace Midi
{
    public abstract class DeviceBase
    {
        protected readonly object _lock = new object();

        protected DeviceBase(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsOpen { get; private set; }

        public void Open()
        {
            lock (_lock)
            {
                if (IsOpen)
                    throw new InvalidOperationException("device already open");
                IsOpen = true;
            }
        }

        public void Close()
        {
            lock (_lock)
            {
                if (!IsOpen)
                    throw new InvalidOperationException("device not open");
                OnClosing();
                IsOpen = false;
            }
        }

        /// <summary>
        /// Runs inside Close, under the lock, before the device is marked closed.
        /// </summary>
        protected virtual void OnClosing()
        {
        }

        public override string ToString() => Name;
    }
}
