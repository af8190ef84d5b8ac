using System.IO.Compression;

namespace BriveVo
{
    sealed partial class Otimizar : Ferramenta
    {
        /// <summary>
        /// Creates a 14pt text at (x, y) on the layer, then shifts it so its bounding box's left
        /// and top edges sit exactly at x and y; any failure leaves no error.
        /// </summary>
        static void Etiqueta(dynamic lyr, double x, double y, string texto)
        {
            try
            {
                dynamic t = lyr.CreateArtisticText(x, y, texto);
                try { t.Text.Story.Size = 14f; } catch { }
                try { t.Fill.UniformColor.CMYKAssign(0, 0, 0, 70); } catch { }
                t.Name = "Etiqueta do encaixe";

                double l, tp, r, b;
                Cdr.Caixa(t, out l, out tp, out r, out b);
                // Shifting by the offset between the box and the target aligns the corner; e.g.
                // x=10 with box left 9.5 moves right by 0.5.
                t.Move(x - l, y - tp);
            }
            catch { }
        }

        // Remove da pagina apenas as camadas das cartelas geradas.
        static void RemoverCamadas(dynamic pg)
        {
            try
            {
                // Counting down from Count to 1 keeps the indexes of layers not yet visited valid
                // after each deletion.
                for (int i = (int)pg.Layers.Count; i >= 1; i--)
                {
                    dynamic lyr = Cdr.Item(pg.Layers, i);
                    string nome = lyr.Name;
                    // Camadas que NAO sao as criadas pelo plugin.
                    if (nome != C_IMP && nome != C_GUIAS && nome != C_CORTE && nome != C_MARCAS)
                        continue;
                    // Making the layer editable first lets Delete proceed; a failure here is
                    // ignored.
                    try { lyr.Editable = true; } catch { }
                    lyr.Delete();
                }
            }
            catch { }
        }

        static int ZOrdem(dynamic s, int n)
        {
            // If ZOrder cannot be read, -n is returned instead.
            try { return (int)s.ZOrder; } catch { return -n; }
        }

    }
}
