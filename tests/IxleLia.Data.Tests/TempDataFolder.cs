using System;
using System.IO;
using Xunit;

// Every test points XDG_DATA_HOME (where ApplicationPaths puts the data folder under Mono) at a
// folder of its own, and that is one setting for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxleLia.Data.Tests
{
    public abstract class TempDataFolder : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ixlelia-data-" + Guid.NewGuid().ToString("N"));
        private readonly string _previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        protected TempDataFolder()
        {
            Directory.CreateDirectory(_root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previous);
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }
    }
}
