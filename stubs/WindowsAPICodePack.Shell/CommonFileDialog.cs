// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialog (WindowsAPICodePack-Shell, not served):
// only the members the project calls; the dialogs are shown with the WinForms dialogs.
using System;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public abstract class CommonFileDialog : IDisposable
    {
        /// <summary>
        /// The common item dialogs exist from Windows Vista (NT 6.0) on.
        /// </summary>
        public static bool IsPlatformSupported =>
            Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;

        public string DefaultDirectory { get; set; }

        public string FileName { get; protected set; }

        public abstract CommonFileDialogResult ShowDialog();

        public virtual void Dispose()
        {
        }
    }
}
