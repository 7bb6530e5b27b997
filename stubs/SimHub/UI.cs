// Stand-in for the host's WPF helpers that the settings panel uses: a styled message box and
// the panel's data context. The real host program is not rebuilt here; the message box is a
// plain WPF one.
using System.Threading.Tasks;
using System.Windows;

namespace SimHub.Plugins.Styles
{
    public static class SHMessageBox
    {
        public static Task<MessageBoxResult> Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
            => Task.FromResult(MessageBox.Show(text, caption, button, icon));

        public static Task<MessageBoxResult> Show(string text)
            => Task.FromResult(MessageBox.Show(text));
    }
}

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// The settings panel's DataContext; nothing reads a member of it.
    /// </summary>
    public class SettingsModule
    {
    }
}
