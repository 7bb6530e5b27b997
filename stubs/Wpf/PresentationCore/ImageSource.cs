// Stand-in for WPF's ImageSource at run time on .NET: the menu icon's type. Nothing creates one,
// since the panel is not run here.
namespace System.Windows.Media
{
    public class ImageSource
    {
    }
}
