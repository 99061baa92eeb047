using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Thorlabs.Device.Plugin.ClassesShared
{
    /// <summary>
    /// Shows a Windows Forms folder dialog from WPF code.
    /// </summary>
    public static class FolderBrowserLauncher
    {
        /// <summary>
        /// Shows the dialog owned by the given window, or by the active window when owner is null,
        /// and returns its result.
        /// </summary>
        public static DialogResult ShowFolderBrowser(FolderBrowserDialog dialog, Window owner)
        {
            if (owner == null)
                return dialog.ShowDialog();

            var ownerWindow = new NativeWindow();
            ownerWindow.AssignHandle(new WindowInteropHelper(owner).Handle);
            try
            {
                return dialog.ShowDialog(ownerWindow);
            }
            finally
            {
                ownerWindow.ReleaseHandle();
            }
        }
    }
}
