/*
 * Groups drawing objects into printable pieces and packs those pieces onto sheets or a roll
 * through an external packing engine. Montar merges objects that carry cuts, attaches uncut art to
 * the group it overlaps most, and unions leftover objects that overlap each other. Preparar must
 * then run on each piece to fill Tudo, Corte, Pegada and Sangria. Rodar reads Pegada to build a
 * JSON request per round and rebuilds a sheet from the best engine reply, sending pieces that run
 * past the sheet length into the next round. Layout sizes each sheet and the usage percentage;
 * Conferir flags pairs of placed pieces that sit too close.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace BriveVo {
    internal static class Encaixe {
        /// <summary>
        /// Extra gap added to the separation sent to the engine, and the tolerance by which a
        /// placed box may pass the sheet length before it is sent back to the next round.
        /// </summary>
        internal const double Folga = 0.05;

        // ============================================================ PONTO + DENSIDADE
        private sealed class Forma { public double X0, Y0, X1, Y1; public List<double[]> Cut = new List<double[]>(), Cont = new List<double[]>(), Pts = new List<double[]>(); }

        /// <summary>
        /// Up to three decimals with a dot separator whatever the machine culture, so 12.34567
        /// becomes "12.346" and 5.0 becomes "5", as the JSON text needs.
        /// </summary>
        private static string N(double v) { return v.ToString("0.###", CultureInfo.InvariantCulture); }

        /// <summary>
        /// True as soon as any one of the polygons contains the point; an empty list gives false.
        /// </summary>
        private static bool DentroDe(double x, double y, List<double[]> polys) {
            foreach (var c in polys) if (Geo.Dentro(c, x, y)) return true;
            return false;
        }

        /// <summary>
        /// Built once per object index and cached, so repeated overlap tests in Montar reuse the
        /// same samples.
        /// </summary>
        private static Forma FormaDe(Objeto o, Dictionary<int, Forma> cache) {
            Forma f;
            if (cache.TryGetValue(o.I, out f)) return f;
            f = new Forma { X0 = o.X0, Y0 = o.Y0, X1 = o.X0 + o.W, Y1 = o.Y0 + o.H };
            var arte = new List<double[]>();
            foreach (var fo in o.Folhas) foreach (var s in fo.Subs) {
                    // Cut outlines are taken as they are. Art counts only when it is drawn, and
                    // any subpath needs at least 6 values (three points) to be a polygon.
                    if (fo.Papel == "c" && s.Length >= 6) f.Cut.Add(s);
                    else if (fo.Papel == "a" && fo.Desenha && s.Length >= 6) arte.Add(s);
                    // pontos espalhados — a densidade pega linhas finas que ninguém cortaria inteiras
                    int passo = 2 * Math.Max(1, s.Length / 120);
                    // passo is always even, so i stays on x values: a 600-value subpath gives
                    // passo 10 (every fifth point) and a 100-value one gives passo 2 (every
                    // point); the total stops at 400 samples per object.
                    for (int i = 0; i < s.Length && f.Pts.Count < 400; i += passo) f.Pts.Add(new[] { s[i], s[i + 1] });
                }
            // Largest absolute area first, so Take(4) below keeps the four biggest art polygons.
            arte.Sort((a, b) => Math.Abs(Geo.Area(b)).CompareTo(Math.Abs(Geo.Area(a))));
            // The contour used for overlap tests is the cut when there is one; with no cut it is
            // the largest art, so uncut drawings can still take part in grouping.
            f.Cont = f.Cut.Count > 0 ? f.Cut : arte.Take(4).ToList();
            cache[o.I] = f;
            return f;
        }

        /// <summary>
        /// Proper segment crossing by orientation signs: each segment's ends must lie on different
        /// sides of the other segment's line.
        /// </summary>
        private static bool Cruza(double ax, double ay, double bx, double by, double cx, double cy, double dx, double dy) {
            Func<double, double, double, double, double, double, int> s = (px, py, qx, qy, rx, ry) => {
                var v = (qy - py) * (rx - qx) - (qx - px) * (ry - qy);
                return v > 0 ? 1 : (v < 0 ? -1 : 0);
            };
            // A sign of 0 (collinear) differs from 1 or -1, so an endpoint lying on the other
            // segment also counts as a crossing.
            return s(ax, ay, bx, by, cx, cy) != s(ax, ay, bx, by, dx, dy)
                && s(cx, cy, dx, dy, ax, ay) != s(cx, cy, dx, dy, bx, by);
        }

        // Quanto DE B é tomado por A
        private static double Sobrepoe(Forma a, Forma b) {
            // Disjoint bounding boxes, or an A with no contour, mean no overlap without any point
            // tests.
            if (a.X1 < b.X0 || b.X1 < a.X0 || a.Y1 < b.Y0 || b.Y1 < a.Y0 || a.Cont.Count == 0) return 0;
            int inB = 0;
            // Counts B's sample points that fall inside any of A's contours.
            foreach (var p in b.Pts) if (DentroDe(p[0], p[1], a.Cont)) inB++;
            // The result is the share of B's samples inside A, from 0 to 1; for example 30 of 120
            // samples gives 0.25.
            if (inB > 0) return (double)inB / b.Pts.Count;
            // With no sample inside, the outlines can still cross. Only the first two contours of
            // each side are checked, and any sampled edge crossing returns a token 0.01.
            for (int i = 0; i < a.Cont.Count && i < 2; i++)
                for (int j = 0; j < b.Cont.Count && j < 2; j++) {
                    var pa = a.Cont[i]; var pb = b.Cont[j];
                    // Integer division comes first, so the step stays even: a 240-value contour
                    // gives 240/120*2 = 4 (every second point), and anything under 240 values
                    // gives 2.
                    int sa = Math.Max(2, pa.Length / 120 * 2), sb = Math.Max(2, pb.Length / 120 * 2);
                    for (int m = 0; m < pa.Length; m += sa)
                        for (int k = 0; k < pb.Length; k += sb) {
                            // The modulo wraps the last sampled edge back to the start, closing
                            // the polygon; the bounds check skips an edge whose end would fall on
                            // an odd index.
                            int m2 = (m + sa) % pa.Length, k2 = (k + sb) % pb.Length;
                            if (m2 + 1 < pa.Length && k2 + 1 < pb.Length &&
                                Cruza(pa[m], pa[m + 1], pa[m2], pa[m2 + 1], pb[k], pb[k + 1], pb[k2], pb[k2 + 1])) return 0.01;
                        }
                }
            return 0;
        }

        // ============================================================ A CABEÇA — junta pelo desenho, cola pelo ponto
        public static List<Peca> Montar(List<Objeto> objs) {
            // A local cache keyed by object index, valid only for this call.
            var cache = new Dictionary<int, Forma>();

            // 1) golas — a gola pequena cujo centro cai no corte de uma maior entra no grupo dela
            var golas = objs.Where(o => o.NCorte > 0).OrderByDescending(o => o.W * o.H).ToList();
            // Objects with no cut are handled after all cut groups exist, largest first.
            var graf = objs.Where(o => o.NCorte == 0).ToList();
            var grupos = new List<KeyValuePair<Objeto, List<int>>>();
            foreach (var g in golas) {
                var fg = FormaDe(g, cache);
                // The box centre is the fallback. With a cut, the centre becomes the average of
                // the first cut subpath's vertices.
                double ccx = g.X0 + g.W / 2.0, ccy = g.Y0 + g.H / 2.0;   // centro da gola
                if (fg.Cut.Count > 0) {
                    var c = fg.Cut[0]; double sx = 0, sy = 0;
                    for (int i = 0; i < c.Length; i += 2) { sx += c[i]; sy += c[i + 1]; }
                    ccx = sx / (c.Length / 2); ccy = sy / (c.Length / 2);
                }
                // Groups were created in descending area, so the first match is the largest group
                // whose cut holds the centre. The group key must be more than about 1.67 times the
                // object's area (0.6 ratio).
                KeyValuePair<Objeto, List<int>>? best = null;
                foreach (var gr in grupos)
                    if (g.W * g.H < 0.6 * gr.Key.W * gr.Key.H && DentroDe(ccx, ccy, FormaDe(gr.Key, cache).Cut)) { best = gr; break; }
                // Either join the matched group or open a new group led by this object.
                if (best != null) best.Value.Value.Add(g.I);
                else grupos.Add(new KeyValuePair<Objeto, List<int>>(g, new List<int> { g.I }));
            }

            var soltos = new List<Objeto>();
            // Keyed by the group's list instance (List uses reference equality). It holds shapes
            // of uncut objects larger than the group leader, so later smaller art can match them.
            var grupoForma = new Dictionary<List<int>, List<Forma>>();
            // Largest first, so a big uncut object is stored as an extra group shape before
            // smaller art that overlaps it is scored.
            foreach (var o in graf.OrderByDescending(o => o.W * o.H)) {
                // 2) desenho sem corte — entra no grupo com que mais se sobrepõe
                List<int> best = null; double bestSob = 0;
                var formaO = FormaDe(o, cache);
                // The 1e-6 floor keeps the logarithm below finite for zero-sized boxes.
                double areaO = Math.Max(1e-6, o.W * o.H);
                foreach (var gr in grupos) {
                    var formaG = FormaDe(gr.Key, cache);
                    // Overlap is measured both ways and the larger is kept, so a small piece
                    // inside a large one scores as high as the reverse.
                    double sob = Math.Max(Sobrepoe(formaG, formaO), Sobrepoe(formaO, formaG));
                    if (sob <= 0) continue;

                    // objeto que não é menor que o grupo perde pela diferença de escala
                    double areaG = Math.Max(1e-6, gr.Key.W * gr.Key.H);
                    // Only objects not clearly smaller than the leader are penalised. For example,
                    // twice the leader's area with overlap 0.5 gives 0.5 - 0.15*ln 2 ≈ 0.396.
                    if (areaO > 0.9 * areaG) sob -= 0.15 * Math.Abs(Math.Log(areaO / areaG));

                    // e conta também o que o grupo já engoliu de maior
                    if (areaO <= 0.9 * areaG && grupoForma.TryGetValue(gr.Value, out var es)) foreach (var e in es) sob = Math.Max(sob, Sobrepoe(e, formaO));
                    // A strict comparison against a start of 0: ties keep the earlier group, and
                    // penalised scores at or below zero never win.
                    if (sob > bestSob) { bestSob = sob; best = gr.Value; }
                }
                // objeto maior que o grupo fica guardado como forma extra dele
                if (best != null) {
                    // Finds the winning group's leader by list identity, since best holds only the
                    // member list.
                    var paiG = grupos.First(g => ReferenceEquals(g.Value, best)).Key;
                    // An object over 90% of the leader's area is also remembered as an extra shape
                    // of that group, besides joining it.
                    if (areaO > 0.9 * paiG.W * paiG.H && formaO.Cont.Count > 0) {
                        if (!grupoForma.TryGetValue(best, out var es)) grupoForma[best] = es = new List<Forma>();
                        es.Add(formaO);
                    }
                }

                // No overlap anywhere: fall back to box containment, picking the smallest leader
                // whose box, widened by the tolerance, holds the object.
                if (best == null) {
                    double menor = double.MaxValue;
                    foreach (var gr in grupos) {
                        var b = gr.Key;
                        // An object with guides and no art gets 15 units of slack instead of 2.
                        double tol = o.NGuia > 0 && o.NArte == 0 ? 15 : 2;  // guia sem arte ganha mais tolerância
                        if (o.X0 >= b.X0 - tol && o.Y0 >= b.Y0 - tol && o.X0 + o.W <= b.X0 + b.W + tol && o.Y0 + o.H <= b.Y0 + b.H + tol && b.W * b.H < menor) { menor = b.W * b.H; best = gr.Value; }
                    }
                }
                // Objects that matched neither test become loose and are grouped among themselves
                // below.
                if (best != null) best.Add(o.I); else soltos.Add(o);
            }

            // soltos fora de gola nenhuma — os que se sobrepõem formam um bloco só
            int[] pai = Enumerable.Range(0, soltos.Count).ToArray();
            // Union-find root lookup with path halving: each step points a node at its
            // grandparent, which keeps later lookups short.
            Func<int, int> rq = null;
            rq = x => {
                while (pai[x] != x) {
                    pai[x] = pai[pai[x]];
                    x = pai[x];
                }
                return x;
            };
            // Every pair of loose objects that overlaps in either direction is merged into one
            // set. The cost grows with the square of the loose count.
            for (int i = 0; i < soltos.Count; i++)
                for (int j = i + 1; j < soltos.Count; j++)
                    if (rq(i) != rq(j) && (Sobrepoe(FormaDe(soltos[i], cache), FormaDe(soltos[j], cache)) > 0 || Sobrepoe(FormaDe(soltos[j], cache), FormaDe(soltos[i], cache)) > 0)) 
                        pai[rq(i)] = rq(j);
            // Cut groups come first in the final order, then one block per loose set, in the order
            // of each set's first member.
            var agora = grupos.Select(g => g.Value).ToList();
            var bloco = new Dictionary<int, List<int>>();
            for (int i = 0; i < soltos.Count; i++) {
                int r = rq(i);
                // The first loose object with a new root creates that block and appends it to
                // agora.
                if (!bloco.TryGetValue(r, out var bl)) { bl = new List<int>(); bloco[r] = bl; agora.Add(bl); }
                bl.Add(soltos[i].I);
            }

            // 3) corpo de cada peça
            var porI = objs.ToDictionary(o => o.I);
            var pecas = new List<Peca>();
            foreach (var lista in agora) {
                // Sorting the indices makes a piece's object order independent of how it was
                // grouped.
                lista.Sort();
                double mnx = double.MaxValue, mny = double.MaxValue, mxx = double.MinValue, mxy = double.MinValue;
                int golaN = 0;
                foreach (var i in lista) {
                    var b = porI[i]; mnx = Math.Min(mnx, b.X0); mny = Math.Min(mny, b.Y0); mxx = Math.Max(mxx, b.X0 + b.W); mxy = Math.Max(mxy, b.Y0 + b.H); golaN += b.NCorte;
                }
                // NCorte of a piece is the sum of its members' cut counts.
                var pc = new Peca { Objs = lista, X0 = mnx, Y0 = mny, W = mxx - mnx, H = mxy - mny, NCorte = golaN };
                foreach (var o in lista) foreach (var fo in porI[o].Folhas) {
                            var f2 = new Folha { Obj = fo.Obj, Papel = fo.Papel, Desenha = fo.Desenha, Tracejado = fo.Tracejado, Fill = fo.Fill, Line = fo.Line, Sangria = fo.Sangria };
                            foreach (var p in fo.Subs) {
                                var q = new double[p.Length];
                                // Every coordinate is shifted so the piece's box starts at (0,0);
                                // Pegada's rectangle fallback and Centrar rely on this frame.
                                for (int i = 0; i < p.Length; i += 2) { q[i] = p[i] - mnx; q[i + 1] = p[i + 1] - mny; }
                                f2.Subs.Add(q);
                                if (fo.Papel == "c" || (fo.Papel == "a" && fo.Desenha)) { if (q.Length >= 6) pc.AreaPoly = Math.Max(pc.AreaPoly, Math.Abs(Geo.Area(q))); }   // a maior área de corte ou de arte
                            }
                            pc.Folhas.Add(f2);
                        }
                // AreaPoly drives the usage figure in Layout, so a piece without polygons still
                // counts with its box area.
                if (pc.AreaPoly <= 0) pc.AreaPoly = pc.W * pc.H;                     // sem polígono, vale o envelope

                pecas.Add(pc);
            }
            return pecas;
        }

        // ------------------------------------------------------------------ prepara a versão que o motor vai ver
        // Tudo = pegada do desenho inteiro; Corte = maior contorno de corte. Com sobreposição,
        // o motor vê só o corte, e a sangria é o quanto o resto passa dele.
        public static void Preparar(Peca pc, bool sobrepor) {
            // Tudo must come before Pegada, since Sangria compares the two.
            pc.Tudo = Pegada(pc, false);
            pc.Corte = CorteDe(pc);
            // Only with overlap enabled and a cut present does the engine see the cut-only
            // outline; otherwise Pegada is the same array as Tudo.
            pc.Pegada = sobrepor && pc.TemCorte ? Pegada(pc, true) : pc.Tudo;
            // A reference comparison: Sangria is computed exactly when a separate cut-only outline
            // was built, and is 0 otherwise.
            pc.Sangria = pc.Pegada != pc.Tudo ? SangriaDe(pc.Tudo, pc.Pegada) : 0;
        }

        // Maior distância de um ponto de fora até a borda do corte, no máximo 15
        private static double SangriaDe(double[] tudo, double[] corte) {
            // Only vertices of the full footprint are checked, not points along its edges.
            double maior = 0;
            for (int i = 0; i < tudo.Length; i += 2)
                if (!Geo.Dentro(corte, tudo[i], tudo[i + 1])) maior = Math.Max(maior, Geo.DistBorda(corte, tudo[i], tudo[i + 1]));
            // For example, art reaching 3.2 past the cut gives 3.2, and art reaching 20 past it is
            // capped at 15.
            return Math.Min(15, maior);
        }

        // Separação mínima entre peças: com sangria por baixo, a maior sangria do pedido;
        // senão, a folga do usuário.
        internal static double Separacao(List<Peca> P, IEnumerable<int> ids, Opcoes o) => o.SangriaPorBaixo
            ? ids.Select(i => P[i].Sangria).DefaultIfEmpty(0).Max()         // cada unidade carrega a própria
            : Math.Max(0, o.Sp);                                            // e a folga do usuário, sempre

        /// <summary>
        /// Null when the piece has no cut polygon of three or more points. Conferir then measures
        /// with Pegada.
        /// </summary>
        private static double[] CorteDe(Peca pc) {
            double[] best = null; double ba = -1;
            foreach (var f in pc.Folhas)
                if (f.Papel == "c") foreach (var s in f.Subs) if (s.Length >= 6) { double a = Math.Abs(Geo.Area(s)); if (a > ba) { ba = a; best = s; } }
            // Cleaned and centred like Pegada, so both share the frame used by Geo.Transformar in
            // Rodar and Conferir.
            return best == null ? null : Centrar(Limpar(best), pc);
        }

        // A pegada da peça — o contorno que o motor encaixa.
        private static double[] Pegada(Peca pc, bool soCorte) {
            // best is the largest qualifying subpath, and pts gathers the vertices of every
            // qualifying subpath for the hull fallback.
            double[] best = null; double ba = -1;
            var pts = new List<double[]>();
            foreach (var f in pc.Folhas) {
                // Guide layers are skipped entirely: they add no vertices and cannot become the
                // outline.
                if (f.Papel == "g") continue;   // guia não ocupa lugar
                foreach (var s in f.Subs) if (s.Length >= 6) {
                        double a = Math.Abs(Geo.Area(s));
                        // The area is computed before this test, but in cut-only mode non-cut
                        // subpaths contribute neither outline nor points.
                        if (soCorte && f.Papel != "c") continue;        // "só corte" = o que se CORTA
                        if (a > ba) { ba = a; best = s; }
                        for (int i = 0; i < s.Length; i += 2) pts.Add(new[] { s[i], s[i + 1] });
                    }
            }
            // a maior sub só serve de pegada se todos os pontos caem dentro dela (ou a 0,3 da borda);
            // senão, casca dos pontos; sem pontos, o retângulo da peça.
            bool cheio = best != null;
            // Checks at most about 4000 points: 10000 points gives a step of 2.
            int passo = Math.Max(1, pts.Count / 4000);
            for (int i = 0; cheio && i < pts.Count; i += passo)
                if (!Geo.Dentro(best, pts[i][0], pts[i][1]) && Geo.DistBorda(best, pts[i][0], pts[i][1]) > 0.3) cheio = false;
            // The rectangle fallback uses the 0..W, 0..H frame set in Montar, so Centrar places it
            // like any other outline.
            var f2 = cheio ? (double[])best.Clone() : pts.Count >= 3 ? Geo.Casca(pts) : new[] { 0.0, 0.0, pc.W, 0.0, pc.W, pc.H, 0.0, pc.H };
            f2 = Limpar(f2);
            // A null result is taken to mean the outline crosses itself; the hull of its own
            // vertices then stands in.
            var semX = Geo.SemCruzamentos(f2);
            if (semX == null) {   // o próprio contorno se cruza — usa a casca dele
                var pt2 = new List<double[]>();
                for (int i = 0; i < f2.Length; i += 2) pt2.Add(new[] { f2[i], f2[i + 1] });
                semX = pt2.Count >= 3 ? Limpar(Geo.Casca(pt2)) : f2;
            }
            f2 = semX;
            return Centrar(f2, pc);
        }

        /// <summary>
        /// Normalises an outline for the engine: simplified, one winding direction, no repeated or
        /// closing duplicate vertices.
        /// </summary>
        private static double[] Limpar(double[] f) {
            // A 0.02 tolerance, meant to sit well below any visible detail of the drawing.
            f = Geo.Simplificar(f, 0.02);                                       // 20 micra — muito antes de encostar no desenho
            // A negative signed area reverses the vertex order, so every outline leaving here has
            // positive area by Geo.Area's sign.
            if (Geo.Area(f) < 0) { var r = new double[f.Length]; int k = 0; for (int i = f.Length - 2; i >= 0; i -= 2) { r[k] = f[i]; r[k + 1] = f[i + 1]; k += 2; } f = r; }
            var o = new List<double>(); double px = double.NaN, py = double.NaN;
            for (int i = 0; i < f.Length; i += 2) {
                // Drops a vertex that repeats the previous one within 0.0001 on both axes.
                if (i == 0 || Math.Abs(f[i] - px) > 0.0001 || Math.Abs(f[i + 1] - py) > 0.0001) { o.Add(f[i]); o.Add(f[i + 1]); }
                px = f[i]; py = f[i + 1];
            }
            // fecha redundante (em cima do primeiro)
            if (o.Count > 6 && Math.Abs(o[0] - o[o.Count - 2]) < 0.0001 && Math.Abs(o[1] - o[o.Count - 1]) < 0.0001) o.RemoveRange(o.Count - 2, 2);
            // For example, a square given as five points with the last on the first comes out as
            // four points.
            return o.ToArray();
        }

        /// <summary>
        /// Moves the outline so the piece's box centre is the origin. With W=40 and H=20, (0,0)
        /// becomes (-20,-10); Retangulo below uses the same frame.
        /// </summary>
        private static double[] Centrar(double[] f, Peca pc) {
            var o = new double[f.Length];
            for (int i = 0; i < f.Length; i += 2) { o[i] = f[i] - pc.W / 2.0; o[i + 1] = f[i + 1] - pc.H / 2.0; }
            return o;
        }

        // Rotações permitidas, no formato do motor.
        private static string Giro(int g) {
            // Giro 0 allows no rotation, 1 allows a half turn, 2 allows right angles, and any
            // other value allows free rotation.
            if (g == 0) return "{\"mode\":\"discrete\",\"angles\":[0]}";
            if (g == 1) return "{\"mode\":\"discrete\",\"angles\":[0,180]}";
            if (g == 2) return "{\"mode\":\"stepped\",\"step\":90}";
            return "{\"mode\":\"continuous\"}";
        }

        /// <summary>
        /// Builds the engine request by hand. qtd must hold an entry for every id, or the lookup
        /// throws.
        /// </summary>
        private static string Instancia(List<Peca> P, List<int> ids, Dictionary<int, int> qtd, double S, Opcoes o) {
            var sb = new System.Text.StringBuilder("{\"name\":\"rastro\",\"items\":[");
            bool prim = true;
            foreach (var i in ids) {
                if (!prim) sb.Append(',');
                prim = false;
                // The piece's index in P becomes the item id, so placed_items in the reply map
                // straight back to P.
                sb.Append("{\"id\":" + i + ",\"demand\":" + qtd[i] + ",\"orientation\":{\"rotation\":" + Giro(o.Giro) + "},\"shape\":{\"type\":\"simple_polygon\",\"data\":[");
                var q = P[i].Pegada;
                for (int k = 0; k < q.Length; k += 2) { if (k > 0) sb.Append(','); sb.Append("[" + N(q[k]) + "," + N(q[k + 1]) + "]"); }
                sb.Append("]}}");
            }
            // The strip height is the usable sheet width. The minimum separation is Separacao plus
            // Folga, so it never falls below the gap added by Folga.
            sb.Append("],\"strip_height\":" + N(S) + ",\"min_item_separation\":" + N((Separacao(P, ids, o) + Folga)) + "}");
            return sb.ToString();
        }

        // A AABB da pegada já rotacionada.
        public static double[] CaixaGirada(Peca pc, double rot) { return Geo.Caixa(Geo.Transformar(pc.Pegada, rot, 0, 0)); }

        // ------------------------------------------------------------------------- o laço de cartelas
        public static Resultado Rodar(List<Peca> P, Opcoes o, ulong semente, CancellationToken parar, Action<double, double, string> progresso) {
            // Wall-clock start, used only for the Segundos figure of the result.
            var t0 = DateTime.Now;
            var res = new Resultado();

            // a MENOR dimensão é a largura útil
            var rolo = o.Rolo || o.W < o.H;
            // The side used as strip height: W when on a roll or when W<H, otherwise H, minus both
            // margins. For a 200x300 sheet with margin 5 this gives usar 190 and length 290.
            double usar = (rolo ? o.W : o.H) - 2 * o.Mg;
            // rolo = sem limite de comprimento
            double Lmax = o.Rolo ? double.MaxValue : (rolo ? o.H : o.W) - 2 * o.Mg;
            // Must hold before any packing; no more than 1 unit left between margins is reported
            // to the user.
            if (usar <= 1) throw new AvisoException("As margens são maiores que a cartela.");

            var rest = new List<int>(); var qtd = new Dictionary<int, int>();
            for (int i = 0; i < P.Count; i++) {
                // Pieces left out by the user or with no quantity are skipped silently, not
                // reported as out.
                if (!P[i].Incluir || P[i].Qtd <= 0) continue;
                bool conta = false;
                // Candidate angles mirror Giro: none, half turn, or the four right angles, also
                // used for free rotation. A piece fits if one box fits within 0.01.
                foreach (double g in o.Giro == 0 ? new double[] { 0 } : o.Giro == 1 ? new[] { 0.0, 180.0 } : new[] { 0.0, 90.0, 180.0, 270.0 }) {
                    var q = CaixaGirada(P[i], g);
                    if (q[3] - q[1] <= usar + 0.01 && q[2] - q[0] <= Lmax + 0.01) { conta = true; break; }
                }
                // With free rotation, a piece whose shorter box side fits the usable width also
                // counts, even if no right angle fits.
                if (o.Giro == 3 && !conta) { var q = CaixaGirada(P[i], 0); conta = Math.Min(q[2] - q[0], q[3] - q[1]) <= usar; }
                // Pieces that cannot fit at all go straight to Fora and are never sent to the
                // engine.
                if (!conta) { res.Fora.Add(i); continue; }
                rest.Add(i); qtd[i] = P[i].Qtd;
            }
            // Nothing to pack is an error shown to the user, not an empty result.
            if (rest.Count == 0) throw new AvisoException("Nenhuma peça cabe na cartela informada.");

            // One core is held back; the rest are split between parallel searches.
            int cpus = Math.Max(1, System.Environment.ProcessorCount - 1);
            int rodada = 0;
            double baseSeg = Math.Max(5, o.Segundos);
            // Each round fills one sheet with what is left. The loop also ends on cancel, or once
            // ++rodada passes 40.
            while (rest.Count > 0 && !parar.IsCancellationRequested && ++rodada <= 40) {
                // A 1ª cartela usa o tempo cheio; as seguintes (só o que sobrou) ficam com 1/3.
                double fatia = rodada == 1 ? baseSeg : Math.Max(5, baseSeg / 3.0);
                // The request holds only the remaining ids and their counts, so later rounds pack
                // only leftovers.
                string json = Instancia(P, rest, qtd, usar, o);
                Motor.Reiniciar();
                // Várias buscas em paralelo, cada uma com sua semente; fica a de melhor NOTA.
                int nt = Math.Max(1, Math.Min(4, cpus / 3));
                // For example, 16 cores leave 15, giving 4 searches of 3 threads each; 4 cores
                // leave 3, giving 1 search of 3 threads.
                int cpusBusca = Math.Max(1, cpus / nt);
                var txts = new string[nt]; var erros = new Exception[nt];
                int prontas = 0;
                var ths = new List<Thread>();
                for (int k = 0; k < nt; k++) {
                    int kk = k;
                    // The seed differs per round and per search, so parallel searches explore
                    // differently. A failure is stored, not thrown, and the counter is always
                    // raised, so the wait loop below ends.
                    var th = new Thread(() => { try { txts[kk] = Motor.Resolver(json, fatia, semente + (ulong)rodada * 7717 + (ulong)kk * 104729, cpusBusca); } catch (Exception ex) { erros[kk] = ex; } finally { Interlocked.Increment(ref prontas); } }) { IsBackground = true };
                    ths.Add(th); th.Start();
                }
                var tb = DateTime.Now;
                // Polls every 250 ms until every search thread has reported.
                while (Volatile.Read(ref prontas) < nt) {
                    Thread.Sleep(250);
                    // Cancellation is passed to the engine on every poll until all searches
                    // return.
                    if (parar.IsCancellationRequested) Motor.Parar();
                    double passou = (DateTime.Now - tb).TotalSeconds;
                    // Progress is elapsed time over the time slice, held at 0.99 until the round
                    // ends; from the second round on, a message names the sheet being filled.
                    if (progresso != null) progresso(Math.Min(0.99, passou / fatia), Motor.Melhor(), rodada <= 1 ? null : "Cartela " + (res.Cartelas.Count + 1) + ": encaixando o que sobrou…");
                }
                // The lowest score from NotaBusca wins; replies that fail to parse, carry "erro"
                // or lack "layout" are ignored.
                Dictionary<string, object> lhor = null; double bs = double.MaxValue;
                for (int k = 0; k < nt; k++) {
                    if (!(Json.Valor(txts[k] ?? "") is Dictionary<string, object> pp) || pp.ContainsKey("erro") || !pp.ContainsKey("layout")) continue;
                    double sSobra = NotaBusca(P, pp, Lmax, o.Rolo);
                    if (sSobra < bs) { bs = sSobra; lhor = pp; }
                }
                // With no usable reply, a thread exception comes first, then the engine's own
                // error text, then a generic message.
                if (lhor == null) {
                    var primeiroErro = erros.FirstOrDefault(x => x != null);
                    if (primeiroErro != null) throw primeiroErro;
                    var msgM = Json.Valor(txts.FirstOrDefault(x => x != null) ?? "") as Dictionary<string, object>;
                    if (msgM != null && msgM.ContainsKey("erro")) throw new Exception("Motor: " + msgM["erro"]);
                    throw new Exception("O motor não respondeu.");
                }

                // Casts assume the reply shape already checked in NotaBusca: layout.placed_items
                // as a list of objects with item_id and transformation.
                var objs = (object[])((Dictionary<string, object>)lhor["layout"])["placed_items"];
                var cartela = new Cartela();
                var sobra = new Dictionary<int, int>();
                foreach (Dictionary<string, object> pl in objs) {
                    int i = Convert.ToInt32(pl["item_id"]);
                    var tr = (Dictionary<string, object>)pl["transformation"];
                    double rot = Convert.ToDouble(tr["rotation"], CultureInfo.InvariantCulture);
                    var tv = (object[])tr["translation"];
                    double px = Convert.ToDouble(tv[0], CultureInfo.InvariantCulture), py = Convert.ToDouble(tv[1], CultureInfo.InvariantCulture);
                    // The box is treated as [minX, minY, maxX, maxY], with X along the sheet
                    // length; index 2 is the far end.
                    var bx = Geo.Caixa(Geo.Transformar(P[i].Pegada, rot, px, py));
                    // passou do comprimento da cartela — volta para a próxima
                    if (!o.Rolo && bx[2] > Lmax + Folga) { sobra.TryGetValue(i, out int ss); sobra[i] = ss + 1; continue; }

                    // Upright sheet: the engine's coordinates only shift by the margin.
                    if (!rolo) { cartela.Itens.Add(new Colocado { Pi = i, Rot = rot, X = px + o.Mg, Y = py + o.Mg }); continue; }
                    // cartela deitada: gira a peça 90 e troca os eixos
                    cartela.Itens.Add(new Colocado { Pi = i, Rot = rot + 90, X = usar + o.Mg - py, Y = px + o.Mg });
                }
                // A round that placed nothing would repeat forever, so its leftovers are marked
                // out and the loop stops.
                if (cartela.Itens.Count == 0) {
                    // nada coube — o que sobrou fica de fora
                    foreach (int i in sobra.Keys) res.Fora.Add(i);
                    break;
                }
                res.Cartelas.Add(cartela);
                // Only copies pushed past the sheet length carry over, with their counts, as the
                // next round's demand.
                rest = new List<int>(sobra.Keys); qtd = sobra;
            }
            // What is still waiting when PARAR or the 40-round cap ends the loop is reported as out.
            foreach (int i in rest) if (!res.Fora.Contains(i)) res.Fora.Add(i);
            // rodada reaches 41 when the cap ends the loop, hence the Min.
            res.Rodadas = Math.Min(rodada, 40); res.Segundos = (DateTime.Now - t0).TotalSeconds;
            Layout(P, res, o);
            if (o.Conferir) Conferir(P, res, o);
            return res;
        }

        // Nota de uma busca: peça fora pesa muito; depois, o comprimento usado. Menor é melhor.
        private static double NotaBusca(List<Peca> P, Dictionary<string, object> gj, double Lmax, bool rolo) {
            // Reads placed items the same way Rodar does, so both judge a reply by the same boxes.
            var objs = (object[])((Dictionary<string, object>)gj["layout"])["placed_items"];
            int fora = 0; double comp = 0;
            foreach (Dictionary<string, object> pl in objs) {
                int i = Convert.ToInt32(pl["item_id"]);
                var tr = (Dictionary<string, object>)pl["transformation"];
                double rot = Convert.ToDouble(tr["rotation"], CultureInfo.InvariantCulture);
                var tv = (object[])tr["translation"];
                double px = Convert.ToDouble(tv[0], CultureInfo.InvariantCulture), py = Convert.ToDouble(tv[1], CultureInfo.InvariantCulture);
                var b = Geo.Caixa(Geo.Transformar(P[i].Pegada, rot, px, py));
                // On a roll there is no length limit, so nothing counts as out.
                if (!rolo && b[2] > Lmax + Folga) fora++;
                comp = Math.Max(comp, b[2]);
            }
            // Each piece out weighs a million units, so any reply with fewer pieces out wins; for
            // example 900 with none out beats 1000250 with one out, and length only breaks ties.
            return fora * 1000000.0 + comp;
        }

        // ------------------------------------------------- tamanho de cada cartela e aproveitamento
        public static void Layout(List<Peca> P, Resultado r, Opcoes o) {
            // White margin of 6 added around the printed region on every side.
            double pr = 6;                           // papel realmente branco na borda
            double usado = 0;
            double area = 0;
            foreach (var c in r.Cartelas) {
                double mx = double.MaxValue, my = double.MaxValue, Mx = double.MinValue, My = double.MinValue;
                foreach (var it in c.Itens) {
                    var pc = P[it.Pi];
                    // Sheet size follows the full drawing footprint, not Pegada; the rectangle
                    // stands in when Tudo was never prepared.
                    var b = Geo.Caixa(Geo.Transformar(pc.Tudo ?? Retangulo(pc), it.Rot, it.X, it.Y));
                    mx = Math.Min(mx, b[0]); my = Math.Min(my, b[1]); Mx = Math.Max(Mx, b[2]); My = Math.Max(My, b[3]);
                    // usado and area add up across all sheets, so Util is one figure for the whole
                    // result.
                    usado += pc.AreaPoly;
                }
                // The box origin minus the margin; Dx and Dy use it to move the items into the
                // printed region.
                double bx = mx - o.Mg, by = my - o.Mg;
                // The printed region is the items' box plus a margin on each side.
                c.Rw = Mx - mx + 2 * o.Mg; c.Rh = My - my + 2 * o.Mg;
                if (!o.Rolo) c.Rw = Math.Max(c.Rw, 0);
                // The page adds the white border pr on both sides.
                c.Pw = c.Rw + 2 * pr;
                // With Sep the page holds the region twice plus a 40-unit gap, for example Rh 100
                // gives 2*(100+12)+40 = 264.
                c.Ph = o.Sep ? 2 * (c.Rh + 2 * pr) + 40 : c.Rh + 2 * pr;
                double iy = c.Ph - pr - c.Rh;
                double cy = pr;
                // The items are drawn in the region at Ix,Iy; Cx,Cy is the second region when Sep
                // is set, and Cdy is the vertical shift between the two.
                c.Ix = pr; c.Iy = iy; c.Cx = pr; c.Cy = cy; c.Dx = pr - bx; c.Dy = iy - by; c.Cdy = cy - iy;
                area += c.Rw * c.Rh;
            }
            // For example, 5000 units of polygon area over one 100x80 region gives 62.5%; no
            // sheets gives 0.
            r.Util = area > 0 ? usado * 100.0 / area : 0;
        }
        /// <summary>
        /// The piece box centred on the origin, in the same frame as Centrar.
        /// </summary>
        public static double[] Retangulo(Peca pc) { double hw = pc.W / 2.0, hh = pc.H / 2.0; return new[] { -hw, -hh, hw, -hh, hw, hh, -hw, hh }; }

        // Pares de peças mais perto que metade da separação, encostados, ou abaixo da sangria.
        public static void Conferir(List<Peca> P, Resultado r, Opcoes o) {
            // DistMin stays at double.MaxValue if no pair passes the box pre-check.
            r.Pertos.Clear(); r.DistMin = double.MaxValue;
            // The user separation is floored at zero.
            double f = Math.Max(0, o.Sp);
            // Pairs closer than half the user separation are flagged.
            double piso = f * 0.5;
            // mede pelo corte da peça; sem corte, pela pegada
            for (int k = 0; k < r.Cartelas.Count; k++) {
                var its = r.Cartelas[k].Itens;
                // Outlines are placed with each item's sheet rotation and position, in the same
                // frame as Rodar's output.
                var c = its.Select(it => Geo.Transformar(P[it.Pi].Corte ?? P[it.Pi].Pegada, it.Rot, it.X, it.Y)).ToList();
                var b = c.Select(Geo.Caixa).ToList();
                for (int i = 0; i < c.Count; i++)
                    for (int j = i + 1; j < c.Count; j++) {
                        // caixas distantes estão folgadas
                        double prox = Math.Max(o.Sp, 15) + 1;
                        // Pairs whose boxes are farther apart than the larger of separation and
                        // 15, plus 1, skip the exact distance.
                        if (b[i][0] > b[j][2] + prox || b[j][0] > b[i][2] + prox || b[i][1] > b[j][3] + prox || b[j][1] > b[i][3] + prox) continue;
                        double d = Geo.Distancia(c[i], c[j]);
                        r.DistMin = Math.Min(r.DistMin, d);
                        // With bleed underneath, the larger bleed of the pair, less 0.1 of slack,
                        // is also a minimum; otherwise this test never fires.
                        double segPar = o.SangriaPorBaixo ? Math.Max(P[its[i].Pi].Sangria, P[its[j].Pi].Sangria) - 0.1 : 0;
                        // Records the sheet index and the two item indices within that sheet's
                        // Itens.
                        if (d < piso || d <= 1e-6 || d < segPar) r.Pertos.Add(new[] { k, i, j });
                    }
            }
        }

        // --------------------------------------------------------- melhor para comparar faixas
        // Melhor para comparar faixas: menos cartela (cada uma é papel inteiro), menos fora.
        // Aproveitamento é só desempate.
        public static bool Melhor(Resultado a, Resultado b) {
            // With no previous result, any result b counts as better.
            if (a == null) return true;
            // Each piece out weighs as much as ten sheets. For example, 3 sheets with none out
            // scores 3, and 2 sheets with one out scores 12.
            int ca = a.Cartelas.Count + (a.Fora.Count * 10), cb = b.Cartelas.Count + (b.Fora.Count * 10);
            // Fewer points wins; on a tie, the higher usage wins.
            return cb != ca ? cb < ca : b.Util > a.Util;
        }
    }
}
