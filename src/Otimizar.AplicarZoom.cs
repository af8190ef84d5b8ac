/*
 * Forwards mouse-wheel scrolling from a closed combo box to the nearest enclosing ScrollViewer,
 * and applies the drawing zoom. ZoomInicial resets the shared fields zs, zx and zy, then
 * AplicarZoom copies them into the canvas transforms.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WinForms = System.Windows.Forms;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        private static void SemRoda(dynamic cb)
        {
            Evento((object)cb, "PreviewMouseWheel", new Action<dynamic, dynamic>((o, e) =>
            {
                // With the list open, the wheel is left to scroll the list.
                if ((bool)cb.IsDropDownOpen) return;
                // Marking it handled keeps a closed combo box from changing its selection.
                e.Handled = true;
                /* sobe até o ScrollViewer e repassa a rolagem para ele */
                dynamic p = cb.Parent; int n = 0;
                // The walk stops after 40 parents, or when reading Parent throws.
                while (n < 40 && p != null)
                {
                    if (p.GetType().Name == "ScrollViewer")
                    {
                        // One wheel notch up (Delta 120) lowers the offset by 40.
                        p.ScrollToVerticalOffset((double)p.VerticalOffset - (int)e.Delta / 3.0);
                        return;
                    }
                    try { p = p.Parent; } catch { p = null; }
                    n++;
                }
            }));
        }

        private void ZoomInicial()
        {
            zs = 1; zx = 0; zy = 0;
            AplicarZoom();
        }

        private void AplicarZoom()
        {
            // A missing element or a transform of another shape is ignored, and the view stays as
            // it was.
            try
            {
                /* o zoom mexe só nos desenhos (canvas 'desenho') */
                dynamic rt = ((dynamic)El("desenho")).RenderTransform;   /* TransformGroup(0)=Scale(1)=Translate */
                var sc = rt.Children[0]; sc.ScaleX = zs; sc.ScaleY = zs;
                var tr = rt.Children[1]; tr.X = zx; tr.Y = zy;
            }
            catch { }
        }
    }
}
