/*
 * Computes the geometry for copying shapes onto a target. It fits a transform from source to
 * destination points, trying a full least-squares affine fit and falling back to a separate line
 * per axis when that fit is degenerate. Under that transform it matches source parts one-to-one to
 * destination parts by bounding-box overlap, and it finds which part polygon a box falls in. It
 * also collects leaf fill colours and snaps a logo scale to 1 near unity. Transforms are six
 * numbers {a,b,c,d,e,f}, meaning x' = a·x + b·y + e and y' = c·x + d·y + f.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BriveVo
{
    internal sealed partial class ReplicaFit : Ferramenta
    {
        static HashSet<string> CoresDe(dynamic s)
        {
            var r = new HashSet<string>();
            var l = new List<dynamic>();
            // Cdr.Folhas fills l with the leaves of s, and only those leaves are inspected.
            Cdr.Folhas(s, l);
            foreach (dynamic f in l)
            {
                // Fill type 1 adds the colour's hex string, type 0 adds nothing and any other type
                // adds "?". A shape that throws while being read is skipped, so the set may be
                // incomplete.
                try { if ((int)f.Fill.Type == 1) r.Add(Cdr.Hex(f.Fill.UniformColor)); else if ((int)f.Fill.Type != 0) r.Add("?"); }
                catch { }
            }
            return r;
        }

        static int PecaDe(List<double[]> partes, double x0, double y0, double x1, double y1)
        {
            var cx = (x0 + x1) / 2; var cy = (y0 + y1) / 2;
            // The first part that contains the box centre wins outright.
            for (int i = 0; i < partes.Count; i++) if (Deforma.Dentro(partes[i], cx, cy)) return i;
            // Otherwise the box is sampled on a 7×7 grid, corners included, and the part holding
            // the most samples wins. Ties keep the earlier index, and 0 is returned if no part
            // holds any sample.
            int best = 0, count = -1;
            for (int i = 0; i < partes.Count; i++)
            {
                int c = 0;
                for (int a = 0; a <= 6; a++) for (int b = 0; b <= 6; b++)
                    if (Deforma.Dentro(partes[i], x0 + (x1 - x0) * a / 6, y0 + (y1 - y0) * b / 6)) c++;
                if (c > count) { count = c; best = i; }
            }
            return best;
        }

        /// <summary>Mapeia origem → destino eixo a eixo (uma reta por eixo, mínimos
        /// quadrados).</summary>
        static double[] AjusteEixos(List<double[]> src, List<double[]> dst)
        {
            var rx = Reta(src.ConvertAll(p => p[0]), dst.ConvertAll(p => p[0]));
            var ry = Reta(src.ConvertAll(p => p[1]), dst.ConvertAll(p => p[1]));
            // There are no cross terms: x' depends only on x and y' only on y.
            return new[] { rx[0], 0, 0, ry[0], rx[1], ry[1] };
        }

        static double[] Reta(List<double> x, List<double> y)
        {
            int n = x.Count;
            // Average throws on an empty list, so both lists need at least one value.
            double mx = x.Average(), my = y.Average(), sxx = 0, sxy = 0;
            for (int i = 0; i < n; i++) { sxx += (x[i] - mx) * (x[i] - mx); sxy += (x[i] - mx) * (y[i] - my); }
            // If all x are nearly equal the slope defaults to 1. Example: x={0,2}, y={1,5} gives
            // mx=1, my=3, sxx=2, sxy=4, slope 2, intercept 1.
            double a = sxx > 1e-12 ? sxy / sxx : 1;
            return new[] { a, my - a * mx };
        }

        /// <summary>Ajuste afim origem → destino por mínimos quadrados; se o sistema
        /// for degenerado, cai no ajuste eixo a eixo.</summary>
        static double[] AjusteAfim(List<double[]> src, List<double[]> dst)
        {
            int n = src.Count;
            double mx = src.Average(p => p[0]), my = src.Average(p => p[1]);
            double ux = dst.Average(p => p[0]), uy = dst.Average(p => p[1]);
            double sxx = 0, sxy = 0, syy = 0, sxu = 0, syu = 0, sxv = 0, syv = 0;
            for (int i = 0; i < n; i++)
            {
                // Both point sets are centred on their means, so the offsets drop out of the
                // normal equations.
                double x = src[i][0] - mx, y = src[i][1] - my, u = dst[i][0] - ux, v = dst[i][1] - uy;
                sxx += x * x; sxy += x * y; syy += y * y;
                sxu += x * u; syu += y * u; sxv += x * v; syv += y * v;
            }
            // The determinant is near zero when the source points are collinear or coincide,
            // leaving the 2×2 system unsolvable.
            double det = sxx * syy - sxy * sxy;
            if (Math.Abs(det) < 1e-12) return AjusteEixos(src, dst);
            // Cramer's rule gives the row (a,b) from the u sums and (c,d) from the v sums.
            double a = (sxu * syy - syu * sxy) / det, b = (syu * sxx - sxu * sxy) / det;
            double c = (sxv * syy - syv * sxy) / det, d = (syv * sxx - sxv * sxy) / det;
            return new[] { a, b, c, d, ux - a * mx - b * my, uy - c * mx - d * my };
        }

        /// <summary>Correspondência por maior sobreposição de caixa, 1-1.</summary>
        static int[] Correspondencia(double[,] OB, double[,] DB, int n, Func<double, double, double[]> T)
        {
            var BT = new double[n, 4];
            for (int p = 0; p < n; p++)
            {
                // OB and DB rows start at 1, so part p is in row p+1, holding x0,y0,x1,y1.
                var a = T(OB[p + 1, 0], OB[p + 1, 1]);
                var b = T(OB[p + 1, 2], OB[p + 1, 3]);
                // Both corners are transformed and re-ordered with min/max, giving an axis-aligned
                // box even under rotation or mirroring.
                BT[p, 0] = Math.Min(a[0], b[0]); BT[p, 1] = Math.Min(a[1], b[1]);
                BT[p, 2] = Math.Max(a[0], b[0]); BT[p, 3] = Math.Max(a[1], b[1]);
            }
            var prs = new List<double[]>();
            for (int oi = 0; oi < n; oi++)
            {
                for (int di = 0; di < n; di++)
                {
                    double ix = Math.Min(BT[oi, 2], DB[di + 1, 2]) - Math.Max(BT[oi, 0], DB[di + 1, 0]);
                    double iy = Math.Min(BT[oi, 3], DB[di + 1, 3]) - Math.Max(BT[oi, 1], DB[di + 1, 1]);
                    double inter = ix > 0 && iy > 0 ? ix * iy : 0;
                    double uni = (BT[oi, 2] - BT[oi, 0]) * (BT[oi, 3] - BT[oi, 1])
                               + (DB[di + 1, 2] - DB[di + 1, 0]) * (DB[di + 1, 3] - DB[di + 1, 1]) - inter;
                    // The score is intersection over union, with the union floored to avoid
                    // dividing by zero.
                    prs.Add(new[] { inter / Math.Max(1e-9, uni), oi, di });
                }
            }
            var map = Enumerable.Repeat(-1, n).ToArray();
            var usado = new bool[n];
            // Greedy matching takes the highest score first; the stable sort keeps tied pairs in
            // loop order.
            foreach (var p in prs.OrderByDescending(s => s[0]))
            {
                int oi = (int)p[1], di = (int)p[2];
                // Pairs with no overlap are never assigned.
                if (map[oi] < 0 && !usado[di] && !(p[0] <= 0)) { map[oi] = di; usado[di] = true; }
            }
            // If any source part stays unmatched, null is returned instead of a partial map.
            if (map.Any(v => v < 0)) return null;
            Log.Info("replica: partes origem->destino " + string.Join(",", map));
            return map;
        }

        /// <summary>Fator de escala do logo: média geométrica dos fatores dos dois
        /// eixos; diferenças de até 15% são tratadas como pose, não tamanho.</summary>
        static double TamanhoLogo(double sx, double sy)
        {
            // Abs keeps a mirrored axis positive. Example: sx=1.2, sy=0.9 gives √1.08 ≈ 1.04,
            // which snaps to 1.0; sx=sy=2 gives 2.
            double s = Math.Sqrt(Math.Abs(sx * sy));
            return s >= 0.85 && s <= 1.15 ? 1.0 : s;
        }
    }
}
