/*
 * Fills a region with either slanted line segments or a rotated lattice of circles. Regiao
 * combines its polygon lists into a point test and a distance-to-edge measure, and Ok joins the
 * two into a single check. Trama and Circulos both generate candidates over the X0..Y1 box, which
 * the caller must set, and keep only those Ok accepts. Trama clips each segment into the sub-runs
 * that pass Ok, while Circulos rejects whole centres.
 */
using System;
using System.Collections.Generic;

namespace BriveVo
{
    internal static class Respiro
    {
        public sealed class Regiao
        {
            public double X0, Y0, X1, Y1;
            public List<double[]> Subs = new List<double[]>();
            public List<double[]> Evitar = new List<double[]>();
            /// <summary>
            /// Each Subs polygon containing the point flips ins, so a point inside an even number
            /// of them counts as outside. Any Evitar hit then rejects the point.
            /// </summary>
            public bool Dentro(double x, double y)
            {
                bool ins = false;
                foreach (var p in Subs) if (Geo.Dentro(p, x, y)) ins = !ins;
                if (!ins) return false;
                foreach (var p in Evitar) if (Geo.Dentro(p, x, y)) return false;
                return true;
            }
            /// <summary>
            /// Returns the smallest distance to any polygon in either list, or double.MaxValue when
            /// both lists are empty.
            /// </summary>
            public double Borda(double x, double y)
            {
                double m = double.MaxValue;
                foreach (var p in Subs) m = Math.Min(m, Geo.DistBorda(p, x, y));
                foreach (var p in Evitar) m = Math.Min(m, Geo.DistBorda(p, x, y));
                return m;
            }
            public bool Ok(double x, double y, double margem) { return Dentro(x, y) && Borda(x, y) >= margem; }
        }

        // --- Trama: faixas inclinadas, separadas pelo passo ---
        public static List<double[]> Trama(Regiao r, double comp, double passo, double margem, double angulo = 43.6)
        {
            var segs = new List<double[]>();
            double th = angulo * Math.PI / 180.0;
            // dx and dy are half the segment's horizontal and vertical extent. With comp=10 at
            // 43.6°, dx≈3.62, so colPasso≈7.24 and neighbouring columns touch end to end.
            double dx = comp / 2 * Math.Cos(th), dy = comp / 2 * Math.Sin(th);
            double colPasso = 2 * dx * 1.0;
            double passoAmostra = 0.2;
            // A clipped piece shorter than this is dropped. For example, comp=3 gives 1.
            double minimo = Math.Min(2.0, comp / 3.0);
            // Without this guard the loops below would never advance.
            if (colPasso <= 0 || passo <= 0) return segs;
            int ci = 0;
            for (double cx = r.X0 - colPasso; cx <= r.X1 + colPasso; cx += colPasso, ci++)
            {
                // Even columns rise from left to right. Odd columns fall and are shifted by half a
                // step, so the columns alternate in direction.
                bool alt = (ci % 2) == 0;
                double deslocY = alt ? 0 : passo / 2.0;
                for (double cy = r.Y0 - passo + deslocY; cy <= r.Y1 + passo; cy += passo)
                {
                    double x1 = cx - dx, y1 = alt ? cy - dy : cy + dy;
                    double x2 = cx + dx, y2 = alt ? cy + dy : cy - dy;
                    Recortar(r, x1, y1, x2, y2, margem, passoAmostra, minimo, segs);
                }
            }
            return segs;
        }
        private static void Recortar(Regiao r, double x1, double y1, double x2, double y2, double margem,
                                    double passo, double minimo, List<double[]> o)
        {
            double L = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
            // Samples the segment every passo or less, with at least two intervals. For example,
            // L=10 with passo 0.2 gives n=50, or 51 samples.
            int n = Math.Max(2, (int)Math.Ceiling(L / passo)), ini = -1;
            for (int i = 0; i <= n; i++)
            {
                double t = (double)i / n;
                bool ok = r.Ok(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t, margem);
                if (ok && ini < 0) ini = i;
                // A run of passing samples closes at the first failing sample, ending at the
                // sample before it, or at the final sample if that one passes.
                if ((!ok || i == n) && ini >= 0)
                {
                    int fim = ok ? i : i - 1;
                    double a = (double)ini / n, b = (double)fim / n;
                    // A run of one sample has length zero and is dropped whenever minimo is
                    // positive. Kept pieces are stored as {x1, y1, x2, y2}.
                    if ((b - a) * L >= minimo)
                        o.Add(new double[] { x1 + (x2 - x1) * a, y1 + (y2 - y1) * a, x1 + (x2 - x1) * b, y1 + (y2 - y1) * b });
                    ini = -1;
                }
            }
        }

        // --- Círculos: rede rotacionada ---
        public const double CircAngulo = 7.4675, CircPasso = 23.3601, CircDiam = 5.3;
        /// <summary>
        /// These three factors scale passo into the row spacing, the second-row offset and the
        /// second-row shift along the row.
        /// </summary>
        private static readonly double CircPar = 1.363470190624184;
        private static readonly double CircFila2 = 0.6537728862462061;
        private static readonly double CircDesloc = 0.47669316484090396;

        public static List<double[]> Circulos(Regiao r, double diam, double passo, double margem)
        {
            var o = new List<double[]>();
            double raio = diam / 2;
            if (passo <= 0 || diam <= 0) return o;
            foreach (var p in PadraoCirculos(r.X0, r.Y0, r.X1, r.Y1, passo))
                if (r.Ok(p[0], p[1], margem + raio)) o.Add(new[] { p[0], p[1], raio });
            return o;
        }

        public static List<double[]> PadraoCirculos(double x0, double y0, double x1, double y1, double passo)
        {
            var o = new List<double[]>();
            double th = CircAngulo * Math.PI / 180.0;
            double cos = Math.Cos(th), sin = Math.Sin(th);
            double u0 = -sin, u1 = cos;
            double dpar = CircPar * passo, dodd = CircFila2 * passo, shift = CircDesloc * passo;
            double umin = double.MaxValue, umax = double.MinValue, vmin = double.MaxValue, vmax = double.MinValue;
            foreach (var cn in new[] { new[] { x0, y0 }, new[] { x1, y0 }, new[] { x0, y1 }, new[] { x1, y1 } })
            {
                // Projects each box corner onto the rotated axes: u along the angle and v
                // perpendicular to it. The min/max over the corners bounds the box in that frame.
                double uu = cn[0] * cos + cn[1] * sin, vv = cn[0] * u0 + cn[1] * u1;
                umin = Math.Min(umin, uu); umax = Math.Max(umax, uu); vmin = Math.Min(vmin, vv); vmax = Math.Max(vmax, vv);
            }
            // Rows start one step before vmin so the lattice fully covers the box edge.
            long j0 = (long)Math.Floor(vmin / dpar) - 1;
            for (long j = j0; j * dpar <= vmax + dpar; j++)
            {
                // Duas filas por passo: a segunda afastada e deslocada em relação à primeira.
                for (int set = 0; set < 2; set++)
                {
                    double vcar = j * dpar + (set == 1 ? dodd : 0);
                    double deslocU = set == 1 ? shift : 0;
                    if (vcar < vmin - passo || vcar > vmax + passo) continue;
                    for (long ui = (long)Math.Floor((umin - deslocU) / passo) - 1; ui * passo + deslocU <= umax + passo; ui++)
                    {
                        double uu = ui * passo + deslocU;
                        double x = uu * cos + vcar * u0, y = uu * sin + vcar * u1;
                        // The padded rotated ranges overshoot, so only points inside the original
                        // axis-aligned box are kept.
                        if (x >= x0 && x <= x1 && y >= y0 && y <= y1) o.Add(new[] { x, y });
                    }
                }
            }
            return o;
        }
    }
}
