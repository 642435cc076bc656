using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IxleLia.Framework.UI;
using IxleLia.UI.Controls;
using Microsoft.Win32;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using System.Windows.Interop;
using IxleLia.UI.Views;
using System.Threading.Tasks;
using System.Threading;
using IxleLia.UI;
using MahApps.Metro.IconPacks;
using System.Reflection;
using LANRAVAN.Integrations.WebBrowsers;

namespace IxleLia.Services
{
    class DialogService : IService, IDialogService
    {
        private DialogWindow _window;
        private readonly Stack<Window> _windowStack = new Stack<Window>();

        public Maybe<IList<string>> ShowChooseFilesDialog(string filter, bool allowMultipleSelection)
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    Filter = filter,
                    Multiselect = allowMultipleSelection
                };

                // A null result from ShowDialog counts as cancel, which gives Empty and not an
                // empty list.
                return dialog.ShowDialog(GetCurrentTopWindow()) ?? false
                    ? dialog.FileNames
                    : Maybe<IList<string>>.Empty;
            }
            catch (Exception exception)
            {
                Tracing.TraceHandledError("Cannot open file dialog", exception);
                ShowErrorMessage("An error occurred. Please contact customer support.");
                return Maybe<IList<string>>.Empty;
            }
        }

        public Maybe<string> ShowSaveFileDialog(string defaultFileName, string filter = "All Files|*.*")
        {
            // Invoke runs the save dialog on the UI thread, so callers on worker threads can use
            // it; from the UI thread it runs in place.
            return Application.Current.Dispatcher.Invoke(
                new Func<string, string, Maybe<string>>(ShowSaveFileDialogInternal), defaultFileName,
                filter) as Maybe<string>;
        }

        private Maybe<string> ShowSaveFileDialogInternal(string defaultFileName,
            string filter)
        {
            var dialog = new SaveFileDialog
            {
                FileName = defaultFileName,
                Filter = filter
            };
            return dialog.ShowDialog(GetCurrentTopWindow()) ?? false
                ? dialog.FileName
                : Maybe<string>.Empty;
        }

        public Maybe<string> ShowChooseFolderDialog(string description, bool allowMakeNewFolder)
        {
            try
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dialog.ShowNewFolderButton = allowMakeNewFolder;
                    dialog.Description = description;
                    // The folder browser is a Windows Forms dialog, so the WPF owner window is
                    // wrapped as an IWin32Window to keep the dialog modal over it.
                    return dialog.ShowDialog(GetCurrentTopWindow().GetIWin32Window()) ==
                        System.Windows.Forms.DialogResult.OK
                        ? dialog.SelectedPath
                        : Maybe<string>.Empty;
                }
            }
            catch (Exception exception)
            {
                Tracing.TraceHandledError("Cannot open folder dialog", exception);
                ShowErrorMessage("An error occurred. Please contact customer support.");
                return Maybe<string>.Empty;
            }
        }


        public void ShowErrorMessage(string message)
        {
            var window = GetCurrentTopWindow();
            // With no open window and no main window yet, the box is shown without an owner.
            if (window != null)
            {
                MessageBox.Show(window, message, "IxleLia", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show(message, "IxleLia", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void ShowWarningMessage(string message)
        {
            var window = GetCurrentTopWindow();
            if (window != null)
            {
                MessageBox.Show(window, message, "IxleLia", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MessageBox.Show(message, "IxleLia", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ShowWindow(DialogWindow window)
        {
            var currentTopWindow = GetCurrentTopWindow();
            // A window can't own itself, so Owner is set only when another window is on top.
            if (currentTopWindow != window)
            {
                window.Owner = currentTopWindow;
            }
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Show();
        }

        public bool? ShowDialog(Window dialog)
        {
            var currentTopWindow = GetCurrentTopWindow();
            // If the dialog is already the top window it has no owner to centre on, so it is
            // centred on the screen.
            if (currentTopWindow != dialog)
            {
                dialog.Owner = currentTopWindow;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            try
            {
                // Pushed before ShowDialog so dialogs opened from inside this one take it as their
                // owner; the finally block pops it even when ShowDialog throws.
                _windowStack.Push(dialog);
                // DialogActive is set only when the main window is the owner, and the finally
                // block resets it even if ShowDialog throws.
                if (currentTopWindow is MainWindow)
                {
                    (currentTopWindow as MainWindow).DialogActive = true;
                }
                return dialog.ShowDialog();
            }
            finally
            {
                _windowStack.Pop();
                if (currentTopWindow is MainWindow)
                {
                    (currentTopWindow as MainWindow).DialogActive = false;
                }
            }
        }

        public bool? ShowConfirm(string prompt)
        {
            var dialog = new ConfirmDialog(prompt) { Buttons = MessageBoxButton.YesNo, AcceptButtonText = "Yes", CancelButtonText = "No" };
            return ShowDialog(dialog);
        }

        public bool? ShowConfirm(string prompt, string acceptButtonText)
        {
            var dialog = new ConfirmDialog(prompt) { Buttons = MessageBoxButton.YesNo, AcceptButtonText = acceptButtonText, CancelButtonText = "No" };
            return ShowDialog(dialog);
        }

        public bool? ShowConfirm(string prompt, PackIconMaterialKind materialsIconKind, string subText = null, string acceptButtonText = null, string cancelButtonText = null)
        {
            var dialog = new ConfirmDialog(prompt) {SubText = subText, MaterialsIconKind = materialsIconKind, Buttons = MessageBoxButton.YesNo, AcceptButtonText= acceptButtonText, CancelButtonText = cancelButtonText };
            return ShowDialog(dialog);
        }

        private bool? ShowMessageBox(string prompt, string subText, MessageBoxButton buttons)
        {
            var dialog = new ConfirmDialog(prompt) { Buttons = buttons };
            if (!string.IsNullOrEmpty(subText))
            {
                dialog.SubText = subText;
            }
            dialog.SectionBorderPadding = new Thickness(24, 6, 24, 24);

            return ShowDialog(dialog);
        }

        public bool? ShowInformation(string message, string subText = null)
        {
            return ShowMessageBox(message, subText, MessageBoxButton.OK);
        }

        public void ShowWindowForViewModel(DialogViewModel viewModel, Thickness? sectionBorderPadding = null)
        {
            var view = FindViewForViewModelType(viewModel.GetType());
            view.DataContext = viewModel;
            var resizable = DialogWindow.GetResizable(view);

            // One modeless window is reused while it is still visible; the new view made above is
            // then not placed in it, and the new view model's Closed is not wired up.
            if (_window == null || !_window.IsVisible)
            {
                _window = new DialogWindow
                {
                    ResizeMode = resizable ? ResizeMode.CanResize : ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    Content = view
                };
                if (sectionBorderPadding != null)
                {
                    _window.SectionBorderPadding = (Thickness)sectionBorderPadding;
                }
                // The handler reads the field when it runs, so it closes whichever window _window
                // points to at that time.
                viewModel.Closed += (a, b) => _window.Close();
                // With no system title bar, a left mouse press anywhere on the window drags it.
                _window.MouseDown += (sender, args) =>
                {
                    if (args.ChangedButton == System.Windows.Input.MouseButton.Left)
                    {
                        (sender as Window).DragMove();
                    }
                };
            }
            ShowWindow(_window);
        }

        public bool? ShowDialogForViewModel(DialogViewModel viewModel)
        {
            // A missing view or any failure while showing the dialog is traced and returned as
            // false, not thrown.
            bool? result = false;
            try
            {
                var view = FindViewForViewModelType(viewModel.GetType());
                view.DataContext = viewModel;
                var resizable = DialogWindow.GetResizable(view);
                var window = new DialogWindow
                {
                    ResizeMode = resizable ? ResizeMode.CanResize : ResizeMode.NoResize,
                    Content = view,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                viewModel.Closed += (a, b) =>
                {
                    // DialogResult can only be set while the window is loaded and shown modally;
                    // setting it at other times throws, so then the window is just closed.
                    if (window.IsLoaded && ComponentDispatcher.IsThreadModal)
                    {
                        window.DialogResult = viewModel.DialogResult;
                    }
                    window.Close();
                };
                result = ShowDialog(window);
            }
            catch (Exception e)
            {
                Tracing.TraceHandledError("Could not open dialog for viewmodel", e);
            }

            return result;
        }

        public void ShowOperationProgress(IOperationProgressSource progressSource)
        {
            var window = new OperationProgressWindow { Owner = GetCurrentTopWindow() };
            window.ShowProgressModally(progressSource);
        }

        public void LaunchUri(string uri)
        {
            try
            {
                BrowserHelper.LaunchInBrowser(uri);
            }
            catch (OpenWebBrowserException ex)
            {
                Tracing.TraceHandledError(Tracing.EventCodes.Generic, ex);
                ShowErrorMessage(ex.Message);
            }
        }

        private FrameworkElement FindViewForViewModelType(Type getType)
        {
            var viewModelTypeName = getType.Name;
            // The view is found by naming rule: for A.B.ViewModels.FooViewModel it looks up the
            // type A.B.Views.FooView.
            var originalNamespace = getType.Namespace.Split('.');
            var viewNamespace = string.Join(".", originalNamespace.TakeAllExceptLast().Concat(new[] { "Views" }));
            // The last five characters are cut off without checking that the name ends in "Model",
            // so a name that doesn't gives a wrong type name or throws.
            var viewTypeName = viewModelTypeName.Substring(0, viewModelTypeName.Length - "Model".Length);
            var viewTypeFullName = viewNamespace + "." + viewTypeName;
            // Type.GetType with a name that has no assembly part only searches the calling
            // assembly and mscorlib, so views must live in this assembly.
            var viewType = Type.GetType(viewTypeFullName);
            if (viewType == null)
            {
                throw new ArgumentException(string.Format(
                    "Could not find View corresponding to ViewModel '{0}'. Tried '{1}' but Type was not found.", viewModelTypeName, viewTypeFullName));
            }
            if (!typeof(FrameworkElement).IsAssignableFrom(viewType))
            {
                throw new ArgumentException(string.Format("Expected {0} (View for {1}) to be derived from FrameworkElement",
                    viewTypeFullName, viewModelTypeName));
            }
            // The view type needs a public parameterless constructor.
            return Activator.CreateInstance(viewType) as FrameworkElement;
        }


        private Window GetCurrentTopWindow()
        {
            // The dialog at the top of the stack owns new windows; with none open, the
            // application's main window does.
            return _windowStack.Count > 0 ? _windowStack.Peek() : Application.Current.MainWindow;
        }

        public bool? ShowTraktorOpenDialog(string cancelText = "Cancel")
        {
            var result = ShowConfirm("Unable to export Cue Points while Traktor is open. Please close Traktor and try again.", PackIconMaterialKind.TrayArrowUp, acceptButtonText: "Try Again", cancelButtonText: cancelText);

            return result;
        }

        public void ShowProgressAndReportErrors(Task task, string operationText)
        {
            var progress = task.ToOperationProgressSource(operationText);
            // This continuation runs only when the task faults, and on the UI thread, so the error
            // box can be shown; it reports the first inner exception only.
            task.ContinueWith(t =>
            {
                ShowErrorMessage("An error occurred when adding files to the queue: " +
                                 t.Exception.InnerException.Message);
                Tracing.TraceHandledError(Tracing.EventCodes.AddFilesToQueue, task.Exception.InnerException);
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, Schedulers.UIThread);
            // The modal progress window blocks until the task ends, so the error box appears after
            // the progress window or above it.
            ShowOperationProgress(progress);
        }
    }

}
