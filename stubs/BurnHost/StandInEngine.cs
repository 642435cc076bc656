// Stand-in for the installer engine (WiX v3 Burn), which cannot be had here: a managed IBootstrapperEngine.
// It keeps the bundle's variables and log, formats strings, and runs detect, plan and apply as Burn does,
// raising the application's callbacks in Burn's order and honouring its answers. Packages are cached by
// copying (or downloading) their files into a package cache; the bundle's registration is a file there.
// Requests are queued on the dispatcher of the thread that makes them and run one callback step at a time,
// so the application's window stays responsive between steps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnHost
{
    /// <summary>
    /// Detect, Plan and Apply each turn an iterator of callback steps into dispatcher operations,
    /// so their work runs only once the caller's dispatcher processes them. Detect fills
    /// _relatedBundles, which Plan reads. Plan fills _plannedAction, _plannedPackages and
    /// _plannedRelatedRemovals, which Apply reads, so the calls are meant in that order. During
    /// apply, the apply, cache, copy and execute iterators share _status, and a failure set by any
    /// of them makes the later ones skip their work. Every callback goes through Call, which logs
    /// the answer and raises Called.
    /// </summary>
    public class StandInEngine : IBootstrapperEngine
    {
        public const int S_OK = 0;
        public const int E_NOTFOUND = unchecked((int)0x80070490);
        public const int E_MOREDATA = unchecked((int)0x800700EA);
        public const int E_FILENOTFOUND = unchecked((int)0x80070002);
        public const int E_INVALIDDATA = unchecked((int)0x8007000D);
        public const int E_CANCELLED = unchecked((int)0x800704C7);
        public const int E_INSTALLUSEREXIT = unchecked((int)0x80070642);
        public const int E_CANNOTCONNECT = unchecked((int)0x80072EFD);

        private const string RegistrationFileName = "registration";

        private readonly object _gate = new object();
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _log = new List<string>();
        private readonly ManualResetEvent _quit = new ManualResetEvent(false);
        private readonly List<Package> _packages;
        private readonly string _cacheRoot;

        private IBootstrapperApplication _application;
        private Dictionary<string, Version> _relatedBundles = new Dictionary<string, Version>();
        private List<Package> _plannedPackages = new List<Package>();
        private List<string> _plannedRelatedRemovals = new List<string>();
        private LaunchAction _plannedAction;
        private int _status;

        /// <param name="cacheRoot">Folder of the package cache; each bundle keeps its packages and registration in a subfolder.</param>
        public StandInEngine(string upgradeCode, Version version, string cacheRoot, IEnumerable<Package> packages)
        {
            UpgradeCode = upgradeCode;
            Version = version;
            BundleId = upgradeCode + " " + version;
            _cacheRoot = cacheRoot;
            _packages = packages.ToList();
            _variables["WixBundleVersion"] = version.ToString();
        }

        public string UpgradeCode { get; }
        public Version Version { get; }
        public string BundleId { get; }
        public int ExitCode { get; private set; }
        public bool RestartInitiated { get; private set; }

        /// <summary>Raised after each callback the application answered, with the callback's name.</summary>
        public event EventHandler<string> Called;

        public IList<string> LogLines
        {
            get { lock (_gate) return _log.ToList(); }
        }

        private string BundleFolder
        {
            get { return Path.Combine(_cacheRoot, BundleId); }
        }

        public bool IsRegistered
        {
            get { return File.Exists(Path.Combine(BundleFolder, RegistrationFileName)); }
        }

        /// <summary>
        /// Starts the application on this thread (the library moves its UI to a thread of its own),
        /// waits for it to quit, then tells it the engine shuts down. Returns the exit code.
        /// </summary>
        public int Run(IBootstrapperApplication application)
        {
            _application = application;
            Log(LogLevel.Standard, "Bundle " + BundleId + " starting.");
            application.OnStartup();
            _quit.WaitOne();
            // This only records the request in RestartInitiated, whereas Burn itself restarts the
            // machine when the application answers Restart here.
            if (application.OnShutdown() == Result.Restart)
            {
                Log(LogLevel.Standard, "Restart initiated by the application.");
                RestartInitiated = true;
            }
            return ExitCode;
        }

        // ---- variables, strings, log

        public void SetVariable(string name, object value)
        {
            lock (_gate) _variables[name] = value;
        }

        public object GetVariable(string name)
        {
            lock (_gate) return _variables.TryGetValue(name, out object value) ? value : null;
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            pllValue = 0;
            object value = GetVariable(wzVariable);
            if (value == null)
                return E_NOTFOUND;
            if (value is long number)
            {
                pllValue = number;
                return S_OK;
            }
            return long.TryParse(value.ToString(), out pllValue) ? S_OK : E_INVALIDDATA;
        }

        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            object value = GetVariable(wzVariable);
            if (value == null)
                return E_NOTFOUND;
            return CopyString(value.ToString(), wzValue, ref pcchValue);
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            pqwValue = 0;
            if (!Version.TryParse(Convert.ToString(GetVariable(wzVariable)), out Version version))
                return E_NOTFOUND;
            pqwValue = ToLong(version);
            return S_OK;
        }

        public void SetVariableNumeric(string wzVariable, long llValue)
        {
            SetVariable(wzVariable, llValue);
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            SetVariable(wzVariable, Marshal.PtrToStringUni(wzValue));
        }

        public void SetVariableVersion(string wzVariable, long qwValue)
        {
            SetVariable(wzVariable, new Version((int)(qwValue >> 48), (int)((qwValue >> 32) & 0xFFFF), (int)((qwValue >> 16) & 0xFFFF), (int)(qwValue & 0xFFFF)).ToString());
        }

        /// <summary>
        /// Replaces each [Name] with the variable's value (an unknown one with nothing) and [\x] with x.
        /// </summary>
        public string Format(string text)
        {
            return Regex.Replace(text ?? "", @"\[(\\.|[^\[\]]+)\]", m =>
            {
                string name = m.Groups[1].Value;
                return name.StartsWith("\\") ? name.Substring(1) : Convert.ToString(GetVariable(name));
            });
        }

        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            return CopyString(Format(wzIn), wzOut, ref pcchOut);
        }

        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            return CopyString(Regex.Replace(wzIn ?? "", @"[\[\]{}]", m => "[\\" + m.Value + "]"), wzOut, ref pcchOut);
        }

        private static int CopyString(string value, StringBuilder buffer, ref int capacity)
        {
            if (value.Length >= capacity)
            {
                capacity = value.Length + 1;
                return E_MOREDATA;
            }
            buffer.Clear().Append(value);
            capacity = value.Length;
            return S_OK;
        }

        private static int CopyString(string value, IntPtr buffer, ref int capacity)
        {
            if (value.Length >= capacity)
            {
                capacity = value.Length + 1;
                return E_MOREDATA;
            }
            char[] chars = (value + "\0").ToCharArray();
            Marshal.Copy(chars, 0, buffer, chars.Length);
            capacity = value.Length;
            return S_OK;
        }

        public void Log(LogLevel level, string wzMessage)
        {
            string line = string.Format("[{0:HH:mm:ss.fff}] {1}: {2}", DateTime.Now, level, wzMessage);
            lock (_gate)
            {
                _log.Add(line);
            }
            string logFile = Convert.ToString(GetVariable("WixBundleLog"));
            if (!string.IsNullOrEmpty(logFile))
            {
                lock (_gate) File.AppendAllText(logFile, line + Environment.NewLine);
            }
        }

        public void Quit(int dwExitCode)
        {
            Log(LogLevel.Standard, string.Format("Quit with exit code 0x{0:x}.", dwExitCode));
            ExitCode = dwExitCode;
            _quit.Set();
        }

        // ---- requests that are not part of this bundle's work

        public void GetPackageCount(out int pcPackages) { pcPackages = _packages.Count; }
        /// <summary>
        /// Burn evaluates the condition, but here every call throws NotSupportedException.
        /// </summary>
        public void EvaluateCondition(string wzCondition, out bool pf) { throw new NotSupportedException("Conditions are not evaluated by the stand-in engine."); }
        /// <summary>
        /// When run embedded, Burn forwards errors and progress to the parent bundle; here nothing
        /// is sent and the result is always 0.
        /// </summary>
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { pnResult = 0; }
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { pnResult = 0; }
        /// <summary>
        /// Burn records an update, a local source or a download source, but here all three are
        /// ignored, so resolving and downloading still use the package's own SourcePath and
        /// DownloadUrl.
        /// </summary>
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { }
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { }
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { }
        public void CloseSplashScreen() { }
        /// <summary>
        /// Burn starts an elevated companion process, which may bring up a UAC prompt; here no
        /// elevation happens and S_OK is returned.
        /// </summary>
        public int Elevate(IntPtr hwndParent) { return S_OK; }
        /// <summary>
        /// Burn starts the approved executable, but here nothing is launched.
        /// </summary>
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { }

        // ---- detect, plan, apply

        public void Detect(IntPtr hwndParent)
        {
            Queue(DetectSteps());
        }

        public void Plan(LaunchAction action)
        {
            Queue(PlanSteps(action));
        }

        public void Apply(IntPtr hwndParent)
        {
            Queue(ApplySteps());
        }

        /// <summary>
        /// Runs the steps on the caller's dispatcher, one dispatcher operation per step.
        /// </summary>
        private static void Queue(IEnumerable<object> steps)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            IEnumerator<object> step = steps.GetEnumerator();
            Action next = null;
            next = () =>
            {
                if (step.MoveNext())
                    dispatcher.BeginInvoke(DispatcherPriority.Background, next);
            };
            dispatcher.BeginInvoke(DispatcherPriority.Background, next);
        }

        private T Call<T>(string name, Func<T> callback)
        {
            T result = callback();
            Log(LogLevel.Verbose, string.Format("{0}: {1}", name, result));
            Called?.Invoke(this, name);
            return result;
        }

        private void Call(string name, Action callback)
        {
            Call(name, () => { callback(); return "done"; });
        }

        private IEnumerable<object> DetectSteps()
        {
            _relatedBundles = ReadRegistrations()
                .Where(r => r.Value.Item1 == UpgradeCode && r.Key != BundleId)
                .ToDictionary(r => r.Key, r => r.Value.Item2);
            int status = Call("OnDetectBegin", () => _application.OnDetectBegin(IsRegistered, _packages.Count)) == Result.Cancel ? E_CANCELLED : S_OK;
            yield return null;

            foreach (var related in _relatedBundles)
            {
                if (status != S_OK) break;
                RelatedOperation operation = related.Value > Version ? RelatedOperation.Downgrade
                    : related.Value < Version ? RelatedOperation.MajorUpgrade : RelatedOperation.None;
                // Each related bundle is reported as an Upgrade relation with an empty tag and as
                // not per-machine, while Burn reports the relation, tag and scope it actually
                // detected.
                if (Call("OnDetectRelatedBundle", () => _application.OnDetectRelatedBundle(related.Key, RelationType.Upgrade, "", false, ToLong(related.Value), operation)) == Result.Cancel)
                    status = E_CANCELLED;
                yield return null;
            }

            HashSet<string> installed = RegisteredPackages(BundleId);
            foreach (Package package in _packages)
            {
                if (status != S_OK) break;
                if (Call("OnDetectPackageBegin", () => _application.OnDetectPackageBegin(package.Id)) == Result.Cancel)
                    status = E_CANCELLED;
                Call("OnDetectPackageComplete", () => _application.OnDetectPackageComplete(package.Id, S_OK, installed.Contains(package.Id) ? PackageState.Present : PackageState.Absent));
                yield return null;
            }

            Call("OnDetectComplete", () => _application.OnDetectComplete(status));
        }

        private IEnumerable<object> PlanSteps(LaunchAction action)
        {
            _plannedAction = action;
            _plannedPackages = new List<Package>();
            _plannedRelatedRemovals = new List<string>();
            int status = Call("OnPlanBegin", () => _application.OnPlanBegin(_packages.Count)) == Result.Cancel ? E_CANCELLED : S_OK;
            yield return null;

            foreach (var related in _relatedBundles)
            {
                if (status != S_OK) break;
                // An older version is replaced by default; others stay unless the application asks otherwise.
                RequestState state = action != LaunchAction.Uninstall && related.Value < Version ? RequestState.Absent : RequestState.None;
                if (Call("OnPlanRelatedBundle", () => _application.OnPlanRelatedBundle(related.Key, ref state)) == Result.Cancel)
                    status = E_CANCELLED;
                if (state == RequestState.Absent)
                    _plannedRelatedRemovals.Add(related.Key);
                yield return null;
            }

            HashSet<string> installed = RegisteredPackages(BundleId);
            foreach (Package package in _packages)
            {
                if (status != S_OK) break;
                RequestState state = action == LaunchAction.Uninstall ? RequestState.Absent
                    : action == LaunchAction.Repair ? RequestState.Repair : RequestState.Present;
                if (Call("OnPlanPackageBegin", () => _application.OnPlanPackageBegin(package.Id, ref state)) == Result.Cancel)
                    status = E_CANCELLED;
                bool present = installed.Contains(package.Id);
                bool execute = state == RequestState.Repair || (state == RequestState.Present && !present) || (state == RequestState.Absent && present);
                if (execute)
                    _plannedPackages.Add(package);
                ActionState executeAction = !execute ? ActionState.None : state == RequestState.Absent ? ActionState.Uninstall : state == RequestState.Repair ? ActionState.Repair : ActionState.Install;
                Call("OnPlanPackageComplete", () => _application.OnPlanPackageComplete(package.Id, S_OK, present ? PackageState.Present : PackageState.Absent, state, executeAction, ActionState.None));
                yield return null;
            }

            Call("OnPlanComplete", () => _application.OnPlanComplete(status));
        }

        private IEnumerable<object> ApplySteps()
        {
            var restart = ApplyRestart.None;
            var cached = new List<string>();
            bool uninstall = _plannedAction == LaunchAction.Uninstall;
            List<Package> toCache = uninstall ? new List<Package>() : _plannedPackages;
            int executeCount = _plannedPackages.Count + _plannedRelatedRemovals.Count;

            _status = Call("OnApplyBegin", () => _application.OnApplyBegin()) == Result.Cancel ? E_CANCELLED : S_OK;
            if (_status == S_OK)
            {
                int phases = (toCache.Count > 0 ? 1 : 0) + (executeCount > 0 ? 1 : 0);
                Call("OnApplyPhaseCount", () => _application.OnApplyPhaseCount(phases));
            }
            yield return null;

            if (_status == S_OK && toCache.Count > 0)
            {
                foreach (object step in CacheSteps(toCache, cached))
                    yield return step;
            }

            if (_status == S_OK && executeCount > 0)
            {
                Call("OnExecuteBegin", () => _application.OnExecuteBegin(executeCount));
                int index = 0;
                // Packages run in plan order even on uninstall, whereas Burn uninstalls a chain in
                // reverse order.
                foreach (string id in _plannedPackages.Select(p => p.Id).Concat(_plannedRelatedRemovals))
                {
                    if (_status != S_OK) break;
                    foreach (object step in ExecuteSteps(id, index++, executeCount))
                        yield return step;
                    Package package = _packages.FirstOrDefault(p => p.Id == id);
                    ApplyRestart packageRestart = _status == S_OK && !uninstall && package != null && package.RequiresRestart ? ApplyRestart.RestartRequired : ApplyRestart.None;
                    if (packageRestart == ApplyRestart.RestartRequired)
                        restart = packageRestart;
                    Call("OnExecutePackageComplete", () => _application.OnExecutePackageComplete(id, _status, packageRestart, (int)Result.None));
                    yield return null;
                }
                Call("OnExecuteComplete", () => _application.OnExecuteComplete(_status));
            }

            if (_status == S_OK)
            {
                foreach (string related in _plannedRelatedRemovals)
                    Directory.Delete(Path.Combine(_cacheRoot, related), true);
                if (uninstall)
                {
                    Call("OnUnregisterBegin", () => _application.OnUnregisterBegin());
                    if (Directory.Exists(BundleFolder))
                        Directory.Delete(BundleFolder, true);
                    Call("OnUnregisterComplete", () => _application.OnUnregisterComplete(S_OK));
                }
                else
                {
                    WriteRegistration();
                }
            }
            else
            {
                // Rollback: what this apply put into the cache goes again.
                foreach (string file in cached)
                    File.Delete(file);
            }

            Result answer = Call("OnApplyComplete", () => _application.OnApplyComplete(_status, restart));
            if (answer == Result.Restart)
                Log(LogLevel.Standard, "The application asked for a restart.");
        }

        private IEnumerable<object> CacheSteps(List<Package> packages, List<string> cached)
        {
            if (Call("OnCacheBegin", () => _application.OnCacheBegin()) == Result.Cancel)
                _status = E_CANCELLED;
            long total = packages.Sum(p => File.Exists(p.SourcePath) ? new FileInfo(p.SourcePath).Length : 0);
            long done = 0;

            foreach (Package package in packages)
            {
                if (_status != S_OK) break;
                string folder = Path.Combine(BundleFolder, package.Id);
                string target = Path.Combine(folder, Path.GetFileName(package.SourcePath));
                Directory.CreateDirectory(folder);
                Call("OnCachePackageBegin", () => _application.OnCachePackageBegin(package.Id, 1, File.Exists(package.SourcePath) ? new FileInfo(package.SourcePath).Length : 0));
                Call("OnCacheAcquireBegin", () => _application.OnCacheAcquireBegin(package.Id, null, CacheOperation.Copy, package.SourcePath));
                yield return null;

                string source = package.SourcePath;
                if (!File.Exists(source))
                {
                    Result resolve = Call("OnResolveSource", () => _application.OnResolveSource(package.Id, null, package.SourcePath, package.DownloadUrl));
                    // Only a Download answer with a URL is honoured, while Burn also tries the
                    // local source again on a Retry answer; here every other answer fails the
                    // package with E_FILENOTFOUND.
                    if (resolve == Result.Download && !string.IsNullOrEmpty(package.DownloadUrl))
                    {
                        source = target + ".download";
                        try
                        {
                            using (var client = new WebClient())
                                client.DownloadFile(package.DownloadUrl, source);
                            cached.Add(source);
                            total += new FileInfo(source).Length;
                        }
                        catch (WebException e)
                        {
                            Log(LogLevel.Error, "Download failed: " + e.Message);
                            _status = E_CANNOTCONNECT;
                        }
                    }
                    else
                    {
                        Log(LogLevel.Error, "Source not found: " + package.SourcePath);
                        _status = E_FILENOTFOUND;
                    }
                }

                if (_status == S_OK)
                {
                    if (!File.Exists(target))
                        cached.Add(target);
                    // Burn verifies each acquired payload's hash or signature before it counts as
                    // cached, but the copy made here is not checked.
                    foreach (object step in CopySteps(package.Id, source, target, done, total))
                        yield return step;
                    done += new FileInfo(source).Length;
                }

                Call("OnCacheAcquireComplete", () => _application.OnCacheAcquireComplete(package.Id, null, _status, (int)Result.None));
                Call("OnCachePackageComplete", () => _application.OnCachePackageComplete(package.Id, _status, (int)Result.None));
                yield return null;
            }

            Call("OnCacheComplete", () => _application.OnCacheComplete(_status));
        }

        private IEnumerable<object> CopySteps(string id, string source, string target, long doneBefore, long total)
        {
            var buffer = new byte[64 * 1024];
            using (var input = File.OpenRead(source))
            using (var output = File.Create(target))
            {
                long length = input.Length;
                long copied = 0;
                do
                {
                    int read = input.Read(buffer, 0, buffer.Length);
                    output.Write(buffer, 0, read);
                    copied += read;
                    int overall = total > 0 ? (int)((doneBefore + copied) * 100 / total) : 100;
                    if (Call("OnCacheAcquireProgress", () => _application.OnCacheAcquireProgress(id, null, copied, length, overall)) == Result.Cancel)
                    {
                        _status = E_CANCELLED;
                        yield break;
                    }
                    yield return null;
                }
                while (copied < length);
            }
        }

        private IEnumerable<object> ExecuteSteps(string id, int index, int count)
        {
            if (Call("OnExecutePackageBegin", () => _application.OnExecutePackageBegin(id, true)) == Result.Cancel)
            {
                _status = E_INSTALLUSEREXIT;
                yield break;
            }
            yield return null;

            // Executing installs nothing and only reports progress in four steps of 25 percent,
            // where Burn runs the package's installer.
            for (int percentage = 25; percentage <= 100; percentage += 25)
            {
                int overall = (index * 100 + percentage) / count;
                Result execute = Call("OnExecuteProgress", () => _application.OnExecuteProgress(id, percentage, overall));
                Result progress = Call("OnProgress", () => _application.OnProgress(percentage, overall));
                if (execute == Result.Cancel || progress == Result.Cancel)
                {
                    _status = E_INSTALLUSEREXIT;
                    yield break;
                }
                yield return null;
            }
        }

        // ---- registration

        private void WriteRegistration()
        {
            Directory.CreateDirectory(BundleFolder);
            var lines = new List<string> { "UpgradeCode=" + UpgradeCode, "Version=" + Version };
            lines.AddRange(RegisteredPackages(BundleId).Union(_plannedPackages.Select(p => p.Id)).Select(id => "Package=" + id));
            File.WriteAllLines(Path.Combine(BundleFolder, RegistrationFileName), lines);
        }

        private Dictionary<string, string[]> ReadRegistrationLines()
        {
            var result = new Dictionary<string, string[]>();
            if (!Directory.Exists(_cacheRoot))
                return result;
            foreach (string folder in Directory.GetDirectories(_cacheRoot))
            {
                string file = Path.Combine(folder, RegistrationFileName);
                if (File.Exists(file))
                    result[Path.GetFileName(folder)] = File.ReadAllLines(file);
            }
            return result;
        }

        private Dictionary<string, Tuple<string, Version>> ReadRegistrations()
        {
            return ReadRegistrationLines().ToDictionary(r => r.Key, r => Tuple.Create(Value(r.Value, "UpgradeCode"), Version.Parse(Value(r.Value, "Version"))));
        }

        private HashSet<string> RegisteredPackages(string bundleId)
        {
            ReadRegistrationLines().TryGetValue(bundleId, out string[] lines);
            return new HashSet<string>((lines ?? new string[0]).Where(l => l.StartsWith("Package=")).Select(l => l.Substring("Package=".Length)));
        }

        private static string Value(string[] lines, string key)
        {
            return lines.First(l => l.StartsWith(key + "=")).Substring(key.Length + 1);
        }

        private static long ToLong(Version version)
        {
            return ((long)version.Major << 48) | ((long)version.Minor << 32) | ((long)Math.Max(version.Build, 0) << 16) | (long)Math.Max(version.Revision, 0);
        }
    }
}
