using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows;
using Point = System.Windows.Point;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
        // Devolve a cor uniforme do preenchimento de um shape do GBox. Em
        // preenchimento RectGradient, usa a cor do maior Box3 entre os Shapes.
        // Devolve null se não conseguir.
        private static object CorDoFundo(dynamic s)
        {
            // A failure reading the solid fill is swallowed here so the gradient check below still
            // runs.
            try
            {
                if ((int)s.Fill.Type == 1) // Solid == 1
                {
                    return s.Fill.UniformColor;
                }
            }
            catch { }
            try {
            if (s.Fill.Type == 7) // RectGradient == 7.
            {
                // Pega o maior retângulo (Box3 com maior Size.Width × Size.Height).
                dynamic achado = null;
                double areaMax = 0d;
                foreach (dynamic b in (IEnumerable)s.Shapes)
                {
                    // One unreadable child is skipped without ending the scan of the others.
                    try
                    {
                        // Only children with a solid fill can be chosen, since their colour is
                        // what gets returned.
                        if ((int)b.Fill.Type != 1) continue; // Box3
                        double w = (double)b.SizeWidth;
                        double area = w * (double)b.SizeHeight;
                        // Strict comparison keeps the first of equal areas, and a zero area is
                        // never chosen.
                        if (area > areaMax)
                        {
                            areaMax = area;
                            achado = b;
                        }
                    }
                    catch { }
                }
                if (achado != null)
                {
                    return achado.Fill.UniformColor;
                }
            }
            }
            catch { }
            return null;
        }
    }
}
