/*
 * Matches each closed outline in list M to the best-fitting outline in list R and builds a point
 * mapping between matched pairs. Prep turns a flat coordinate array into a Contorno that is
 * centred and scaled by the square root of its area. CasarTudo screens candidates with a cheap
 * correlation over rotations and shifts (Rapido), then fully registers the best few with
 * Registrar, which refines a similarity seed by trimmed affine ICP. It scores the results, keeps
 * those agreeing on a common scale and drops overlapping duplicates. Deformador turns a pair's
 * affine T into a mapping, bent by a regularized thin-plate spline when enough close
 * correspondences exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    internal static class MockupGeo
    {
        /// <summary>
        /// Number of arc-length samples in Q; the correlation loops index Q modulo this value, so
        /// every Q must have exactly N points, as Prep produces.
        /// </summary>
        private const int N = 64;

        /// <summary>
        /// Prepared outline: P holds the deduplicated counterclockwise vertices and A its positive
        /// area. S = sqrt(A) is the length unit and (Cx, Cy) the area centroid. Q holds N samples
        /// centred and divided by S, Sq the sum of their squared lengths, D 240 unscaled samples
        /// used by ICP, and Box is minX, minY, maxX, maxY. PC only affects ordering in CasarTudo.
        /// </summary>
        internal sealed class Contorno
        {
            public List<double[]> P; public double A, S, Cx, Cy, Sq;
            public List<double[]> Q, D; public double[] Box;
            public bool PC; public object Tag;
        }
        /// <summary>
        /// Registration of one R outline onto one M outline: T maps x' = T0 x + T1 y + T2, y' = T3
        /// x + T4 y + T5. E is the mean ICP distance divided by M.S, Esc the square root of the
        /// absolute determinant and Ani the ratio of singular values. Esp is true when T mirrors,
        /// Nota is the ranking score set by CasarTudo, and Ri/Mi stay -1 until CasarTudo assigns
        /// the list indices.
        /// </summary>
        internal sealed class Par
        {
            public int Ri = -1, Mi = -1;
            public double E, Nota, Esc, Ani; public double[] T; public bool Esp, Ok;
        }

        /// <summary>
        /// Shoelace formula, wrapping the last vertex to the first; positive for counterclockwise
        /// order with y up. Example: (0,0),(1,0),(1,1),(0,1) gives cross products 0, 1, 1, 0, so
        /// the area is 2/2 = 1.
        /// </summary>
        private static double Area(List<double[]> p)
        {
            double a = 0;
            for (int k = p.Count, i = 0; i < k; i++)
            {
                int j = (i + 1) % k;
                a += p[i][0] * p[j][1] - p[j][0] * p[i][1];
            }
            return a / 2;
        }
        /// <summary>
        /// Places n points at equal arc-length steps around the closed polygon, starting at p[0].
        /// L[k] is the length up to vertex k and L[m] the perimeter including the closing edge. s
        /// only moves forward because sd grows, and is capped at m-1 so the last samples
        /// interpolate from p[m-1] back to p[0]. A zero-length segment gives al = 0 instead of
        /// dividing by zero.
        /// </summary>
        private static List<double[]> Reamostra(List<double[]> p, int n)
        {
            int m = p.Count; double[] L = new double[m + 1];
            for (int k = 0; k < m; k++)
            {
                double[] b = p[(k + 1) % m];
                L[k + 1] = L[k] + Math.Sqrt((b[0] - p[k][0]) * (b[0] - p[k][0]) + (b[1] - p[k][1]) * (b[1] - p[k][1]));
            }
            double per = L[m];
            List<double[]> o = new List<double[]>(n);
            int s = 0;
            for (int t = 0; t < n; t++)
            {
                double sd = per * t / n;
                while (s < m - 1 && L[s + 1] < sd) s++;
                double[] a = p[s], b = p[(s + 1) % m];
                double w = L[s + 1] - L[s], al = w > 0 ? (sd - L[s]) / w : 0;
                o.Add(new double[] { a[0] + (b[0] - a[0]) * al, a[1] + (b[1] - a[1]) * al });
            }
            return o;
        }
        /// <summary>
        /// Returns null when fewer than 3 distinct vertices remain or the area is at most 1e-9; a
        /// trailing odd value in pts is ignored.
        /// </summary>
        public static Contorno Prep(double[] pts)
        {
            List<double[]> P = new List<double[]>();
            for (int k = 0; k + 1 < pts.Length; k += 2)
            {
                double x = pts[k], y = pts[k + 1];
                // Skips a point within 1e-6 (sum of absolute differences) of the previous kept
                // one, so repeated vertices add no zero-length edges; the last point is not
                // compared with the first.
                if (P.Count == 0 || Math.Abs(x - P[P.Count - 1][0]) + Math.Abs(y - P[P.Count - 1][1]) > 1e-6)
                    P.Add(new double[] { x, y });
            }
            if (P.Count < 3) return null;
            double sa = Area(P);
            // Reversing clockwise input makes every contour counterclockwise, which the
            // correlation needs because it only tries cyclic shifts of the start index.
            if (sa < 0) { P.Reverse(); sa = -sa; }
            if (sa <= 1e-9) return null;
            // Area centroid: sum of (xi + xj) times the edge cross product, divided by 6A; the
            // unit square above gives 3/6 = 0.5 for both coordinates.
            double ccx = 0, ccy = 0;
            for (int k = P.Count, i = 0; i < k; i++)
            {
                int j = (i + 1) % k;
                double cr = P[i][0] * P[j][1] - P[j][0] * P[i][1];
                ccx += (P[i][0] + P[j][0]) * cr; ccy += (P[i][1] + P[j][1]) * cr;
            }
            ccx /= (6 * sa); ccy /= (6 * sa);
            // Dividing by sqrt(area) removes position and size: a unit square and a 10 by 10
            // square with the same starting corner give the same Q (S = 1 versus 10).
            double sc = Math.Sqrt(sa);
            var R = Reamostra(P, N);
            List<double[]> Q = new List<double[]>(N);
            double sq = 0;
            for (int k = 0; k < N; k++)
            {
                double[] v = { (R[k][0] - ccx) / sc, (R[k][1] - ccy) / sc };
                Q.Add(v);
                sq += v[0] * v[0] + v[1] * v[1];
            }
            return new Contorno
            {
                P = P, A = sa, S = sc, Cx = ccx, Cy = ccy, Q = Q, Sq = sq,
                D = Reamostra(P, 240),
                Box = new double[] { P.Min(a => a[0]), P.Min(a => a[1]), P.Max(a => a[0]), P.Max(a => a[1]) }
            };
        }

        /// <summary>
        /// Applies the 2 by 3 affine T laid out row by row, as in Par.T.
        /// </summary>
        public static double[] Ap(double[] T, double x, double y)
        {
            return new double[] { T[0] * x + T[1] * y + T[2], T[3] * x + T[4] * y + T[5] };
        }
        /// <summary>
        /// Weighted least-squares affine from pairs {source, target}. It accumulates normal
        /// equations over (x, y, 1), which both output rows share, then solves once for the x row
        /// and once for the y row. A null weight list means weight 1 for every pair. Returns null
        /// when the system is singular, for example when every weight is zero or the weighted
        /// sources are collinear.
        /// </summary>
        private static double[] Afim(List<double[][]> P, List<double> w)
        {
            double[,] L = new double[3, 3];
            double[] aa = new double[3], bb = new double[3];
            for (int t = 0; t < P.Count; t++)
            {
                double u = w != null ? w[t] : 1;
                double[] v = { P[t][0][0], P[t][0][1], 1 };
                for (int a = 0; a < 3; a++)
                {
                    for (int b = 0; b < 3; b++) L[a, b] += u * v[a] * v[b];
                    aa[a] += u * v[a] * P[t][1][0];
                    bb[a] += u * v[a] * P[t][1][1];
                }
            }
            double[] A1 = Resolve(L, aa), A2 = Resolve(L, bb);
            if (A1 == null || A2 == null) return null;
            return new double[] { A1[0], A1[1], A1[2], A2[0], A2[1], A2[2] };
        }
        /// <summary>
        /// Gaussian elimination with partial pivoting on a copy augmented with b0, so A0 stays
        /// unchanged and can be solved again with another right-hand side. Returns null as soon as
        /// a pivot's magnitude falls below 1e-12; otherwise back-substitutes.
        /// </summary>
        private static double[] Resolve(double[,] A0, double[] b0)
        {
            int m = b0.Length; var A = new double[m, m + 1];
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < m; j++) A[i, j] = A0[i, j];
                A[i, m] = b0[i];
            }
            for (int c = 0; c < m; c++)
            {
                int piv = c;
                for (int r = c + 1; r < m; r++) if (Math.Abs(A[r, c]) > Math.Abs(A[piv, c])) piv = r;
                if (piv != c) for (int q = 0; q <= m; q++) { double t = A[c, q]; A[c, q] = A[piv, q]; A[piv, q] = t; }
                if (Math.Abs(A[c, c]) < 1e-12) return null;
                for (int r = c + 1; r < m; r++)
                {
                    double k = A[r, c] / A[c, c];
                    if (k != 0) for (int q = c; q <= m; q++) A[r, q] -= k * A[c, q];
                }
            }
            var sl = new double[m];
            for (int i = m - 1; i >= 0; i--)
            {
                double s = A[i, m];
                for (int j = i + 1; j < m; j++) s -= A[i, j] * sl[j];
                sl[i] = s / A[i, i];
            }
            return sl;
        }
        /// <summary>
        /// Linear scan comparing squared distances, with one square root at the end; ties keep the
        /// lower index, and an empty list gives index 0 and distance 1e15.
        /// </summary>
        private static void MaisPerto(List<double[]> P, double x, double y, out int bi, out double dist)
        {
            double bd = 1e30; bi = 0;
            for (int i = 0; i < P.Count; i++)
            {
                double dx = P[i][0] - x, dy = P[i][1] - y, d = dx * dx + dy * dy;
                if (d < bd) { bd = d; bi = i; }
            }
            dist = Math.Sqrt(bd);
        }
        /// <summary>
        /// Singular values from the squared Frobenius norm S and |det| D: s = sqrt(S/2 ± sqrt(S²/4
        /// − D²)). r = s1/s2 is at least 1, and esc = sqrt(D) is their geometric mean. Example: a =
        /// 2, d = 1, b = c = 0 gives S = 5, D = 2, g = 1.5, s1 = 2, s2 = 1, so r = 2 and esc ≈
        /// 1.414.
        /// </summary>
        private static void Aniso(double[] T, out double r, out double esc, out bool esp)
        {
            double a = T[0], b = T[1], c = T[3], d = T[4];
            double S = a * a + b * b + c * c + d * d, D = Math.Abs(a * d - b * c);
            double g = Math.Sqrt(Math.Max(0, S * S / 4 - D * D));
            double s1 = Math.Sqrt(S / 2 + g), s2 = Math.Sqrt(Math.Max(1e-12, S / 2 - g));
            r = s1 / s2; esc = Math.Sqrt(D); esp = a * d - b * c < 0;
        }

        public static Par Registrar(Contorno R, Contorno M) { return Registrar(R, M, -1); }
        /// <summary>
        /// espelho −1 tries both orientations, 0 only the direct one and 1 only the mirrored one.
        /// Returns null only when every seed has zero correlation.
        /// </summary>
        public static Par Registrar(Contorno R, Contorno M, int espelho)
        {
            List<double[]> alin = new List<double[]>();
            for (int sp = 0; sp < 2; sp++)
            {
                if (espelho == 0 && sp == 1) continue;
                if (espelho == 1 && sp == 0) continue;
                List<double[]> Qr = R.Q;
                // Negating x and reversing the order mirrors the outline while keeping it
                // counterclockwise, so cyclic shifts still suffice.
                if (sp == 1) { Qr = new List<double[]>(); for (int k = N - 1; k >= 0; k--) Qr.Add(new double[] { -R.Q[k][0], R.Q[k][1] }); }
                var res = new List<double[]>();
                for (int s = 0; s < N; s++)
                {
                    // Read as complex numbers, re + i·im sums conj(Qr) times M.Q at shift s. Its
                    // angle is the best rotation, and Sq_R + Sq_M − 2|c| is that rotation's
                    // squared residual at unit scale, averaged over N.
                    double re = 0, im = 0;
                    for (int i = 0; i < N; i++)
                    {
                        var pa = Qr[(i + s) % N]; var pb = M.Q[i];
                        re += pa[0] * pb[0] + pa[1] * pb[1];
                        im += pa[0] * pb[1] - pa[1] * pb[0];
                    }
                    double err = (R.Sq + M.Sq - 2 * Math.Sqrt(re * re + im * im)) / N;
                    res.Add(new double[] { err, sp, re, im });
                }
                res.Sort(new Comparison<double[]>(delegate (double[] x, double[] y) { return x[0].CompareTo(y[0]); }));
                // Keeps the two lowest-error shifts per orientation as ICP seeds, so there are at
                // most four seeds.
                alin.Add(res[0]); alin.Add(res[1]);
            }
            Par best = null;
            foreach (var s in alin)
            {
                double mg = Math.Sqrt(s[2] * s[2] + s[3] * s[3]); if (mg <= 0) continue;
                // c and n are the cosine and sine of the fitted angle; |c|/R.Sq is the
                // least-squares scale between normalized outlines, and M.S/R.S converts it to real
                // units. The linear part is rotation times diag(fl, 1), and the translation puts
                // R's centroid on M's.
                double c = s[2] / mg, n = s[3] / mg, sc = mg / R.Sq * M.S / R.S;
                double fl = s[1] == 1 ? -1 : 1;
                var T = new double[] { sc * c * fl, -sc * n, 0, sc * n * fl, sc * c, 0 };
                T[2] = M.Cx - (T[0] * R.Cx + T[1] * R.Cy);
                T[5] = M.Cy - (T[3] * R.Cx + T[4] * R.Cy);
                var cand = Icp(R, M, T, 14);
                if (cand == null) continue;
                if (best == null || cand.E < best.E) best = cand;
            }
            return best;
        }
        /// <summary>
        /// Alternates matching and affine refitting for up to it rounds. The error is measured
        /// before each refit and the last round stops before refitting, so E always describes the T
        /// that is returned.
        /// </summary>
        private static Par Icp(Contorno R, Contorno M, double[] T, int it)
        {
            double e = 1e9;
            for (int it2 = 0; it2 < it; it2++)
            {
                var tr = R.D.Select(p => Ap(T, p[0], p[1])).ToList();
                var vizinhas = new List<double[][]>();
                var dist = new List<double>();
                // Matching runs both ways: every second M.D sample to its nearest transformed R.D
                // sample, and every second transformed R.D sample to its nearest M.D sample,
                // giving 240 pairs. Pairs store untransformed R points so Afim fits the whole map
                // from R to M.
                for (int t = 0; t < M.D.Count; t += 2)
                {
                    int mj; double dd;
                    MaisPerto(tr, M.D[t][0], M.D[t][1], out mj, out dd);
                    vizinhas.Add(new double[][] { R.D[mj], M.D[t] }); dist.Add(dd);
                }
                for (int t = 0; t < tr.Count; t += 2)
                {
                    int mj; double dd;
                    MaisPerto(M.D, tr[t][0], tr[t][1], out mj, out dd);
                    vizinhas.Add(new double[][] { R.D[t], M.D[mj] }); dist.Add(dd);
                }
                // With 240 distances, lim is the sorted value at index floor(240·0.85) = 204, and
                // pairs beyond it get weight 0 in the refit. E still averages every distance,
                // divided by M.S to be size independent.
                var ds = dist.OrderBy(v => v).ToList();
                double lim = ds[(int)Math.Floor(ds.Count * 0.85)];
                var w = dist.Select(d => d <= lim ? 1.0 : 0.0).ToList();
                e = dist.Sum() / dist.Count / M.S;
                if (it2 == it - 1) break;
                var novo = Afim(vizinhas, w);
                if (novo == null) break;
                // Rejects the new affine and stops when it stretches one axis more than 2.2 times
                // the other, or when its determinant sign differs from the current one, which
                // would switch between direct and mirrored fits.
                double r, esc; bool esp; Aniso(novo, out r, out esc, out esp);
                if (r > 2.2) break;
                if ((T[0] * T[4] - T[1] * T[3]) * (novo[0] * novo[4] - novo[1] * novo[3]) < 0) break;
                T = novo;
            }
            double a2, s2; bool p2;
            Aniso(T, out a2, out s2, out p2);
            return new Par { E = e, T = T, Esp = p2, Ani = a2, Esc = s2 };
        }
        private static double[] InvAfim(double[] T)
        {
            double det = T[0] * T[4] - T[1] * T[3];
            return new double[] { T[4] / det, -T[1] / det, (T[1] * T[5] - T[4] * T[2]) / det,
                                  -T[3] / det, T[0] / det, (T[3] * T[2] - T[0] * T[5]) / det };
        }

        // Correspondencias entre desenhos (origem->alvo) sob a afim T,
        // usada para amarrar o deformador ao encaixe afim.
        private static List<double[]> Correspondencias(Contorno R, Contorno M, double[] T, int n)
        {
            // passo = max(1, 240 / n) samples about n target points: 80 with n = 64 and step 3. A
            // pair {R x, R y, M x, M y} is kept only when the nearest transformed R point lies
            // within 0.06·M.S, so there can be fewer than n pairs or none.
            var tr = R.D.Select(p => Ap(T, p[0], p[1])).ToList();
            var C = new List<double[]>();
            int passo = Math.Max(1, M.D.Count / n);
            double lim = 0.06 * M.S;
            for (int t = 0; t < M.D.Count; t += passo)
            {
                int mj; double dd;
                MaisPerto(tr, M.D[t][0], M.D[t][1], out mj, out dd);
                if (dd < lim) C.Add(new double[] { R.D[mj][0], R.D[mj][1], M.D[t][0], M.D[t][1] });
            }
            return C;
        }

        // Thin-plate spline regularizada (lam) sobre os pares amarrados.
        // Ponto na origem -> ponto no alvo.
        private static Func<double, double, double[]> Tps(List<double[]> C, double lam)
        {
            // Needs at least 6 pairs; returns null otherwise, or when either system is singular.
            int n = C.Count;
            if (n < 6) return null;
            // esc, the mean L1 distance of the sources from the first source, divides source
            // coordinates both when solving and when evaluating; it becomes 1 when all sources
            // coincide.
            double esc = 0;
            for (int k = 0; k < n; k++) esc += Math.Abs(C[k][0] - C[0][0]) + Math.Abs(C[k][1] - C[0][1]);
            esc /= n; if (esc <= 0) esc = 1;
            // U(r²) = r² ln r² / 2 = r² ln r, taken as 0 at r = 0, its limit there.
            Func<double, double> U = r2 => r2 > 1e-20 ? r2 * Math.Log(r2) / 2 : 0;
            // System of size n + 3: the kernel block with lam added on its diagonal, bordered by
            // the constant, x and y rows and columns, with a zero lower-right 3 by 3 block and
            // zero right-hand sides there. Because lam > 0, the spline smooths rather than passing
            // exactly through the targets.
            var L = new double[n + 3, n + 3];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    double dx = (C[i][0] - C[j][0]) / esc, dy = (C[i][1] - C[j][1]) / esc;
                    L[i, j] = U(dx * dx + dy * dy);
                }
                L[i, i] += lam;
                L[n, i] = 1; L[n + 1, i] = C[i][0] / esc; L[n + 2, i] = C[i][1] / esc;
                L[i, n] = 1; L[i, n + 1] = C[i][0] / esc; L[i, n + 2] = C[i][1] / esc;
            }
            var bx = new double[n + 3]; var by = new double[n + 3];
            for (int i = 0; i < n; i++) { bx[i] = C[i][2]; by[i] = C[i][3]; }
            double[] wx = Resolve(L, bx), wy = Resolve(L, by);
            if (wx == null || wy == null) return null;
            double[] cxs = C.Select(c => c[0] / esc).ToArray();
            double[] cys = C.Select(c => c[1] / esc).ToArray();
            // Adds the affine part (weights n to n+2) to the kernel sum over every source,
            // computed in the esc-scaled frame; the output is in target units.
            return delegate (double x, double y) {
                double px = x / esc, py = y / esc;
                double nx = wx[n] + wx[n + 1] * px + wx[n + 2] * py;
                double ny = wy[n] + wy[n + 1] * px + wy[n + 2] * py;
                for (int i = 0; i < n; i++)
                {
                    double dx = px - cxs[i], dy = py - cys[i];
                    double r2 = dx * dx + dy * dy;
                    if (r2 > 1e-20) { double u = r2 * Math.Log(r2) / 2; nx += wx[i] * u; ny += wy[i] * u; }
                }
                return new double[] { nx, ny };
            };
        }

        // Distancia media aproximada, so para triar antes do refinamento.
        private static double Rapido(Contorno R, Contorno M)
        {
            // Uses the same correlation as Registrar, but takes the minimum over both orientations
            // and every shift, without ICP. The mirrored index (2N − 1 − i − off) mod N equals N −
            // 1 − ((i + off) mod N), which is the outline Registrar builds by reversing and
            // negating.
            double best = 1e9;
            for (int sp = 0; sp < 2; sp++)
            for (int off = 0; off < N; off++)
            {
                double re = 0, im = 0;
                for (int i = 0; i < N; i++)
                {
                    var pa = R.Q[(sp == 1 ? (2 * N - 1 - i - off) % N : (i + off) % N)];
                    double px = sp == 1 ? -pa[0] : pa[0];
                    var pb = M.Q[i];
                    re += px * pb[0] + pa[1] * pb[1];
                    im += px * pb[1] - pa[1] * pb[0];
                }
                double err = (R.Sq + M.Sq - 2 * Math.Sqrt(re * re + im * im)) / N;
                if (err < best) best = err;
            }
            return best;
        }

        // Todas as casas: retorna lista de pares (indice rastro -> casa),
        // ja filtrados pela escala comum e sem duplicatas.
        public static List<Par> CasarTudo(List<Contorno> R, List<Contorno> M)
        {
            // For each M outline, R outlines with sqrt(M.A / R.A) in [0.02, 2.0] are ranked by
            // Rapido, and the twelve best are registered. The lowest Nota becomes that outline's
            // match.
            var pares = new List<Par>();
            for (int j = 0; j < M.Count; j++)
            {
                Par melhor = null;
                var cand = new List<KeyValuePair<int, double>>();
                for (int i = 0; i < R.Count; i++)
                {
                    double f = Math.Sqrt(M[j].A / R[i].A);
                    if (f > 2.0 || f < 0.02) continue;
                    cand.Add(new KeyValuePair<int, double>(i, Rapido(R[i], M[j])));
                }
                cand.Sort(new Comparison<KeyValuePair<int, double>>(delegate (KeyValuePair<int, double> a, KeyValuePair<int, double> b) { return a.Value.CompareTo(b.Value); }));
                for (int k = 0; k < cand.Count && k < 12; k++)
                {
                    int i = cand[k].Key;
                    var par = Registrar(R[i], M[j]);
                    if (par == null) continue;
                    // Mirroring adds 0.01, and anisotropy above 1.25 adds 0.02 per unit: E = 0.02,
                    // mirrored, Ani = 1.5 gives 0.02 + 0.01 + 0.005 = 0.035.
                    par.Nota = par.E + (par.Esp ? 0.01 : 0) + Math.Max(0, par.Ani - 1.25) * 0.02;
                    if (melhor == null || par.Nota < melhor.Nota) { melhor = par; melhor.Ri = i; }
                }
                if (melhor != null) { melhor.Mi = j; pares.Add(melhor); }
            }
            // Among matches with Nota below 0.03, comp is the Esc with the most values within 15%
            // of it, counting itself; the first one wins ties, and comp stays 0 when no match
            // qualifies.
            var refs = (from c in pares.Where(c => c.Nota < 0.03).Select(c => c.Esc) select c).ToList();
            double comp = 0; int bestCnt = 0;
            foreach (double e in refs)
            {
                int cnt = refs.Count(o => Math.Abs(o / e - 1) < 0.15);
                if (cnt > bestCnt) { bestCnt = cnt; comp = e; }
            }
            var aceitas = new List<Par>();
            foreach (var px in pares)
            {
                double d = comp > 0 ? Math.Abs(px.Esc / comp - 1) : 0;
                // A match needs a good score with scale within 30% of comp, or a fair score within
                // 15%; when comp is 0, only the score thresholds apply.
                px.Ok = (px.Nota < 0.035 && d < 0.30) || (px.Nota < 0.06 && d < 0.15);
                if (px.Ok) aceitas.Add(px);
            }
            // PC targets come first, then lower Nota, so they win the duplicate check: a match is
            // dropped when its target box has intersection over union above 0.85 with a box
            // already kept.
            aceitas = aceitas.OrderByDescending(a => M[a.Mi].PC ? 1 : 0).ThenBy(a => a.Nota).ToList();
            var uteis = new List<Par>();
            foreach (var px in aceitas)
            {
                var bb = M[px.Mi].Box;
                bool duplica = false;
                foreach (var ja in uteis)
                {
                    var c = M[ja.Mi].Box;
                    double ix = Math.Max(0, Math.Min(bb[2], c[2]) - Math.Max(bb[0], c[0]));
                    double iy = Math.Max(0, Math.Min(bb[3], c[3]) - Math.Max(bb[1], c[1]));
                    double ia = ix * iy;
                    double ua = (bb[2] - bb[0]) * (bb[3] - bb[1]) + (c[2] - c[0]) * (c[3] - c[1]) - ia;
                    if (ua > 0 && ia / ua > 0.85) duplica = true;
                }
                if (!duplica) uteis.Add(px);
            }
            return uteis;
        }

        // Funcao que leva a posicao de um ponto do rastro para o logo,
        // respeitando a deformacao dos contornos (ou so a afim se nao houver).
        public static Func<double, double, double[]> Deformador(Contorno R, Contorno M, double[] T)
        {
            // Uses the spline when at least 12 close correspondences exist and it can be solved;
            // otherwise applies T directly. Either way the result maps R coordinates to M
            // coordinates.
            var corr = Correspondencias(R, M, T, N);
            Func<double, double, double[]> g = corr.Count >= 12 ? Tps(corr, 0.002) : null;
            if (g == null) return delegate (double x, double y) { return Ap(T, x, y); };
            return g;
        }
    }

}
