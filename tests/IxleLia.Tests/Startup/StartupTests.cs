using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Autofac.Features.Metadata;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.UI;
using IxleLia.InitialisationTasks;
using IxleLia.Services;
using IxleLia.UI.ViewModels;
using NHibernate;
using Xunit;

namespace IxleLia.Tests.Startup
{
    /// <summary>
    /// Builds the program's real container the way App does, in a data folder of its own
    /// (ApplicationPaths and the settings live under XDG_DATA_HOME under Mono). Startables are
    /// not started here: several of them reach for Windows (WMI, window handles) when started.
    /// </summary>
    [Collection("Startup")]
    public class StartupTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ixlelia-start-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly IContainer _container;

        public StartupTests()
        {
            Directory.CreateDirectory(_root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _root);
            _container = new LanraVanContainerBuilder().BuildContainer(ContainerBuildOptions.IgnoreStartableComponents);
        }

        public void Dispose()
        {
            _container.Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        /// <summary>
        /// DialogService holds WPF windows, so Mono cannot load it and the scan leaves it out; no
        /// IDialogService can be made there at all (its signatures name WPF types). The tasks get
        /// none instead: a task that asks for a dialog fails the test.
        /// </summary>
        [Fact]
        public void The_initialisation_tasks_run_in_order_and_leave_a_seeded_database()
        {
            var noDialogs = new Parameter[]
            {
                new TypedParameter(typeof(IDialogService), null),
                new TypedParameter(typeof(Lazy<IDialogService>), new Lazy<IDialogService>(() => throw new NotSupportedException("No dialogs under Mono")))
            };
            var tasks = _container.Resolve<IEnumerable<Meta<IInitialisationTask>>>(noDialogs)
                .OrderBy(task => task.Metadata["Order"])
                .ToList();

            Assert.Equal(tasks.Count, tasks.Select(task => task.Metadata["Order"]).Distinct().Count());
            Assert.All(tasks, task => Assert.True(task.Value.DoTask(), task.Value.GetType().Name));

            Assert.True(File.Exists(ApplicationPaths.LANRAVANDatabaseLocation));
            using (var session = _container.Resolve<Lazy<ISessionFactory>>().Value.OpenSession())
            {
                var roots = session.QueryOver<Collection>().Where(c => c.IsLibrary).List();
                Assert.Equal(
                    new[] { LibraryTypes.IxleLia, LibraryTypes.Traktor, LibraryTypes.ITunes, LibraryTypes.Serato }.OrderBy(t => t),
                    roots.Select(c => c.LibraryType).OrderBy(t => t));
            }
        }

        [Fact]
        public void One_session_factory_and_one_messenger_serve_the_whole_program()
        {
            Assert.Same(_container.Resolve<Lazy<ISessionFactory>>(), _container.Resolve<Lazy<ISessionFactory>>());
            Assert.Same(_container.Resolve<Messenger>(), _container.Resolve<Messenger>());

            using (var first = _container.BeginLifetimeScope())
            using (var second = _container.BeginLifetimeScope())
            {
                Assert.NotSame(first.Resolve<ScopedMessenger>(), second.Resolve<ScopedMessenger>());
                Assert.Same(first.Resolve<ScopedMessenger>(), first.Resolve<ScopedMessenger>());
            }
        }

        /// <summary>
        /// A registration may fail here only because Mono cannot load a Windows-only piece (WPF
        /// UI, user32, its Dispatcher), or because it needs an interface that nothing in the
        /// program implements yet. A type whose callers make it through a Func with arguments
        /// (an error type, a song id, a server address) is not resolved bare. An implemented but
        /// unregistered dependency fails the test.
        /// </summary>
        [Fact]
        public void Every_registration_resolves_or_waits_only_for_what_Mono_or_the_program_lacks()
        {
            var faults = new List<string>();
            var services = _container.ComponentRegistry.Registrations
                .SelectMany(r => r.Services)
                .OfType<TypedService>()
                .Where(s => !s.ServiceType.IsGenericTypeDefinition && s.ServiceType != typeof(ILifetimeScope) && s.ServiceType != typeof(IComponentContext))
                .Where(s => !FactoryMadeTypes().Contains(s.ServiceType))
                .Distinct();

            foreach (var service in services)
            {
                using (var scope = _container.BeginLifetimeScope())
                {
                    try
                    {
                        scope.ResolveService(service);
                    }
                    catch (Exception exception)
                    {
                        if (!IsWindowsOnly(exception) && !WaitsForMissingImplementation(exception))
                        {
                            faults.Add(service.ServiceType.FullName + ": " + Innermost(exception).Message);
                        }
                    }
                }
            }

            Assert.True(faults.Count == 0, string.Join(Environment.NewLine, faults));
        }

        [Fact]
        public void A_notification_panel_that_asks_to_close_is_hidden()
        {
            var panels = _container.Resolve<INotificationPanelService>();
            var panel = new NotificationPanelViewModel();

            panels.ShowPanel(panel);
            Assert.True(panels.IsVisible);
            Assert.Same(panel, panels.ViewModel);

            panel.Close();
            Assert.False(panels.IsVisible);
            Assert.Null(panels.ViewModel);
        }

        private static IEnumerable<Exception> Chain(Exception exception)
        {
            for (var e = exception; e != null; e = e.InnerException)
            {
                yield return e;
            }
        }

        private static Exception Innermost(Exception exception) => Chain(exception).Last();

        private static bool IsWindowsOnly(Exception exception)
        {
            return Chain(exception).Any(e =>
                e is DllNotFoundException
                || e is EntryPointNotFoundException
                || (e is NotImplementedException && Regex.IsMatch(e.StackTrace ?? "", @"^\s*at [^(]*Dispatcher"))
                || ((e is FileNotFoundException || e is TypeLoadException || e is TypeInitializationException || e is BadImageFormatException)
                    && (Regex.IsMatch(e.ToString(), "Presentation|WindowsBase|user32|System.Windows.Forms") || NamesWindowsOnlyType(e.Message, 0))));
        }

        /// <summary>
        /// Once Mono has failed to lay out a type it names only that type ("Invalid type X for
        /// instance field ..."); laying X out again tells which assembly, possibly through X's own fields.
        /// </summary>
        private static bool NamesWindowsOnlyType(string message, int depth)
        {
            var match = Regex.Match(message, @"Invalid type ([^ \[]+)");
            var type = match.Success && depth < 5
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(match.Groups[1].Value.Replace('/', '+'), false)).FirstOrDefault(t => t != null)
                : null;
            try
            {
                type?.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                return false;
            }
            catch (TypeLoadException e)
            {
                return Regex.IsMatch(e.Message, "Presentation|WindowsBase") || NamesWindowsOnlyType(e.Message, depth + 1);
            }
        }

        /// <summary>The T of every Func&lt;..., T&gt; with arguments that a constructor in the program asks for.</summary>
        private static HashSet<Type> FactoryMadeTypes()
        {
            return new HashSet<Type>(LoadableTypes(typeof(LanraVanContainerBuilder).Assembly)
                .SelectMany(t =>
                {
                    try { return t.GetConstructors(); }
                    catch (TypeLoadException) { return new System.Reflection.ConstructorInfo[0]; }
                })
                .SelectMany(c =>
                {
                    try { return c.GetParameters(); }
                    catch (FileNotFoundException) { return new System.Reflection.ParameterInfo[0]; }
                })
                .Select(p => p.ParameterType)
                .Where(t => t.IsGenericType && t.Name.StartsWith("Func`") && t.GetGenericArguments().Length > 1)
                .Select(t => t.GetGenericArguments().Last()));
        }

        private static bool WaitsForMissingImplementation(Exception exception)
        {
            var program = typeof(LanraVanContainerBuilder).Assembly;
            var missing = Chain(exception)
                .SelectMany(e => Regex.Matches(e.Message, @"Cannot resolve parameter '([^ ']+) ").Cast<Match>())
                .Select(m => program.GetType(m.Groups[1].Value))
                .ToList();

            return missing.Count > 0 && missing.All(type =>
                type != null && type.IsInterface
                && !LoadableTypes(program).Any(t => !t.IsAbstract && !t.IsInterface && Implements(t, type)));
        }

        /// <summary>A class Mono cannot lay out (DialogService, with its window fields) implements nothing here.</summary>
        private static bool Implements(Type type, Type contract)
        {
            try
            {
                return contract.IsAssignableFrom(type);
            }
            catch (TypeLoadException e) when (Regex.IsMatch(e.Message, "Presentation|WindowsBase") || NamesWindowsOnlyType(e.Message, 0))
            {
                return false;
            }
        }

        private static IEnumerable<Type> LoadableTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }
    }
}
