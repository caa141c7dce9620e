/*
 * Shows a standard message box owned by the application's main window, titled with that window's
 * title, when the window is visible; otherwise the box has no owner and an empty caption.
 */
using System.Windows;

namespace SydaTia
{
    /// <summary>
    /// A message box over the program's main window.
    /// </summary>
    public static class AppMessageBox
    {
        public static MessageBoxResult Show(string text, MessageBoxButton button)
        {
            Window owner = Application.Current == null ? null : Application.Current.MainWindow;
            if (owner != null && owner.IsVisible)
            {
                return MessageBox.Show(owner, text, owner.Title, button);
            }
            return MessageBox.Show(text, string.Empty, button);
        }
    }
}
