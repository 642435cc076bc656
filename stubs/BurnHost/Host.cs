// Stand-in for the installer engine (WiX v3 Burn): the host that starts a bootstrapper application.
// Like Burn it reads BootstrapperCore.config beside the application, lets the library's factory create the
// application named there, hands it the engine and the command line, and runs it until it quits.
//
//   BurnHost.exe <folder of the application> [-uninstall | -repair] [-passive | -quiet]
//                [-cache <folder>] [-upgradecode <code>] [-version <v>] [-package <id>=<file>[|<url>]] [Name=Value ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnHost
{
    public static class Host
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0 || !File.Exists(Path.Combine(args[0], "BootstrapperCore.config")))
            {
                Console.Error.WriteLine("Usage: BurnHost <folder holding BootstrapperCore.config> [-uninstall|-repair] [-passive|-quiet] [-cache <folder>] [-upgradecode <code>] [-version <v>] [-package <id>=<file>[|<url>]] [Name=Value ...]");
                return 87;
            }
            string folder = Path.GetFullPath(args[0]);
            // The application runs in a domain of its own whose configuration is its BootstrapperCore.config.
            var setup = new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "BootstrapperCore.config") };
            AppDomain domain = AppDomain.CreateDomain("BootstrapperApplication", null, setup);
            var runner = (Runner)domain.CreateInstanceFromAndUnwrap(typeof(Runner).Assembly.Location, typeof(Runner).FullName);
            return runner.Run(args.Skip(1).ToArray());
        }

        /// <summary>
        /// Reads the command line as Burn does (-uninstall, -repair, -passive, -quiet and Name=Value
        /// variables), creates the application through the factory and runs it. Returns the exit code.
        /// </summary>
        public static int Run(StandInEngine engine, params string[] args)
        {
            var action = LaunchAction.Install;
            var display = Display.Full;
            var rest = new List<string>();
            foreach (string arg in args)
            {
                string option = arg.TrimStart('-', '/').ToLowerInvariant();
                if (option == "uninstall") action = LaunchAction.Uninstall;
                else if (option == "repair") action = LaunchAction.Repair;
                else if (option == "passive") display = Display.Passive;
                else if (option == "quiet" || option == "q" || option == "silent") display = Display.None;
                else if (arg.Contains("=") && !arg.StartsWith("-") && !arg.StartsWith("/"))
                    engine.SetVariable(arg.Substring(0, arg.IndexOf('=')), arg.Substring(arg.IndexOf('=') + 1));
                else rest.Add(arg);
            }
            if (engine.GetVariable("WixBundleLog") == null)
                engine.SetVariable("WixBundleLog", Path.Combine(Path.GetTempPath(), "BurnHost_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".log"));

            Command command = CreateCommand(action, display, string.Join(" ", rest));
            IBootstrapperApplication application = new BootstrapperApplicationFactory().Create(engine, ref command);
            return engine.Run(application);
        }

        /// <summary>
        /// The command reaches the application as Burn's native structure, marshalled.
        /// </summary>
        private static Command CreateCommand(LaunchAction action, Display display, string commandLine)
        {
            var native = new NativeCommand { Action = action, Display = display, Restart = Restart.Prompt, CommandLine = commandLine, CmdShow = 1, Relation = RelationType.None };
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeCommand)));
            try
            {
                Marshal.StructureToPtr(native, buffer, false);
                var command = (Command)Marshal.PtrToStructure(buffer, typeof(Command));
                Marshal.DestroyStructure(buffer, typeof(NativeCommand));
                return command;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeCommand
        {
            public LaunchAction Action;
            public Display Display;
            public Restart Restart;
            [MarshalAs(UnmanagedType.LPWStr)] public string CommandLine;
            public int CmdShow;
            public ResumeType Resume;
            public IntPtr SplashScreen;
            public RelationType Relation;
            [MarshalAs(UnmanagedType.Bool)] public bool Passthrough;
            [MarshalAs(UnmanagedType.LPWStr)] public string LayoutDirectory;
        }

        /// <summary>
        /// Runs inside the application's domain: builds the engine from the host's own options and runs.
        /// </summary>
        public class Runner : MarshalByRefObject
        {
            public int Run(string[] args)
            {
                string cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Package Cache");
                string upgradeCode = "SetupUI";
                var version = new Version(1, 0, 0, 0);
                var packages = new List<Package>();
                var rest = new List<string>();
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "-cache" && i + 1 < args.Length) cache = args[++i];
                    else if (args[i] == "-upgradecode" && i + 1 < args.Length) upgradeCode = args[++i];
                    else if (args[i] == "-version" && i + 1 < args.Length) version = Version.Parse(args[++i]);
                    else if (args[i] == "-package" && i + 1 < args.Length)
                    {
                        string[] parts = args[++i].Split(new[] { '=' }, 2);
                        string[] sources = parts[1].Split('|');
                        packages.Add(new Package(parts[0], Path.GetFullPath(sources[0]), sources.Length > 1 ? sources[1] : null));
                    }
                    else rest.Add(args[i]);
                }
                var engine = new StandInEngine(upgradeCode, version, cache, packages);
                int exitCode = Host.Run(engine, rest.ToArray());
                Console.WriteLine("Exit code 0x{0:x}{1}; log: {2}", exitCode, engine.RestartInitiated ? ", restart initiated" : "", engine.GetVariable("WixBundleLog"));
                return exitCode;
            }
        }
    }
}
