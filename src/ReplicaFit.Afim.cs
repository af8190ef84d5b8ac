using System;
using System.Collections.Generic;

namespace BriveVo
{
    internal sealed partial class ReplicaFit : Ferramenta
    {
        /// <summary>O contorno de maior área (em valor absoluto) de cada parte; contornos com menos de 3 pontos são ignorados.</summary>
        private static List<double[]> ContornosDe(List<object> partes)
        {
            var cs = new List<double[]>();
            foreach (dynamic p in partes)
            {
                double[] t = null; double a = 0;
                foreach (dynamic t2 in Analise.Contorno(p))
                {
                    if (t2.Length < 6) continue;            // menos de 3 pontos: não é um contorno
                    // Area sign depends on winding direction, so only magnitude is compared.
                    var s = Math.Abs(Geo.Area(t2));
                    if (s > a) { a = s; t = t2; }
                }
                // Parts with no valid contour are skipped, so the result can be shorter than
                // partes.
                if (t != null) cs.Add(t);
            }
            return cs;
        }

        /// <summary>Descobre, uma única vez, a ordem dos termos de cisalhamento de AffineTransform com um retângulo de teste:
        /// <b>1</b> = (a, b, c, d, cx, cy), <b>2</b> = (a, c, b, d, cx, cy), <b>-1</b> = indisponível.</summary>
        private static int ConvencaoAfim()
        {
            // 0 means not yet tested. A result of -1 is cached too, so a failed test is never
            // repeated.
            if (convAfim != 0) return convAfim;
            dynamic pg = null;
            try
            {
                // This 10×10 test rectangle goes on the active layer and is deleted afterwards,
                // even on failure.
                pg = Cdr.Doc.ActiveLayer.CreateRectangle2(0, 0, 10, 10);
                pg.AffineTransform(1, 0.5, 0.0, 1, 5, 5);
                double x, y, w, h;
                Cdr.Caixa(pg, out x, out y, out w, out h);
                // A 0.5 shear turns one side of the 10×10 box into about 15 while the other stays
                // 10. The margin of 2 separates that from rounding, and no clear winner gives -1.
                convAfim = (w > h + 2) ? 1 : ((h > w + 2) ? 2 : -1);
            }
            catch (Exception e)
            {
                Log.Info("replica: AffineTransform indisponível (" + e.Message + ")");
                convAfim = -1;
            }
            finally { try { if (pg != null) pg.Delete(); } catch { } }
            Log.Info("replica: convenção da matriz " + convAfim);
            return convAfim;
        }

        /// <summary>Aplica a matriz afim à forma na convenção descoberta por <see cref="ConvencaoAfim"/>; false se a transformação não estiver disponível ou falhar.</summary>
        private static bool Afim(dynamic s, double a, double b, double c, double d, double cx, double cy)
        {
            int m = ConvencaoAfim();
            if (m < 0) return false;
            try
            {
                // Convention 2 passes b and c swapped.
                if (m == 1) s.AffineTransform(a, b, c, d, cx, cy);
                else s.AffineTransform(a, c, b, d, cx, cy);
                return true;
            }
            catch { return false; }
        }
    }
}
