using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BriveVo {
    /// <summary>
    /// Escreve as formas SVG no Coreldraw como curvas nativas criadas no lyr recebido.
    /// Cores CMYK do SVG quando presentes, senão RGB; degradês via Degrade.
    /// Optimization fica ligado durante o desenho e é restaurado ao fim.
    /// </summary>
    static partial class Cdr {
        public static object DesenharFormas(dynamic lyr, IEnumerable<Svg.Forma> formas, Func<double,double,double[]> pre, Func<double,double,double[]> def, double tol, double escTraco) {
            // pre = mapeamento bruto (mm→Corel); def = mapeamento opcional aplicado por ponto;
            // tol = passo máximo da subdivisão em unidades Corel (só quando há def).
            var num = new Regex(@"([MLCZ])([^MLCZ]*)");
            Func<double[],double[]> F = delegate(double[] p) { return def == null ? p : def(p[0], p[1]); };
            dynamic cdr = App, cont = cdr.CreateShapeRange();
            bool opc = false;
            // Optimization is switched on only if it was off. opc makes the finally block undo
            // only that change.
            try { if (!(bool)cdr.Optimization) { cdr.Optimization = true; opc = true; } } catch {}
            try {
            foreach (Svg.Forma f in formas) {
                dynamic h = null;
                try { h = cdr.ActiveDocument.CreateCurve(); }
                catch { h = cdr.CreateCurve(cdr.ActiveDocument); }   // alternativa pela aplicação
                dynamic sp = null;
                int segs = 0;
                double[] cur = null, start = null;
                Action<double[]> aLinha = delegate(double[] q) {
                    // 1 segmento quando def é null.
                    int nst = 1;
                    if (def != null && tol > 0) {
                        double dq = Math.Sqrt((q[0]-cur[0])*(q[0]-cur[0]) + (q[1]-cur[1])*(q[1]-cur[1]));
                        // Step count is ceil(length / tol), clamped to 1..400. A length of 10 with
                        // tol 0.5 gives 20 steps, and a length of 5000 with tol 1 is capped at
                        // 400.
                        nst = Math.Max(1, Math.Min(400, (int)Math.Ceiling(dq / tol)));
                    }
                    // Subdivide também a reta: def não é linear, então cada subsegmento é mapeado por F.
                    for (int k2 = 1; k2 <= nst; k2++) {
                        double[] v2 = F(new double[]{ cur[0] + (q[0]-cur[0])*k2/nst, cur[1] + (q[1]-cur[1])*k2/nst });
                        sp.AppendLineSegment(v2[0], v2[1]); segs++;
                    }
                    cur = q;
                };
                // Curva: subdivisão recursiva ao meio (até 9 níveis) enquanto o polígono de controle exceder tol.
                Action<double[][], int> curva = null;
                curva = delegate(double[][] P, int nv) {
                    // The depth cap of 9 limits one cubic to at most 2^9 = 512 appended pieces.
                    if (def != null && tol > 0 && nv < 9) {
                        // mede o comprimento do polígono de controle em unidades Corel
                        double mC = 0;
                        // The control polygon is never shorter than the curve, so once it is
                        // within tol the piece is short enough.
                        for (int i = 0; i < 3; i++) mC += Math.Sqrt((P[i+1][0]-P[i][0])*(P[i+1][0]-P[i][0]) + (P[i+1][1]-P[i][1])*(P[i+1][1]-P[i][1]));
                        if (mC > tol) {
                            Func<double[],double[],double[]> mid = delegate(double[] u, double[] v) { return new double[]{ (u[0]+v[0])/2, (u[1]+v[1])/2 }; };
                            double[] p01 = mid(P[0], P[1]);
                            double[] p12 = mid(P[1], P[2]);
                            double[] p23 = mid(P[2], P[3]);
                            double[] p012 = mid(p01, p12);
                            double[] p123 = mid(p12, p23);
                            double[] p0123 = mid(p012, p123);
                            curva(new double[][]{ P[0], p01, p012, p0123 }, nv + 1);
                            curva(new double[][]{ p0123, p123, p23, P[3] }, nv + 1);
                            return;
                        }
                    }
                    // fundo: anexa a cúbica com os pontos de controle mapeados
                    double[] qa = F(P[1]), qb = F(P[2]), qc = F(P[3]);
                    // The end point comes first, then the two control points. The start point is
                    // the subpath's current position.
                    sp.AppendCurveSegment2(qc[0], qc[1], qa[0], qa[1], qb[0], qb[1]);
                    segs++;
                };
                foreach (Match m in num.Matches(f.Dados)) {
                    List<double> a = Svg.Nums(m.Groups[2].Value);
                    string c = m.Groups[1].Value;
                    // A move with fewer than two numbers is skipped, and L, C and Z before any M
                    // are ignored because sp is still null.
                    if (c == "M") { if (a.Count < 2) continue; cur = pre(a[0], a[1]); start = cur;
                        double[] mq = F(cur); sp = h.CreateSubPath(mq[0], mq[1]);   // abre um subpath
                    } else if (c == "L") { if (sp != null && a.Count >= 2) aLinha(pre(a[0], a[1]));
                    } else if (c == "C") { if (sp != null && a.Count >= 6) { double[][] P = new double[][]{ cur, pre(a[0], a[1]), pre(a[2], a[3]), pre(a[4], a[5]) };
                        curva(P, 0); cur = P[3]; }
                    } else if (c == "Z") { if (sp != null) { if (def != null && start != null && cur != null && (Math.Abs(cur[0]-start[0])+Math.Abs(cur[1]-start[1])) > 1e-9) { aLinha(start); }   // fecha com reta até o início
                        // Later L or C commands continue from the subpath start.
                        try { sp.Closed = true; } catch {}; cur = start; }
                    }
                }
                // A path that produced no segments is never placed on lyr.
                if (segs == 0) continue;   // sem segmentos, nada a escrever
                dynamic g = lyr.CreateCurve(h);
                try {
                    int[] cc = CmykDe(f.CmykFill);
                    bool deg = f.G != null && f.Paradas != null && f.Paradas.Count >= 2;
                    // If Degrade fails or returns false, a uniform fill is used instead.
                    if (!(deg && Degrade(g, f, pre, F))) {
                        // A CMYK fill is applied only when Fill is also set. Otherwise the shape
                        // gets no fill.
                        if (cc != null && !string.IsNullOrEmpty(f.Fill)) g.Fill.UniformColor.CMYKAssign(cc[0], cc[1], cc[2], cc[3]);
                        else if (!string.IsNullOrEmpty(f.Fill)) { int rr, gg, bb; Rgb(f.Fill, out rr, out gg, out bb); g.Fill.UniformColor.RGBAssign(rr, gg, bb); }
                        else g.Fill.ApplyNoFill();
                    }
                } catch {}
                try {
                    if (!string.IsNullOrEmpty(f.Stroke)) {
                        int sr, sgg, sb2;
                        Rgb(f.Stroke, out sr, out sgg, out sb2);
                        // Outline width is never below 0.05.
                        g.Outline.Width = Math.Max(0.05, f.Traco * escTraco);
                        int[] csc = CmykDe(f.CmykStroke);
                        if (csc != null) g.Outline.Color.CMYKAssign(csc[0], csc[1], csc[2], csc[3]); else g.Outline.Color.RGBAssign(sr, sgg, sb2);
                        try { g.Outline.ScaleWithShape = true; } catch {}
                    } else { g.Outline.SetNoOutline(); }
                } catch {}
                cont.Add(g);
            }
            } finally {   // restaura o Optimization do usuário
                if (opc) { try { cdr.Optimization = false; } catch {} try { cdr.ActiveWindow.Refresh(); } catch {} }
            }
            // Returns null for no shapes, the single shape for one, and a group for several.
            return (int)cont.Count == 0 ? null : ((int)cont.Count <= 1 ? (object)Item(cont, 1) : (object)cont.Group());
        }
    }
}
