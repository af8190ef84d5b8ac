/*
 * Turns polygon outlines, given as flat x,y arrays, into smoothed outline polygons by rasterising
 * them onto a boolean grid. The grid is then reshaped with distance-transform dilation and
 * erosion, and its outer border is traced back into points. Gerar handles one contour and can
 * return both a silhouette and a grown copy. Uniao merges several contours into one outline. Both
 * paint with Pintar, grow or shrink with Distancia, fill holes with Preencher, and trace with
 * Borda, which then simplifies the points and rounds them with Suavizar.
 */
using System;
using System.Collections.Generic;

namespace BriveVo
{
    internal sealed partial class LogoMx : Ferramenta
    {
    }

    /// <summary>
    /// Stateless: every grid, resolution and origin is local to one call and passed explicitly
    /// between the helpers.
    /// </summary>
    internal static class MiniPlate
    {
        /// <summary>
        /// alisar and sangria are in contour units; silhueta is the closed and hole-filled shape,
        /// borda is that shape grown by sangria (or the same array when sangria is not positive).
        /// </summary>
        public static void Gerar(double[] contorno, double alisar, double sangria, out double[] silhueta, out double[] borda)
        {
            silhueta = borda = null;
            // Fewer than six values is fewer than three points, so both outputs stay null.
            if (contorno == null || contorno.Length < 6)
                return;

            // a,b are the minimum x,y and c,d the maximum x,y of the bounding box.
            var a = double.MaxValue;
            var b = double.MaxValue;
            var c = double.MinValue;
            var d = double.MinValue;
            for (var i = 0; i < contorno.Length; i += 2)
            {
                a = System.Math.Min(a, contorno[i]);
                c = System.Math.Max(c, contorno[i]);
                b = System.Math.Min(b, contorno[i + 1]);
                d = System.Math.Max(d, contorno[i + 1]);
            }
            // The longer side spans about 900 cells; e.g. a 900 by 450 box gives r = 1, and with
            // alisar 10 and sangria 20 the margin is 34, so nx = 969 and ny = 519.
            var r = System.Math.Max(c - a, d - b) / 900d;
            // The margin leaves room for both growth steps plus four spare cells, so the grown
            // shape never touches the grid edge where Preencher starts its flood.
            var fechar = alisar + sangria + 4 * r;
            var ox = a - fechar;
            var oy = b - fechar;
            var nx = (int)System.Math.Ceiling((c - a + 2 * fechar) / r) + 1;
            var ny = (int)System.Math.Ceiling((d - b + 2 * fechar) / r) + 1;
            var m = new bool[nx * ny];
            Pintar(contorno, ox, oy, r, nx, ny, m);

            // Closing: dilate by alisar, then erode by the same radius, which bridges gaps and
            // notches narrower than about twice alisar.
            if (alisar > 0)
            {
                // Distance in cells from each cell to the nearest painted cell, so the radius is
                // converted to cells by dividing by r.
                var d1 = Distancia(m, nx, ny, false);
                var f1 = new bool[m.Length];
                var rr = alisar / r;
                for (var i = 0; i < m.Length; i++)
                    f1[i] = d1[i] <= rr;
                // Distance from each cell of the dilated mask to the nearest cell outside it;
                // keeping only cells farther than rr shrinks it back.
                var d2 = Distancia(f1, nx, ny, true);
                for (var i = 0; i < m.Length; i++)
                    m[i] = d2[i] > rr;
                // Holes closed off by the closing are filled so only the outer border remains.
                Preencher(m, nx, ny);
            }

            silhueta = Borda(m, nx, ny, ox, oy, r);

            if (sangria > 0)
            {
                // Dilation by sangria; painted cells have distance 0 and stay in.
                var d1 = Distancia(m, nx, ny, false);
                var rr = sangria / r;
                var m2 = new bool[m.Length];
                for (var i = 0; i < m.Length; i++)
                    m2[i] = d1[i] <= rr;
                borda = Borda(m2, nx, ny, ox, oy, r);
            }
            else
                borda = silhueta;
        }

        /// <summary>
        /// Returns null when the contours span no area in both axes, including an empty list, where
        /// c stays below a.
        /// </summary>
        public static double[] Uniao(List<double[]> contornos, double fechar)
        {
            var a = double.MaxValue;
            var b = double.MaxValue;
            var c = double.MinValue;
            var d = double.MinValue;
            foreach (var contorno in contornos)
            {
                for (var i = 0; i + 1 < contorno.Length; i += 2)
                {
                    a = System.Math.Min(a, contorno[i]);
                    c = System.Math.Max(c, contorno[i]);
                    b = System.Math.Min(b, contorno[i + 1]);
                    d = System.Math.Max(d, contorno[i + 1]);
                }
            }
            if (c <= a || d <= b)
                return null;

            // Coarser than Gerar: about 500 cells along the longer side.
            var r = System.Math.Max(c - a, d - b) / 500d;
            var margem = fechar + 4 * r;
            var ox = a - margem;
            var oy = b - margem;
            var nx = (int)System.Math.Ceiling((c - a + 2 * margem) / r) + 1;
            var ny = (int)System.Math.Ceiling((d - b + 2 * margem) / r) + 1;
            var m = new bool[nx * ny];
            foreach (var contorno in contornos)
            {
                // Contours with fewer than three points still widen the bounding box but are not
                // painted.
                if (contorno.Length >= 6)
                    Pintar(contorno, ox, oy, r, nx, ny, m);
            }

            if (fechar > 0)
            {
                var d1 = Distancia(m, nx, ny, false);
                var f1 = new bool[m.Length];
                var rr = fechar / r;
                for (var i = 0; i < m.Length; i++)
                    f1[i] = d1[i] <= rr;
                var d2 = Distancia(f1, nx, ny, true);
                for (var i = 0; i < m.Length; i++)
                    m[i] = d2[i] > rr;
            }
            // Unlike Gerar, holes are filled even when no closing is asked for.
            Preencher(m, nx, ny);
            return Borda(m, nx, ny, ox, oy, r);
        }

        /// <summary>
        /// Scanline fill with the even-odd rule: each row is sampled at its centre height and cells
        /// whose centres lie between paired edge crossings are set.
        /// </summary>
        private static void Pintar(double[] p, double ox, double oy, double r, int nx, int ny, bool[] m)
        {
            var pontos = p.Length / 2;
            var cortes = new List<double>();
            for (var y = 0; y < ny; y++)
            {
                var cy = oy + (y + 0.5) * r;
                cortes.Clear();
                for (var i = 0; i < pontos; i++)
                {
                    var x1 = p[2 * i];
                    var y1 = p[2 * i + 1];
                    // The modulo joins the last point back to the first, closing the polygon.
                    var x2 = p[(2 * i + 2) % (2 * pontos)];
                    var y2 = p[(2 * i + 3) % (2 * pontos)];
                    // Half-open test counts a vertex lying exactly on the scanline once, and
                    // guarantees y1 differs from y2 in the division.
                    if (y1 <= cy && y2 > cy || y2 <= cy && y1 > cy)
                        cortes.Add(x1 + (cy - y1) / (y2 - y1) * (x2 - x1));
                }
                cortes.Sort();
                for (var i = 0; i + 1 < cortes.Count; i += 2)
                {
                    // First column whose centre is at or right of the crossing: with ox 0 and r 1,
                    // a crossing at 2.3 gives ceil(1.8) = 2, centre 2.5; a closing crossing at 3.7
                    // gives fim floor(3.2) = 3, centre 3.5.
                    var inicio = System.Math.Max(0, (int)System.Math.Ceiling((cortes[i] - ox) / r - 0.5));
                    var fim = System.Math.Min(nx - 1, (int)System.Math.Floor((cortes[i + 1] - ox) / r - 0.5));
                    for (var x = inicio; x <= fim; x++)
                        m[y * nx + x] = true;
                }
            }
        }

        /// <summary>
        /// Two-pass chamfer transform in cell units, with steps of 1 and about the square root of
        /// two.
        /// </summary>
        private static double[] Distancia(bool[] m, int nx, int ny, bool dentro)
        {
            const double diagonal = 1.41421356;
            var dist = new double[m.Length];
            for (var i = 0; i < m.Length; i++)
                dist[i] = m[i] != dentro ? 0d : 1e9;

            // Forward pass pulls distances from the left, upper and both upper diagonal
            // neighbours.
            for (var y = 0; y < ny; y++)
            {
                for (var x = 0; x < nx; x++)
                {
                    var idx = y * nx + x;
                    var v = dist[idx];
                    if (x > 0)
                        v = System.Math.Min(v, dist[idx - 1] + 1);
                    if (y > 0)
                    {
                        v = System.Math.Min(v, dist[idx - nx] + 1);
                        if (x > 0)
                            v = System.Math.Min(v, dist[idx - nx - 1] + diagonal);
                        if (x < nx - 1)
                            v = System.Math.Min(v, dist[idx - nx + 1] + diagonal);
                    }
                    dist[idx] = v;
                }
            }

            // Backward pass mirrors the forward one from the bottom-right, completing distances
            // from all eight directions.
            for (var y = ny - 1; y >= 0; y--)
            {
                for (var x = nx - 1; x >= 0; x--)
                {
                    var idx = y * nx + x;
                    var v = dist[idx];
                    if (x < nx - 1)
                        v = System.Math.Min(v, dist[idx + 1] + 1);
                    if (y < ny - 1)
                    {
                        v = System.Math.Min(v, dist[idx + nx] + 1);
                        if (x < nx - 1)
                            v = System.Math.Min(v, dist[idx + nx + 1] + diagonal);
                        if (x > 0)
                            v = System.Math.Min(v, dist[idx + nx - 1] + diagonal);
                    }
                    dist[idx] = v;
                }
            }
            return dist;
        }

        /// <summary>
        /// Flood-fills empty cells 4-connected to the grid border, then sets every cell not
        /// reached, so enclosed holes become filled.
        /// </summary>
        private static void Preencher(bool[] m, int nx, int ny)
        {
            var fora = new bool[m.Length];
            var pilha = new Stack<int>();
            for (var x = 0; x < nx; x++)
            {
                pilha.Push(x);
                pilha.Push((ny - 1) * nx + x);
            }
            for (var y = 0; y < ny; y++)
            {
                pilha.Push(y * nx);
                pilha.Push(y * nx + nx - 1);
            }
            while (pilha.Count > 0)
            {
                var idx = pilha.Pop();
                // The index range check drops pushes past the top or bottom row; the x checks
                // above stop wrapping between rows.
                if (idx >= 0 && idx < m.Length && !fora[idx] && !m[idx])
                {
                    fora[idx] = true;
                    var x = idx % nx;
                    if (x > 0)
                        pilha.Push(idx - 1);
                    if (x < nx - 1)
                        pilha.Push(idx + 1);
                    pilha.Push(idx - nx);
                    pilha.Push(idx + nx);
                }
            }
            for (var i = 0; i < m.Length; i++)
            {
                if (!fora[i])
                    m[i] = true;
            }
        }

        /// <summary>
        /// Marching squares over 2x2 windows of cells, linking directed edge-midpoint segments,
        /// keeping only the longest chain and converting it back to contour coordinates.
        /// </summary>
        private static double[] Borda(bool[] m, int nx, int ny, double ox, double oy, double r)
        {
            // Cells outside the grid count as empty, so shapes touching the edge still close.
            Func<int, int, bool> cheio = (x, y) => x >= 0 && y >= 0 && x < nx && y < ny && m[y * nx + x];
            var proximo = new Dictionary<long, long>();
            // Packs x into the high 32 bits and y into the low 32; the uint cast keeps a negative
            // y from touching the high half.
            Func<int, int, long> chave = (x, y) => (long)x << 32 ^ (uint)y;

            // Starting at -1 lets windows straddle the grid edge.
            for (var y = -1; y < ny; y++)
            {
                for (var x = -1; x < nx; x++)
                {
                    // Bits 1, 2, 4, 8 are the top-left, top-right, bottom-right and bottom-left
                    // cells; 0 and 15 have no border.
                    var caso = (cheio(x, y) ? 1 : 0) | (cheio(x + 1, y) ? 2 : 0) | (cheio(x + 1, y + 1) ? 4 : 0) | (cheio(x, y + 1) ? 8 : 0);
                    if (caso == 0 || caso == 15)
                        continue;

                    // Midpoints live on a doubled grid where even coordinates are cell centres and
                    // odd ones lie halfway between them.
                    var topo = chave(2 * x + 1, 2 * y);
                    var direita = chave(2 * x + 2, 2 * y + 1);
                    var baixo = chave(2 * x + 1, 2 * y + 2);
                    var esquerda = chave(2 * x, 2 * y + 1);
                    // Each case maps an entry midpoint to an exit midpoint, so chains can be
                    // followed one way; a key assigned again keeps only the last target.
                    switch (caso)
                    {
                        case 1:
                            proximo[esquerda] = topo;
                            break;
                        case 2:
                            proximo[topo] = direita;
                            break;
                        case 3:
                            proximo[esquerda] = direita;
                            break;
                        case 4:
                            proximo[direita] = baixo;
                            break;
                        // Saddle cases 5 and 10 produce two separate segments within one window.
                        case 5:
                            proximo[esquerda] = baixo;
                            proximo[direita] = topo;
                            break;
                        case 6:
                            proximo[topo] = baixo;
                            break;
                        case 7:
                            proximo[esquerda] = baixo;
                            break;
                        case 8:
                            proximo[baixo] = esquerda;
                            break;
                        case 9:
                            proximo[baixo] = topo;
                            break;
                        case 10:
                            proximo[topo] = esquerda;
                            proximo[baixo] = direita;
                            break;
                        case 11:
                            proximo[baixo] = direita;
                            break;
                        case 12:
                            proximo[direita] = esquerda;
                            break;
                        case 13:
                            proximo[direita] = topo;
                            break;
                        case 14:
                            proximo[topo] = esquerda;
                            break;
                    }
                }
            }

            var visitados = new HashSet<long>();
            List<long> maior = null;
            // Follows each unvisited chain until it repeats or ends; ties keep the first chain
            // found, and every other loop is dropped.
            foreach (var inicio in proximo.Keys)
            {
                if (visitados.Contains(inicio))
                    continue;
                var caminho = new List<long>();
                for (var atual = inicio; !visitados.Contains(atual) && proximo.ContainsKey(atual); atual = proximo[atual])
                {
                    visitados.Add(atual);
                    caminho.Add(atual);
                }
                if (maior == null || caminho.Count > maior.Count)
                    maior = caminho;
            }
            if (maior == null || maior.Count < 3)
                return null;

            var pontos = new double[maior.Count * 2];
            for (var i = 0; i < maior.Count; i++)
            {
                var k = maior[i];
                // Arithmetic shift restores a negative x; truncating the low 32 bits to int
                // restores a negative y.
                var x = (int)(k >> 32);
                var y = (int)(k & 0xFFFFFFFFL);
                // Doubled coordinates halve back to cells: topo for cell (3,5) is (7,10), giving
                // ox + 4r and oy + 5.5r.
                pontos[2 * i] = ox + (x / 2d + 0.5) * r;
                pontos[2 * i + 1] = oy + (y / 2d + 0.5) * r;
            }
            // Geo.Simplificar is called with 0.35 r, then two Suavizar passes follow, then
            // Geo.Simplificar again with 0.25 r.
            return Geo.Simplificar(Suavizar(Geo.Simplificar(pontos, r * 0.35), 2), r * 0.25);
        }

        /// <summary>
        /// Chaikin corner cutting on a closed polygon: each pass doubles the point count.
        /// </summary>
        private static double[] Suavizar(double[] p, int vezes)
        {
            for (var v = 0; v < vezes; v++)
            {
                var n = p.Length / 2;
                var q = new double[n * 4];
                for (var i = 0; i < n; i++)
                {
                    // The wrap joins the last point to the first; an edge from (0,0) to (4,0)
                    // yields (1,0) and (3,0).
                    var j = (i + 1) % n;
                    q[4 * i] = 0.75 * p[2 * i] + 0.25 * p[2 * j];
                    q[4 * i + 1] = 0.75 * p[2 * i + 1] + 0.25 * p[2 * j + 1];
                    q[4 * i + 2] = 0.25 * p[2 * i] + 0.75 * p[2 * j];
                    q[4 * i + 3] = 0.25 * p[2 * i + 1] + 0.75 * p[2 * j + 1];
                }
                p = q;
            }
            return p;
        }
    }
}
