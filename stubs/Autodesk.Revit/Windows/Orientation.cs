// Stand-in for WPF's System.Windows.Controls.Orientation, the one WPF type the ribbon stand-in uses.
namespace System.Windows.Controls;

public enum Orientation
{
    Horizontal,
    Vertical
}
