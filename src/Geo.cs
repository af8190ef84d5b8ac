/*
 * Static plane geometry on polygons stored as flat arrays of alternating x and y values, with the
 * last vertex joined back to the first. SemCruzamentos repeatedly finds a proper crossing between
 * non-adjacent edges with Cruza, cuts the ring there, keeps the half with the larger area by Area
 * and turns it to positive orientation. Distancia combines the even-odd test Dentro, the edge test
 * Cruzam and DistBorda, built on DistSeg, into a gap that is zero on overlap. Casca, Simplificar,
 * Transformar and Caixa are standalone helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo {
    internal static class Geo {
        /// <summary>
        /// Returns the ring without crossings, or null if it falls below three vertices or still
        /// crosses after 200 cuts; null input and inputs under three vertices come back as given.
        /// </summary>
        public static double[] SemCruzamentos(double[] f)    {
            if (f is null || f.Length < 6) return f;
            List<double> r = new List<double>(f);
            for (int tent = 0; tent < 200; tent++) {
                int n = r.Count / 2;
                if (n < 3) { return null; }
                int i = -1, j = -1;
                double px = 0, py = 0;
                // Stops at the first crossing found; e2 starts at e1 + 2, and the pair of edge 0
                // and the closing edge is skipped, because edges that share a vertex would always
                // meet there.
                for (int e1 = 0; e1 < n && i < 0; e1++) {
                    double ax = r[2 * e1], ay = r[2 * e1 + 1];
                    double bx = r[2 * ((e1 + 1) % n)], by = r[2 * ((e1 + 1) % n) + 1];
                    double bx0 = Math.Min(ax, bx), bx1 = Math.Max(ax, bx), by0 = Math.Min(ay, by), by1 = Math.Max(ay, by);
                    for (int e2 = e1 + 2; e2 < n; e2++) {
                        if (e1 == 0 && e2 == n - 1) { continue; }
                        double cx = r[2 * e2], cy = r[2 * e2 + 1];
                        double dddx = r[2 * ((e2 + 1) % n)], ddd = r[2 * ((e2 + 1) % n) + 1];
                        if (Math.Max(cx, dddx) < bx0 || Math.Min(cx, dddx) > bx1 || Math.Max(cy, ddd) < by0 || Math.Min(cy, ddd) > by1) { continue; }
                        if (Cruza(ax, ay, bx, by, cx, cy, dddx, ddd, out double x, out double y)) { i = e1; j = e2; px = x; py = y; break; }
                    }
                }
                if (i < 0) { return r.ToArray(); }
                // Cuts at crossing P: a is P then vertices i+1..j, and b is vertices 0..i, P, then
                // j+1..n-1. For a bow-tie whose edges 0 and 2 cross, a = P, v1, v2 and b = v0, P,
                // v3, two triangles.
                List<double> a = new List<double>();
                a.Add(px); a.Add(py);
                for (int k = i + 1; k <= j; k++) { a.Add(r[2 * k]); a.Add(r[2 * k + 1]); }
                List<double> b = new List<double>();
                for (int k = 0; k <= i; k++) { b.Add(r[2 * k]); b.Add(r[2 * k + 1]); }
                b.Add(px); b.Add(py);
                for (int k = j + 1; k < n; k++) { b.Add(r[2 * k]); b.Add(r[2 * k + 1]); }
                double am = a.Count >= 6 ? Math.Abs(Area(a.ToArray())) : 0, bm = b.Count >= 6 ? Math.Abs(Area(b.ToArray())) : 0;
                // Keeps the half with the larger absolute area; a tie keeps b, and a half under
                // three vertices counts as zero.
                r = bm >= am ? b : a;
                if (r.Count < 6) { return null; }
                // Reverses the vertex order so the kept ring has non-negative signed area before
                // the next pass.
                if (Area(r.ToArray()) < 0) {
                    List<double> inv = new List<double>();
                    for (int k = r.Count - 2; k >= 0; k -= 2) { inv.Add(r[k]); inv.Add(r[k + 1]); }
                    r = inv;
                }
            }
            return null;
        }
        /// <summary>
        /// Solves A + t(B-A) = C + u(D-C) with cross products; d near zero means parallel or
        /// collinear, which counts as no crossing. Both t and u must lie strictly inside (0,1), so
        /// shared endpoints don't count. Example: A(0,0) B(2,0) C(1,-1) D(1,1) gives d = 4, t = u =
        /// 0.5 and the point (1,0).
        /// </summary>
        static bool Cruza(double ax, double ay, double bx, double by, double cx, double cy, double dx, double dy, out double x, out double y) {
            x = y = 0;
            double rx = bx - ax, ry = by - ay, sx = dx - cx, sy = dy - cy;
            double d = rx * sy - ry * sx;
            if (Math.Abs(d) < 1e-12) { return false; }
            double t = ((cx - ax) * sy - (cy - ay) * sx) / d;
            double u = ((cx - ax) * ry - (cy - ay) * rx) / d;
            if (t <= 1e-9 || t >= 1 - 1e-9 || u <= 1e-9 || u >= 1 - 1e-9) { return false; }
            x = ax + t * rx; y = ay + t * ry;
            return true;
        }
        /// <summary>
        /// Shoelace sum over every edge, the closing edge included, so the sign follows the
        /// orientation. The unit square (0,0),(1,0),(1,1),(0,1) sums 0+1+1+0 = 2, giving 1; the
        /// reverse order gives -1.
        /// </summary>
        public static double Area(double[] s) {
            double a = 0;
            int n = s.Length;
            for (int i = 0; i < n; i += 2) {
                int j = (i + 2) % n;
                a += s[i] * s[j + 1] - s[j] * s[i + 1];
            }
            return a / 2;
        }
        /// <summary>
        /// Even-odd ray test: toggles for each edge that straddles the horizontal line through y
        /// with its crossing to the right of x. xi and xj hold y values, and the straddle check
        /// runs first, so the division never sees equal ones.
        /// </summary>
        public static bool Dentro(double[] s, double x, double y) {
            bool d = false;
            int n = s.Length;
            for (int i = 0, j = n - 2; i < n; j = i, i += 2) {
                double xi = s[i + 1], xj = s[j + 1];
                if ((xi > y) != (xj > y) && x < (s[j] - s[i]) * (y - xi) / (xj - xi) + s[i])
                    d = !d;
            }
            return d;
        }
        public static double DistSeg(double ax, double ay, double bx, double by, double x, double y) {
            double dx = bx - ax, dy = by - ay;
            double m2 = dx * dx + dy * dy;
            // Projects the point onto the line and clamps t to [0,1]; a zero-length segment uses t
            // = 0, the distance to A. Example: A(0,0) B(10,0) and point (15,3) give t = 1.5,
            // clamped to 1, so the distance is √34 ≈ 5.83.
            double t = m2 > 0 ? ((x - ax) * dx + (y - ay) * dy) / m2 : 0;
            t = t < 0 ? 0 : t > 1 ? 1 : t;
            double ex = ax + t * dx - x, ey = ay + t * dy - y;
            return Math.Sqrt(ex * ex + ey * ey);
        }
        public static double DistBorda(double[] s, double x, double y) {
            // Minimum over every edge including the closing one; an empty array returns
            // double.MaxValue.
            double d = double.MaxValue;
            int n = s.Length;
            for (int i = 0; i < n; i += 2) {
                int j = (i + 2) % n;
                d = Math.Min(d, DistSeg(s[i], s[i + 1], s[j], s[j + 1], x, y));
            }
            return d;
        }

        public static double[] Casca(List<double[]> pts) {
            // Monotone chain: sort by x then y, then build the lower and upper chains; a cross
            // value of zero or less pops the last point, so collinear points are dropped.
            List<double[]> p = pts.OrderBy(a => a[0]).ThenBy(a => a[1]).ToList();
            Func<double[], double[], double[], double> cruz = (o, a, b) => (a[0] - o[0]) * (b[1] - o[1]) - (a[1] - o[1]) * (b[0] - o[0]);
            List<double[]> baixo = new List<double[]>(), cima = new List<double[]>();
            foreach (var q in p) { while (baixo.Count >= 2 && cruz(baixo[baixo.Count - 2], baixo[baixo.Count - 1], q) <= 0) { baixo.RemoveAt(baixo.Count - 1); } baixo.Add(q); }
            for (int i = p.Count - 1; i >= 0; i--) { var q = p[i]; while (cima.Count >= 2 && cruz(cima[cima.Count - 2], cima[cima.Count - 1], q) <= 0) { cima.RemoveAt(cima.Count - 1); } cima.Add(q); }
            // Each chain ends on the other's first point, so one copy is removed from each before
            // joining.
            cima.RemoveAt(cima.Count - 1); baixo.RemoveAt(baixo.Count - 1);
            return baixo.Concat(cima).SelectMany(a => a).ToArray();
        }

        /// <summary>
        /// Ramer-Douglas-Peucker on an open polyline using a stack: the first and last points
        /// always stay, and a span is split at its farthest point only when that distance exceeds
        /// tol. Inputs under four points return the same array.
        /// </summary>
        public static double[] Simplificar(double[] a, double tol) {
            int n = a.Length / 2;
            if (n < 4) { return a; }
            var mant = new bool[n];
            mant[0] = mant[n - 1] = true;
            var pila = new Stack<int[]>();
            pila.Push(new[] { 0, n - 1 });
            while (pila.Count > 0) {
                var f = pila.Pop();
                int i0 = f[0], i1 = f[1];
                double max = 0;
                int k = -1;
                for (int i = i0 + 1; i < i1; i++) {
                    double d = DistSeg(a[2 * i0], a[2 * i0 + 1], a[2 * i1], a[2 * i1 + 1], a[2 * i], a[2 * i + 1]);
                    if (d > max) { max = d; k = i; }
                }
                if (k >= 0 && max > tol) {
                    mant[k] = true;
                    pila.Push(new[] { i0, k });
                    pila.Push(new[] { k, i1 });
                }
            }
            var r = new List<double>();
            for (int i = 0; i < n; i++) { if (mant[i]) { r.Add(a[2 * i]); r.Add(a[2 * i + 1]); } }
            return r.ToArray();
        }
        public static double[] Transformar(double[] a, double rot, double tx, double ty) {
            // Rotates by rot degrees about the origin, then translates; with rot 90 the point
            // (1,0) lands near (tx, ty + 1). The input array is left unchanged.
            double r = rot * Math.PI / 180, c = Math.Cos(r), s = Math.Sin(r);
            var o = new double[a.Length];
            for (int i = 0; i < a.Length; i += 2) {
                o[i] = tx + a[i] * c - a[i + 1] * s;
                o[i + 1] = ty + a[i] * s + a[i + 1] * c;
            }
            return o;
        }
        public static double[] Caixa(double[] a) {
            // Returns minX, minY, maxX, maxY; an empty array leaves the starting extremes in
            // place.
            double x0 = double.MaxValue, y0 = double.MaxValue, x1 = double.MinValue, y1 = double.MinValue;
            for (int i = 0; i < a.Length; i += 2) { x0 = Math.Min(x0, a[i]); y0 = Math.Min(y0, a[i + 1]); x1 = Math.Max(x1, a[i]); y1 = Math.Max(y1, a[i + 1]); }
            return new[] { x0, y0, x1, y1 };
        }

        public static bool Cruzam(double[] a, double[] b) {
            int na = a.Length / 2, nb = b.Length / 2;
            for (int i = 0; i < na; i++) {
                double ax = a[2 * i], ay = a[2 * i + 1];
                double bx = a[(2 * i + 2) % a.Length], by = a[(2 * i + 3) % a.Length];
                double x0 = Math.Min(ax, bx), x1 = Math.Max(ax, bx), y0 = Math.Min(ay, by), y1 = Math.Max(ay, by);
                for (int j = 0; j < nb; j++) {
                    double cx = b[2 * j], cy = b[2 * j + 1];
                    double dx = b[(2 * j + 2) % b.Length], dy = b[(2 * j + 3) % b.Length];
                    if (Math.Max(cx, dx) < x0 || Math.Min(cx, dx) > x1 || Math.Max(cy, dy) < y0 || Math.Min(cy, dy) > y1) { continue; }
                    // Orientation signs of each segment's ends against the other segment; a
                    // crossing needs strictly opposite signs on both sides, so touching or
                    // collinear overlap is not reported.
                    double d1 = (dx - cx) * (ay - cy) - (dy - cy) * (ax - cx);
                    double d2 = (dx - cx) * (by - cy) - (dy - cy) * (bx - cx);
                    double d3 = (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
                    double d4 = (bx - ax) * (dy - ay) - (by - ay) * (dx - ax);
                    if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) { return true; }
                }
            }
            return false;
        }
        public static double Distancia(double[] a, double[] b) {
            // Containment is checked only with the first vertex of each polygon.
            if (Dentro(a, b[0], b[1]) || Dentro(b, a[0], a[1])) { return 0; }
            if (Cruzam(a, b)) { return 0; }
            double d = double.MaxValue;
            int na = a.Length, nb = b.Length;
            // With no overlap, the gap between the outlines is reached at a vertex of one of them,
            // so vertex-to-border distances in both directions are enough.
            for (int i = 0; i < na; i += 2) { d = Math.Min(d, DistBorda(b, a[i], a[i + 1])); }
            for (int i = 0; i < nb; i += 2) { d = Math.Min(d, DistBorda(a, b[i], b[i + 1])); }
            return d;
        }
    }
}
