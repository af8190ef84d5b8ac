/*
 * Finds a page layer by name or creates it, and measures the rightmost edge of shapes across a set
 * of layers while counting shapes whose names begin with the fit-label prefix.
 */
using System;
using System.Windows;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        // Camada da pagina com esse nome (editavel e visivel); cria se nao existir.
        private static dynamic Camada(dynamic pg, string nome)
        {
            // Any error while reading the layers falls through to creating the layer.
            try
            {
                // Layers are indexed from 1 up to Count inclusive.
                for (int i = 1; i <= (int)pg.Layers.Count; i++)
                {
                    var c = Cdr.Item(pg.Layers, i);
                    if ((string)c.Name != nome) continue;
                    // Failures to unlock or show the layer are ignored, and the layer is still
                    // returned.
                    try { c.Editable = true; c.Visible = true; } catch { }
                    return c;
                }
            }
            catch { }
            return pg.CreateLayer(nome);
        }

        // Fim horizontal (bbox direito) da ocupacao das camadas e quantidade de encaixes existentes.
        private static void Ocupado(object[] camadas, out double fimX, out int encaixes)
        {
            // NaN means no sized shape has been seen yet.
            fimX = double.NaN; encaixes = 0;
            foreach (object cam0 in camadas)
            {
                dynamic cam = cam0; if (cam == null) continue;
                try
                {
                    foreach (dynamic s in cam.Shapes)
                    {
                        double x, y, w, h;
                        Cdr.Caixa(s, out x, out y, out w, out h);
                        // Shapes with zero width and height are skipped; x=10, w=5 gives an edge
                        // of 15.
                        if (w > 0 || h > 0) fimX = double.IsNaN(fimX) ? x + w : Math.Max(fimX, x + w);
                        try { if (((string)s.Name).StartsWith("Etiqueta do encaixe")) encaixes++; } catch { }
                    }
                }
                catch { }
            }
            // Occupied space without any labels counts as one fit.
            if (encaixes == 0 && !double.IsNaN(fimX)) encaixes = 1;
        }
    }
}
