// Stand-in for WPF's Control at run time on .NET: the settings interface's return type. Nothing
// creates one, since the panel is not run here.
namespace System.Windows.Controls
{
    public class Control
    {
    }
}
