/*
 * Runs the setup program's Host.Run quietly against a StandInEngine and checks the model it leaves
 * in Bootstrapper.Model for install, uninstall, cancel, failure and restart. Each test gets its
 * own temporary folder holding a package file, a cache folder and a log path. The engine's Called
 * event lets a test act at a chosen engine callback in the middle of a run. After Run returns, the
 * tests read the model, the engine's log and registration, and sometimes a MainWindowViewModel
 * built over that model.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BurnHost;
using SetupUI;
using Xunit;

namespace SetupUI.Tests
{
    /// <summary>
    /// The setup program started by the stand-in engine host, quietly (the window is WPF and does not load under Mono).
    /// </summary>
    public class SetupJobsTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests apart, because xUnit builds a new class instance for
        /// each test and so runs the constructor and Dispose once per test.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "SetupUI.Tests", Guid.NewGuid().ToString("N"));

        public SetupJobsTests()
        {
            Directory.CreateDirectory(_folder);
            // A zero-filled 100 KiB file is enough for the package source to exist; its content is
            // never read here.
            File.WriteAllBytes(Path.Combine(_folder, "IxleLia.msi"), new byte[100 * 1024]);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private StandInEngine CreateEngine(string source = "IxleLia.msi", bool requiresRestart = false)
        {
            var package = new Package("IxleLia", Path.Combine(_folder, source)) { RequiresRestart = requiresRestart };
            // The cache sits inside the test folder, so Dispose removes whatever the engine
            // cached.
            var engine = new StandInEngine("IxleLia 10", new Version(10, 0, 0, 0), Path.Combine(_folder, "cache"), new[] { package });
            engine.SetVariable("WixBundleLog", Path.Combine(_folder, "setup.log"));
            return engine;
        }

        private static int Run(StandInEngine engine, params string[] args)
        {
            // Running on a worker task lets a hung setup fail the test after 30 seconds instead of
            // blocking the test run; a fault in Host.Run is rethrown by Result.
            Task<int> run = Task.Run(() => Host.Run(engine, args));
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "the setup program did not quit");
            return run.Result;
        }

        [Fact]
        public void Install_on_a_clean_machine_applies_with_the_chosen_folder_and_shortcut()
        {
            string folder = Path.Combine(_folder, "Program");
            var engine = CreateEngine();

            int exitCode = Run(engine, "-quiet", "InstallFolder=" + folder, "CreateDesktopShortcut=1");

            Assert.Equal(0, exitCode);
            Assert.Contains(engine.LogLines, l => l.EndsWith("State changed: Initializing => DetectedAbsent"));
            Assert.Equal(InstallState.Applied, Bootstrapper.Model.State);
            Assert.True(Bootstrapper.Model.WasInstalled);
            Assert.Equal(100, Bootstrapper.Model.Progress);
            Assert.True(engine.IsRegistered);
            // The null second argument is passed as shown; the view model picks up InstallFolder
            // and the shortcut flag from the command-line variables stored in the model.
            var viewModel = new MainWindowViewModel(Bootstrapper.Model, null);
            Assert.Equal(folder, viewModel.InstallFolder);
            Assert.True(viewModel.CreateDesktopShortcut);
            Assert.Equal(Path.Combine(_folder, "setup.log"), Bootstrapper.Model.LogPath);
        }

        [Fact]
        public void Uninstall_from_the_command_line_removes_the_installed_bundle()
        {
            // The first run installs through an engine over the same folder and cache, and the
            // second engine is expected to detect that install as present.
            Run(CreateEngine(), "-quiet");
            var engine = CreateEngine();

            int exitCode = Run(engine, "-uninstall", "-quiet");

            Assert.Equal(0, exitCode);
            Assert.Contains(engine.LogLines, l => l.EndsWith("State changed: Initializing => DetectedPresent"));
            Assert.Equal("Uninstalling", Bootstrapper.Model.ApplyingAction);
            Assert.Equal(InstallState.Applied, Bootstrapper.Model.State);
            Assert.False(Bootstrapper.Model.WasInstalled);
            Assert.False(engine.IsRegistered);
        }

        [Fact]
        public void Cancel_during_apply_returns_to_the_state_before_it()
        {
            var engine = CreateEngine();
            engine.Called += (sender, callback) =>
            {
                // The handler fires on every callback, so these guards make it cancel only once,
                // and only while applying.
                if (callback == "OnExecuteProgress" && !Bootstrapper.Model.IsCancelling && Bootstrapper.Model.State == InstallState.Applying)
                    Bootstrapper.Model.CancelCurrentAction();
            };

            int exitCode = Run(engine, "-quiet");

            Assert.Equal(StandInEngine.E_INSTALLUSEREXIT, exitCode);
            Assert.Equal(InstallState.DetectedAbsent, Bootstrapper.Model.State);
            Assert.False(Bootstrapper.Model.IsCancelling);
            Assert.Equal(0, Bootstrapper.Model.Progress);
            Assert.Equal("", Bootstrapper.Model.Message);
            Assert.False(engine.IsRegistered);
            // A cancelled apply must leave no package in the cache.
            Assert.Empty(Directory.GetFiles(Path.Combine(_folder, "cache"), "*.msi", SearchOption.AllDirectories));
        }

        [Fact]
        public void An_apply_error_fails_with_its_message()
        {
            // The source path points at a file the constructor never created.
            var engine = CreateEngine(source: "missing.msi");

            int exitCode = Run(engine, "-quiet");

            Assert.Equal(StandInEngine.E_FILENOTFOUND, exitCode);
            Assert.Equal(InstallState.Failed, Bootstrapper.Model.State);
            Assert.Equal("The error code is 0x80070002 - sorry we can't be more helpful.", Bootstrapper.Model.Message);
            Assert.False(engine.IsRegistered);
        }

        [Fact]
        public void A_package_that_needs_a_restart_offers_it_and_the_engine_restarts()
        {
            var engine = CreateEngine(requiresRestart: true);
            // This stays null unless OnApplyComplete is raised, in which case the later assertions
            // throw instead of failing cleanly.
            MainWindowViewModel viewModel = null;
            engine.Called += (sender, callback) =>
            {
                if (callback != "OnApplyComplete")
                    return;
                viewModel = new MainWindowViewModel(Bootstrapper.Model, null);
                // What the Restart button does.
                viewModel.RestartWindows.Execute(null);
            };

            int exitCode = Run(engine, "-quiet");

            Assert.Equal(0, exitCode);
            Assert.True(viewModel.IsRestartRequired);
            Assert.True(viewModel.RestartWindows.CanExecute(null));
            Assert.False(viewModel.LaunchApplication.CanExecute(null));
            // RestartInitiated shows that the Restart command reached the engine.
            Assert.True(engine.RestartInitiated);
        }
    }
}
