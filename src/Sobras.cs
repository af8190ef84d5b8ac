/*
 * Packs copies of polygon logos into the free part of an rw by rh area, using a square grid of
 * cell size r. Preencher rasterizes the occupied polygons into a boolean grid and turns it into a
 * capped chamfer distance map. It prepares deduplicated rotations of each logo as border and
 * interior sample points. It then places logos greedily, largest area first, at the leftmost and
 * then lowest step where Cabe finds every sample far enough from obstacles. Each placement is
 * rasterized back into the grid, the map is refreshed around it, and the remembered search starts
 * only move forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace BriveVo
{
    static class Sobras
    {
        /// <summary>
        /// One placed logo: Logo indexes formas, and X, Y and Rot are the offset and angle in
        /// degrees passed to Geo.Transformar for it. Preencher leaves Escala at 1.
        /// </summary>
        public sealed class Colocacao
        {
            public int Logo;
            public double X; public double Y; public double Rot; public double Escala = 1;
        }

        /// <summary>Preenche a área livre com os logos, repetindo-os ou não.</summary>
        public static List<Colocacao> Preencher(double rw, double rh, double margem, List<double[]> ocupados,
            List<double[]> formas, double espaco, bool repetir, bool giroLivre, out int[] contagem,
            int limite = 2000, Action<double> progresso = null)
        {
            var saida = new List<Colocacao>();
            contagem = new int[formas.Count];
            // contagem is allocated before this early return, so callers always get one zeroed
            // count per shape.
            if (rw <= 0 || rh <= 0 || formas.Count == 0) return saida;
            // Sets the cell size so the grid has at most about 1.5 million cells, never below 0.5.
            // For example, 3000 by 2000 gives sqrt(4) = 2, so r is 2 and the grid is 1500 by 1000.
            double r = Math.Max(0.5, Math.Sqrt(rw * rh / 1500000.0));
            int nx = (int)Math.Ceiling(rw / r), ny = (int)Math.Ceiling(rh / r);
            bool[] occ = new bool[nx * ny];
            foreach (var p in ocupados) Rasterizar(p, r, nx, ny, occ);
            // Free rotation tries 24 angles at 15 degree steps, otherwise only 0 and 90.
            double[] angs = giroLivre ? Enumerable.Range(0, 24).Select(i => i * 15.0).ToArray() : new double[] { 0, 90 };
            var giros = new List<Giro>[formas.Count];
            double rmax = 0;
            for (int f = 0; f < formas.Count; f++)
            {
                giros[f] = new List<Giro>();
                var p0 = formas[f];
                // Shapes that are null or have fewer than three points get no rotations, so they
                // are never ordered or placed.
                if (p0 == null || p0.Length < 6) continue;
                foreach (double a in angs)
                {
                    var g = Preparar(Geo.Transformar(p0, a, 0, 0), r, espaco);
                    g.Ang = a;
                    // A rotation that matches an earlier one within a cell is dropped, so
                    // symmetric logos are not searched twice.
                    bool igual = giros[f].Any(o => Igual(o, g, r));
                    if (!igual) { giros[f].Add(g); rmax = Math.Max(rmax, g.R); }
                }
            }
            // Distances are capped here because Cabe never needs more than (g.R + espaco + 0.75r)
            // times the chamfer factor, and that is always below this cap. For example, with
            // espaco 3, rmax 40 and r 2, the cap is about 50.9.
            double teto = (espaco + rmax + 2 * r) * Chanfro;
            float[] dist = Distancia(occ, nx, ny, r, teto, 0, 0, nx, ny, null);
            // Larger logos are placed first within each round.
            var ordem = Enumerable.Range(0, formas.Count).Where(i => giros[i].Count > 0).OrderByDescending(i => Area(formas[i])).ToList();
            double passo = Math.Max(r, 1.0);
            // Occupancy only grows, so positions already scanned and rejected stay rejected;
            // resuming at the stored point skips them in later rounds.
            var memo = new Dictionary<long, double[]>(); // por (forma,giro): ponto livre a partir do qual começar a busca
            bool algum = true;
            // Rounds repeat while the previous round placed something, until limite is reached.
            while (algum && saida.Count < limite)
            {
                algum = false;
                foreach (int f in ordem)
                {
                    if (!repetir && contagem[f] > 0) continue;
                    double mx = 0, my = 0, best = double.MaxValue, bestY = double.MaxValue;
                    Giro melhorG = null;
                    for (int k = 0; k < giros[f].Count; k++)
                    {
                        var g = giros[f][k];
                        // The shape index goes in the high bits and the rotation index in the low
                        // 16 bits, which is enough for the 24 rotations at most.
                        long chaveG = ((long)f << 16) | (uint)k;
                        if (!memo.TryGetValue(chaveG, out var ini)) memo[chaveG] = ini = new[] { margem - g.X0, margem - g.Y0 };
                        double xmin = margem - g.X0, xmax = rw - margem - g.X1;
                        double ymin = margem - g.Y0, ymax = rh - margem - g.Y1;
                        // A rotation whose box cannot fit between the margins is skipped.
                        if (xmax < xmin || ymax < ymin) continue;
                        bool prim = true;
                        // Scans column by column from the remembered start and stops past the best
                        // column found so far. A later rotation can only win with a smaller cx, or
                        // an equal cx and a lower cy.
                        for (double cx = Math.Max(ini[0], xmin); cx <= xmax + 1e-9 && cx <= best; cx += passo)
                        {
                            bool achou = false;
                            // Only the first column resumes at the remembered y; later columns
                            // start from the top margin.
                            double yIni = prim ? Math.Max(ini[1], ymin) : ymin;
                            for (double cy = yIni; cy <= ymax + 1e-9; cy += passo)
                            {
                                if (!Cabe(g, cx, cy, espaco, r, nx, ny, dist)) continue;
                                ini[0] = cx; ini[1] = cy;
                                // Keeps the leftmost fit, and breaks ties by the lowest cy across
                                // rotations.
                                if (cx < best || (Math.Abs(cx - best) < 1e-9 && cy < bestY)) { best = cx; bestY = cy; mx = cx; my = cy; melhorG = g; }
                                achou = true; break;
                            }
                            prim = false;
                            if (achou) break;
                            // Nothing fitted in this column, so the next search for this rotation
                            // starts at the following column.
                            ini[0] = cx + passo; ini[1] = ymin;
                        }
                    }
                    if (melhorG == null) continue;
                    saida.Add(new Colocacao { Logo = f, X = mx, Y = my, Rot = melhorG.Ang });
                    // Reports progress as the placed logo's right edge over the width, held below
                    // 1 until the end. For example, a right edge at 1500 in 3000 reports 0.5.
                    if (progresso != null) progresso(Math.Max(0, Math.Min(0.99, (mx + melhorG.X1) / rw)));
                    contagem[f]++; algum = true;
                    // The placed logo becomes an obstacle for every later search, including copies
                    // of itself.
                    Rasterizar(Geo.Transformar(formas[f], melhorG.Ang, mx, my), r, nx, ny, occ);
                    // The refresh window is the logo's box grown by teto. Cells farther away
                    // already hold a capped distance that the new logo cannot lower.
                    int x0 = Math.Max(0, (int)Math.Floor((mx + melhorG.X0 - teto) / r)), y0 = Math.Max(0, (int)Math.Floor((my + melhorG.Y0 - teto) / r));
                    int x1 = Math.Min(nx, (int)Math.Ceiling((mx + melhorG.X1 + teto) / r) + 1), y1 = Math.Min(ny, (int)Math.Ceiling((my + melhorG.Y1 + teto) / r) + 1);
                    Distancia(occ, nx, ny, r, teto, x0, y0, x1, y1, dist);
                    if (saida.Count >= limite) break;
                }
                // Without repetition, one round places each shape at most once.
                if (!repetir) break;
            }
            if (progresso != null) progresso(1);
            return saida;
        }
        /// <summary>
        /// Treats two rotations as the same when they have the same number of border samples and
        /// their boxes agree within r. Each sampled border point of a must also lie within
        /// Manhattan distance 2r of some point of b.
        /// </summary>
        static bool Igual(Giro a, Giro b, double r)
        {
            if (a.Borda.Length != b.Borda.Length) return false;
            if (Math.Abs(a.X0 - b.X0) > r || Math.Abs(a.X1 - b.X1) > r || Math.Abs(a.Y0 - b.Y0) > r || Math.Abs(a.Y1 - b.Y1) > r) return false;
            // Samples about 20 points of a, stepping by an even number of doubles so it stays on x
            // coordinates.
            for (int i = 0; i < a.Borda.Length; i += Math.Max(2, a.Borda.Length / 40 * 2))
            {
                double dmin = double.MaxValue;
                for (int j = 0; j < b.Borda.Length; j += 2)
                    dmin = Math.Min(dmin, Math.Abs(a.Borda[i] - b.Borda[j]) + Math.Abs(a.Borda[i + 1] - b.Borda[j + 1]));
                if (dmin > 2 * r) return false;
            }
            return true;
        }
        /// <summary>
        /// Shoelace formula over the interleaved x,y array, returned as a positive area.
        /// </summary>
        static double Area(double[] p)
        {
            if (p == null) return 0;
            int n = p.Length / 2; double a = 0;
            for (int i = 0; i < n; i++) { int j = (i + 1) % n; a += p[2 * i] * p[2 * j + 1] - p[2 * j] * p[2 * i + 1]; }
            return Math.Abs(a / 2);
        }
        /// <summary>
        /// One rotation of a logo. Borda holds edge samples about r apart, Dentro holds interior
        /// grid samples, R is the farthest border sample from the origin, and X0..Y1 is the vertex
        /// bounding box.
        /// </summary>
        sealed class Giro
        {
            public double Ang;
            public double[] Borda, Dentro;
            public double R;
            public double X0, Y0, X1, Y1;
        }
        static Giro Preparar(double[] p, double r, double espaco)
        {
            var g = new Giro();
            var bordas = new List<double>();
            int n = p.Length / 2;
            g.X0 = g.Y0 = double.MaxValue; g.X1 = g.Y1 = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                double ax = p[2 * i], ay = p[2 * i + 1], bx = p[(2 * i + 2) % (2 * n)], by = p[(2 * i + 3) % (2 * n)];
                g.X0 = Math.Min(g.X0, ax); g.X1 = Math.Max(g.X1, ax); g.Y0 = Math.Min(g.Y0, ay); g.Y1 = Math.Max(g.Y1, ay);
                double len = Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
                // Each edge gets ceil(len/r) samples including its start and excluding its end,
                // which is the next edge's start.
                int k = Math.Max(1, (int)Math.Ceiling(len / r));
                for (int j = 0; j < k; j++)
                {
                    bordas.Add(ax + (bx - ax) * j / k);
                    bordas.Add(ay + (by - ay) * j / k);
                }
            }
            g.Borda = bordas.ToArray();
            var dentro = new List<double>();
            // Interior samples are spaced at least 2r, or espaco + r, and offset by half a step
            // from the box corner.
            double st = Math.Max(2 * r, espaco + r);
            for (double x = g.X0 + st / 2; x < g.X1; x += st)
                for (double y = g.Y0 + st / 2; y < g.Y1; y += st)
                    if (Dentro(p, x, y)) { dentro.Add(x); dentro.Add(y); }
            g.Dentro = dentro.ToArray();
            g.R = 0;
            for (int i = 0; i < g.Borda.Length; i += 2) g.R = Math.Max(g.R, Math.Sqrt(g.Borda[i] * g.Borda[i] + g.Borda[i + 1] * g.Borda[i + 1]));
            return g;
        }
        /// <summary>
        /// Even-odd ray test. Horizontal edges never pass the straddle check, so the division never
        /// sees a zero denominator.
        /// </summary>
        static bool Dentro(double[] p, double x, double y)
        {
            bool dentro = false; int n = p.Length / 2;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                double xi = p[2 * i], yi = p[2 * i + 1], xj = p[2 * j], yj = p[2 * j + 1];
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi) dentro = !dentro;
            }
            return dentro;
        }
        // The most a chamfer distance with steps r and r·√2 can exceed the true distance by:
        // √(4 − 2√2) ≈ 1.082.
        static readonly double Chanfro = Math.Sqrt(4 - 2 * Math.Sqrt(2));
        static double D(double x, double y, double r, int nx, int ny, float[] dist)
        {
            int i = (int)Math.Floor(x / r), j = (int)Math.Floor(y / r);
            // Points outside the grid count as infinitely clear; the margins are enforced by the
            // scan limits in Preencher instead.
            if (i < 0 || j < 0 || i >= nx || j >= ny) return double.MaxValue;
            return dist[j * nx + i];
        }
        static bool Cabe(Giro g, double cx, double cy, double espaco, double r, int nx, int ny, float[] dist)
        {
            // Required clearance per sample; for example, espaco 3 and r 2 give 4.5.
            double f = espaco + r * 0.75;
            // If the nearest obstacle to the origin lies beyond R plus the clearance, the whole
            // logo is clear. The extra 0.75r allows for grid rounding, and the bound is scaled
            // because the chamfer distance can exceed the true distance by up to about 8%.
            if (D(cx, cy, r, nx, ny, dist) >= (g.R + f) * Chanfro) return true;
            // A fit needs every border and interior sample to lie at least f from the nearest
            // occupied cell.
            for (int i = 0; i < g.Borda.Length; i += 2)
                if (D(cx + g.Borda[i], cy + g.Borda[i + 1], r, nx, ny, dist) < f) return false;
            for (int i = 0; i < g.Dentro.Length; i += 2)
                if (D(cx + g.Dentro[i], cy + g.Dentro[i + 1], r, nx, ny, dist) < f) return false;
            return true;
        }
        /// <summary>
        /// Two-pass chamfer distance transform with step r and diagonal r·√2, capped at teto. When
        /// d is null it builds the whole map starting from teto. Otherwise it updates d in place
        /// over the window from i0,j0 up to but not including i1,j1, reading neighbours outside it.
        /// </summary>
        static float[] Distancia(bool[] occ, int nx, int ny, double r, double teto, int i0, int j0, int i1, int j1, float[] d)
        {
            float T = (float)teto, R = (float)r;
            if (d == null) { d = new float[occ.Length]; for (int i = 0; i < d.Length; i++) d[i] = T; }
            for (int j = j0; j < j1; j++) for (int i = i0; i < i1; i++) if (occ[j * nx + i]) d[j * nx + i] = 0;
            // The forward pass takes the left, upper, upper-left and upper-right neighbours.
            for (int j = j0; j < j1; j++) for (int i = i0; i < i1; i++)
                {
                    int idx = j * nx + i; float v = d[idx];
                    if (i > 0) v = Math.Min(v, d[idx - 1] + R);
                    if (j > 0) { v = Math.Min(v, d[idx - nx] + R); if (i > 0) v = Math.Min(v, d[idx - nx - 1] + R * 1.4142135f); if (i < nx - 1) v = Math.Min(v, d[idx - nx + 1] + R * 1.4142135f); }
                    d[idx] = Math.Min(v, T);
                }
            // The backward pass takes the mirror neighbours, so each cell sees obstacles in every
            // direction.
            for (int j = j1 - 1; j >= j0; j--) for (int i = i1 - 1; i >= i0; i--)
                {
                    int idx = j * nx + i; float v = d[idx];
                    if (i < nx - 1) v = Math.Min(v, d[idx + 1] + R);
                    if (j < ny - 1) { v = Math.Min(v, d[idx + nx] + R); if (i < nx - 1) v = Math.Min(v, d[idx + nx + 1] + R * 1.4142135f); if (i > 0) v = Math.Min(v, d[idx + nx - 1] + R * 1.4142135f); }
                    d[idx] = Math.Min(v, T);
                }
            return d;
        }
        /// <summary>
        /// Marks as occupied every cell the polygon covers or its edges pass through, using
        /// even-odd scanline fill clipped to the grid.
        /// </summary>
        static void Rasterizar(double[] p, double r, int nx, int ny, bool[] occ)
        {
            int n = p.Length / 2; if (n < 3) return;
            double ymin = double.MaxValue, ymax = double.MinValue;
            for (int i = 0; i < n; i++) { ymin = Math.Min(ymin, p[2 * i + 1]); ymax = Math.Max(ymax, p[2 * i + 1]); }
            int j0 = Math.Max(0, (int)Math.Floor(ymin / r)), j1 = Math.Min(ny - 1, (int)Math.Floor(ymax / r));
            var xs = new List<double>();
            for (int j = j0; j <= j1; j++)
                for (int s = 0; s < 2; s++)
                {
                    // Each row is probed near its top and its bottom, so a cell is filled if
                    // either line crosses the interior.
                    double y = (j + (s == 0 ? 0.05 : 0.95)) * r;
                    xs.Clear();
                    for (int i = 0; i < n; i++)
                    {
                        double ax = p[2 * i], ay = p[2 * i + 1], bx = p[(2 * i + 2) % (2 * n)], by = p[(2 * i + 3) % (2 * n)];
                        // Half-open crossing test, so a vertex on the scanline is counted once and
                        // horizontal edges are skipped.
                        if ((ay <= y && by > y) || (by <= y && ay > y)) xs.Add(ax + (y - ay) / (by - ay) * (bx - ax));
                    }
                    xs.Sort();
                    for (int k = 0; k + 1 < xs.Count; k += 2)
                    {
                        int a = Math.Max(0, (int)Math.Floor(xs[k] / r)), b = Math.Min(nx - 1, (int)Math.Floor(xs[k + 1] / r));
                        for (int i = a; i <= b; i++) occ[j * nx + i] = true;
                    }
                }
            // Walks every edge in half-cell steps and marks the cells it touches, so parts thinner
            // than a cell, missed by both scanlines, still become obstacles.
            for (int i = 0; i < n; i++)
            {
                double ax = p[2 * i], ay = p[2 * i + 1], bx = p[(2 * i + 2) % (2 * n)], by = p[(2 * i + 3) % (2 * n)];
                double len = Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
                int k = Math.Max(1, (int)Math.Ceiling(len / (r * 0.5)));
                for (int s = 0; s <= k; s++)
                {
                    double x = ax + (bx - ax) * s / k, y = ay + (by - ay) * s / k;
                    int i2 = (int)Math.Floor(x / r), j2 = (int)Math.Floor(y / r);
                    if (i2 >= 0 && i2 < nx && j2 >= 0 && j2 < ny) occ[j2 * nx + i2] = true;
                }
            }
        }
    }
}
