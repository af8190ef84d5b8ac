using System.Windows;
using System.Windows.Media;
using WPoint = System.Windows.Point;
using WPen = System.Windows.Media.Pen;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
        private static bool Tracejada(dynamic s)
        {
            // Any missing member, null link or failed cast reads as not dashed.
            try { return (int)s.Outline.Style.DashCount > 0; }
            catch { return false; }
        }
    }
}
