/*
 * Fits a thin-plate spline that carries one closed planar contour onto another, then scores how
 * well that spline transports a set of boxes into the destination. Conjunto resamples both
 * contours to N equally spaced counter-clockwise vertices and finds the cyclic offset that best
 * matches their normalized shapes. It then takes every other vertex as a source/destination pair
 * and hands those pairs to Tps.Ajustar, which solves one linear system per output axis. Nota uses
 * the fitted Tps in two ways: it pushes box sample points through Map and tests them with Dentro,
 * and it penalizes local stretching measured by AfimLocal.
 */
using System;
using System.Collections.Generic;

namespace BriveVo
{
    internal static class Deforma
    {
        /// Thin-plate spline 2D: maps a planar source point to a destination point.
        /// Coordinates are normalized for numerical stability.
        internal sealed class Tps
        {
            private double[] px, py;    // control points (normalized)
            private double[] wx, wy;    // n kernel weights + affine (c, a, b)
            private double esc;         // normalization scale
            private int n;

            /// <summary>
            /// src and dst are interleaved x,y arrays, and dst must hold at least as many pairs as
            /// src. The system is [K + lam*I, P; P^T, 0], where row i of P is (1, x_i, y_i). The
            /// last three rows force the kernel weights to sum to zero and to have zero first
            /// moments, which leaves the affine part entirely in the last three unknowns.
            /// </summary>
            public static Tps Ajustar(double[] src, double[] dst, double lam)
            {
                int n = src.Length / 2;
                // With fewer than four pairs, the method returns null instead of a spline.
                if (n < 4) return null;
                Tps t = new Tps { n = n, px = new double[n], py = new double[n] };
                double minx = double.MaxValue, miny = double.MaxValue;
                double maxx = double.MinValue, maxy = double.MinValue;
                for (int i = 0; i < n; i++)
                {
                    minx = Math.Min(minx, src[2 * i]); maxx = Math.Max(maxx, src[2 * i]);
                    miny = Math.Min(miny, src[2 * i + 1]); maxy = Math.Max(maxy, src[2 * i + 1]);
                }
                // esc is the mean of the source bounding-box width and height, floored at 1e-6.
                // For example, a source spanning 0..200 in x and 0..100 in y gives esc = 150.
                // Destinations are divided by the same esc, and Map multiplies back by it.
                t.esc = Math.Max(1e-6, ((maxx - minx) + (maxy - miny)) / 2);
                for (int i = 0; i < n; i++)
                { t.px[i] = src[2 * i] / t.esc; t.py[i] = src[2 * i + 1] / t.esc; }

                int m = n + 3;
                double[,] A = new double[m, m];
                double[] bx = new double[m], by = new double[m];
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                        A[i, j] = U(t.px[i] - t.px[j], t.py[i] - t.py[j]);
                    // With lam = 0 the spline passes exactly through every control pair. A larger
                    // lam lets it miss them in favour of a smoother map, and it also keeps
                    // duplicated control points from making two rows identical.
                    A[i, i] += lam;                // ridge regularization (stiffness)
                    A[i, n] = 1; A[i, n + 1] = t.px[i]; A[i, n + 2] = t.py[i];
                    A[n, i] = 1; A[n + 1, i] = t.px[i]; A[n + 2, i] = t.py[i];
                    bx[i] = dst[2 * i] / t.esc; by[i] = dst[2 * i + 1] / t.esc;
                }
                // Resolver eliminates in place, so the first solve works on a copy and the
                // original matrix stays intact for the second solve.
                t.wx = Resolver((double[,])A.Clone(), bx);
                t.wy = Resolver(A, by);
                return (t.wx != null && t.wy != null) ? t : null;
            }

            /// <summary>
            /// This is the thin-plate kernel r^2 ln r. Coincident points return 0, which is the
            /// kernel's limit, instead of the 0 * -infinity that Log would produce.
            /// </summary>
            private static double U(double dx, double dy)
            {
                double r2 = dx * dx + dy * dy;
                return r2 < 1e-18 ? 0 : r2 * Math.Log(Math.Sqrt(r2));
            }

            // Gauss elimination with partial pivoting.
            private static double[] Resolver(double[,] A, double[] b)
            {
                int n = b.Length;
                // Only b is copied; A is overwritten with its upper-triangular form.
                b = (double[])b.Clone();
                for (int k = 0; k < n; k++)
                {
                    int piv = k;
                    for (int i = k + 1; i < n; i++)
                        if (Math.Abs(A[i, k]) > Math.Abs(A[piv, k])) piv = i;
                    // When the best available pivot is below 1e-12, the method returns null. For
                    // example, two identical source points with lam = 0 give two equal rows, so
                    // Ajustar then returns null.
                    if (Math.Abs(A[piv, k]) < 1e-12) return null;
                    if (piv != k)
                    {
                        for (int j = 0; j < n; j++) { double q = A[k, j]; A[k, j] = A[piv, j]; A[piv, j] = q; }
                        double w = b[k]; b[k] = b[piv]; b[piv] = w;
                    }
                    for (int i = k + 1; i < n; i++)
                    {
                        double f = A[i, k] / A[k, k];
                        if (f == 0) continue;
                        for (int j = k; j < n; j++) A[i, j] -= f * A[k, j];
                        b[i] -= f * b[k];
                    }
                }
                double[] x = new double[n];
                for (int i = n - 1; i >= 0; i--)
                {
                    double s = b[i];
                    for (int j = i + 1; j < n; j++) s -= A[i, j] * x[j];
                    x[i] = s / A[i, i];
                }
                return x;
            }

            /// <summary>
            /// Adds the affine part c + a*x + b*y to the kernel sum in normalized coordinates, then
            /// scales the result back to the caller's units.
            /// </summary>
            public void Map(double x, double y, out double u, out double v)
            {
                double nx = x / esc, ny = y / esc;
                double us = wx[n] + wx[n + 1] * nx + wx[n + 2] * ny;
                double vs = wy[n] + wy[n + 1] * nx + wy[n + 2] * ny;
                for (int i = 0; i < n; i++)
                {
                    double d = U(nx - px[i], ny - py[i]);
                    us += wx[i] * d; vs += wy[i] * d;
                }
                u = us * esc; v = vs * esc;
            }

            /// Local affine fit around (x0,y0)-(x1,y1) from a 5x5 sample of the spline,
            /// returned as [a,b,c,d,e,f] -> u = a*dx + b*dy + e, v = c*dx + d*dy + f.
            public double[] AfimLocal(double x0, double y0, double x1, double y1)
            {
                double cx = (x0 + x1) / 2, cy = (y0 + y1) / 2;
                double ucx, vcy;
                Map(cx, cy, out ucx, out vcy);
                // These are the sums of a least-squares fit of (du, dv) against (dx, dy), taken
                // about the box centre. The 2x2 normal equations are solved below by Cramer's
                // rule.
                double Sxx = 0, Sxy = 0, Syy = 0, Sxu = 0, Sxv = 0, Syu = 0, Syv = 0;
                for (int i = 0; i <= 4; i++)
                    for (int j = 0; j <= 4; j++)
                    {
                        double x = x0 + (x1 - x0) * i / 4.0, y = y0 + (y1 - y0) * j / 4.0;
                        double u, v;
                        Map(x, y, out u, out v);
                        double dx = x - cx, dy = y - cy, du = u - ucx, dv = v - vcy;
                        Sxx += dx * dx; Sxy += dx * dy; Syy += dy * dy;
                        Sxu += dx * du; Sxv += dx * dv;
                        Syu += dy * du; Syv += dy * dv;
                    }
                double det = Sxx * Syy - Sxy * Sxy;
                // A box with zero width or height makes Sxx or Syy zero, so det becomes 0. In that
                // case the fit falls back to the identity, translated to the mapped centre.
                if (Math.Abs(det) < 1e-12) return new double[] { 1, 0, 0, 1, ucx, vcy };
                double a = (Sxu * Syy - Syu * Sxy) / det;
                double b = (Syu * Sxx - Sxu * Sxy) / det;
                double c = (Sxv * Syy - Syv * Sxy) / det;
                double d = (Syv * Sxx - Sxv * Sxy) / det;
                return new double[] { a, b, c, d, ucx, vcy };
            }
        }

        // === Geometria ===

        public static double Area(double[] p)
        {
            // Uses the shoelace formula, which is positive for counter-clockwise order with y
            // pointing up. For example, (0,0),(1,0),(1,1),(0,1) gives 1.
            double s = 0; int n = p.Length / 2;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                s += p[2 * i] * p[2 * j + 1] - p[2 * j] * p[2 * i + 1];
            }
            return s / 2;
        }

        /// Contorno reamostrado com n vertices equidistantes, na mesma orientacao
        /// (anti-horaria: contornos de area negativa sao invertidos antes).
        public static double[] Reamostrar(double[] p, int n)
        {
            int m = p.Length / 2;
            if (m < 3) return null;
            if (Area(p) < 0)
            {
                double[] inv = new double[p.Length];
                for (int i = 0; i < m; i++)
                { inv[2 * i] = p[2 * (m - 1 - i)]; inv[2 * i + 1] = p[2 * (m - 1 - i) + 1]; }
                p = inv;
            }
            // acum[i] is the perimeter length up to vertex i, and acum[m] is the full length
            // including the closing edge.
            double[] acum = new double[m + 1];
            for (int i = 0; i < m; i++)
            {
                int j = (i + 1) % m;
                acum[i + 1] = acum[i] + Math.Sqrt(Math.Pow(p[2 * j] - p[2 * i], 2) + Math.Pow(p[2 * j + 1] - p[2 * i + 1], 2));
            }
            double[] r = new double[2 * n];
            int seg = 0;
            for (int i = 0; i < n; i++)
            {
                // Targets grow with i, so seg only moves forward. For example, a unit square with
                // n = 8 gives targets 0, 0.5, 1, …, so the second output point lies in the middle
                // of the first edge.
                double alvo = acum[m] * i / n;
                while (seg < m - 1 && acum[seg + 1] < alvo) seg++;
                int prox = (seg + 1) % m;
                double comp = acum[seg + 1] - acum[seg];
                // A zero-length edge from a repeated vertex gives t = 0 instead of dividing by
                // zero.
                double t = comp > 0 ? (alvo - acum[seg]) / comp : 0;
                r[2 * i] = p[2 * seg] + (p[2 * prox] - p[2 * seg]) * t;
                r[2 * i + 1] = p[2 * seg + 1] + (p[2 * prox + 1] - p[2 * seg + 1]) * t;
            }
            return r;
        }

        /// Normaliza as dimensoes (caixa envolvente) para comparar bordas por forma.
        private static double[] Normal(double[] a)
        {
            double mnx = double.MaxValue, mny = double.MaxValue, mxx = double.MinValue, mxy = double.MinValue;
            for (int i = 0; i < a.Length; i += 2)
            {
                mnx = Math.Min(mnx, a[i]); mxx = Math.Max(mxx, a[i]);
                mny = Math.Min(mny, a[i + 1]); mxy = Math.Max(mxy, a[i + 1]);
            }
            double[] r = new double[a.Length];
            // Each axis is scaled to 0..1 separately, so the aspect ratio is discarded. A flat
            // axis divides by 1e-9 and collapses to 0.
            for (int i = 0; i < a.Length; i += 2)
            { r[i] = (a[i] - mnx) / Math.Max(1e-9, mxx - mnx); r[i + 1] = (a[i + 1] - mny) / Math.Max(1e-9, mxy - mny); }
            return r;
        }

        /// Deslocamento ciclico do contorno destino que melhor o alinha ao de
        /// origem, comparando os dois pela forma normalizada.
        public static int Deslocamento(double[] o, double[] d)
        {
            // d must have the same vertex count as o, as it does when both come from Reamostrar
            // with the same n.
            int n = o.Length / 2;
            double[] a = Normal(o), b = Normal(d);
            int melhor = 0; double mr = double.MaxValue;
            for (int k = 0; k < n; k++)
            {
                double s = 0;
                // The inner loop stops once the partial sum reaches the best total so far, because
                // that offset can no longer win.
                for (int i = 0; i < n && s < mr; i++)
                {
                    int j = (i + k) % n;
                    s += Math.Pow(b[2 * j] - a[2 * i], 2) + Math.Pow(b[2 * j + 1] - a[2 * i + 1], 2);
                }
                // The strict comparison keeps the smallest k on ties. Vertex i of o pairs with
                // vertex (i + k) % n of d.
                if (s < mr) { mr = s; melhor = k; }
            }
            return melhor;
        }

        /// <summary>
        /// Uses even-odd ray casting toward +x. Horizontal edges fail the first test, so the
        /// division is never by zero. Points lying exactly on an edge may be reported either way.
        /// </summary>
        public static bool Dentro(double[] p, double x, double y)
        {
            bool dentro = false;
            int n = p.Length / 2;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                double xi = p[2 * i], yi = p[2 * i + 1], xj = p[2 * j], yj = p[2 * j + 1];
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                    dentro = !dentro;
            }
            return dentro;
        }

        /// Nota das caixas transportadas: cobertura media ponderada pela area
        /// menos penalidade de distorcao local do spline.
        public static double Nota(Tps t, double[] destino, List<double[]> caixas)
        {
            double num = 0, den = 0, distorcao = 0, pesoD = 0;
            foreach (var c in caixas)
            {
                // Each box is [x0, y0, x1, y1, flag].
                double w = c[2] - c[0], h = c[3] - c[1];
                // The area is floored at 1e-6, so zero-size boxes still carry a small weight.
                double area = Math.Max(1e-6, w * h);
                if (c[4] > 0)
                {
                    // caixa marcada: so o centro conta, cobertura 1 ou 0, sem penalidade
                    double u, v;
                    t.Map((c[0] + c[2]) / 2, (c[1] + c[3]) / 2, out u, out v);
                    num += area * (Dentro(destino, u, v) ? 1 : 0);
                    den += area;
                    continue;
                }
                // cobertura: fracao da grade 5x5 da caixa dentro do destino
                int cont = 0;
                for (int i = 0; i <= 4; i++)
                    for (int j = 0; j <= 4; j++)
                    {
                        double u, v;
                        t.Map(c[0] + w * i / 4.0, c[1] + h * j / 4.0, out u, out v);
                        if (Dentro(destino, u, v)) cont++;
                    }
                num += area * cont / 25.0;
                den += area;
                // distorcao com PESO = AREA
                double[] af = t.AfimLocal(c[0], c[1], c[2], c[3]);
                // S and det give the singular values of the local 2x2 map through sigma^2 = S ±
                // sqrt(S^2 - det^2). For example, a=2, b=c=0, d=1 gives S=2.5, det=2, raiz=1.5,
                // smax=2 and smin=1, so the penalty is ln 2 ≈ 0.693. A pure rotation or a uniform
                // scale costs 0.
                double S = (af[0] * af[0] + af[1] * af[1] + af[2] * af[2] + af[3] * af[3]) / 2;
                double det = Math.Abs(af[0] * af[3] - af[1] * af[2]);
                double raiz = Math.Sqrt(Math.Max(0, S * S - det * det));
                double smax = Math.Sqrt(S + raiz), smin = Math.Sqrt(Math.Max(1e-12, S - raiz));
                distorcao += area * Math.Log(smax / smin);
                pesoD += area;
            }
            // The result is area-weighted coverage in 0..1 minus 0.15 times the mean log
            // anisotropy. Flagged boxes count only toward coverage, and an empty list scores 0.
            return (den > 0 ? num / den : 0) - 0.15 * (pesoD > 0 ? distorcao / pesoD : 0);
        }

        public static Tps Conjunto(double[] o, double[] d, int N, double lam, bool espelhar)
        {
            if (o == null || d == null) return null;
            // Mirroring negates x on a copy, so the caller's array is unchanged.
            if (espelhar) { o = (double[])o.Clone(); for (int i = 0; i < o.Length; i += 2) o[i] = -o[i]; }
            double[] A = Reamostrar(o, N), B = Reamostrar(d, N);
            if (A == null || B == null) return null;
            int off = Deslocamento(A, B);
            // Control pairs come from every other resampled vertex. For example, N = 8 uses k = 0,
            // 2, 4, 6, giving four pairs; an odd N drops the last vertex.
            double[] sx = new double[2 * (N / 2)], dx = new double[2 * (N / 2)];
            for (int i = 0, k = 0; i < N / 2; i++)
            {
                int j = (k + off) % N;
                // The x coordinate is negated again, so the source points are back in the
                // unmirrored frame, while the pairing still follows the mirrored shape.
                sx[2 * i] = espelhar ? -A[2 * k] : A[2 * k]; sx[2 * i + 1] = A[2 * k + 1];
                dx[2 * i] = B[2 * j]; dx[2 * i + 1] = B[2 * j + 1];
                k += 2;
            }
            // Ajustar returns null when N/2 < 4, so any N below 8 yields null.
            return Tps.Ajustar(sx, dx, lam);
        }

        public static readonly double[] Suavidades = { 1, 0.3, 3, 0.1, 10, 100 };
    }
}
