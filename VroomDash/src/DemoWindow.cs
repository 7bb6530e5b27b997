using System.Windows;
using System.Windows.Controls;

namespace VroomDash
{
    /// <summary>
    /// A plain window, opened from the settings panel's demo button.
    /// </summary>
    public class DemoWindow : Window
    {
        public DemoWindow()
        {
            Title = "Demo window";
            Width = 320;
            Height = 160;
            Content = new TextBlock { Text = "Demo window", Margin = new Thickness(16) };
        }
    }
}
