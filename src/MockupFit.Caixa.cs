/*
 * Computes a bounding box for SVG path shapes by scanning their M, L and C commands and sampling
 * cubic curves. It also recursively converts text shapes to curves, both inside groups and inside
 * PowerClip contents.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BriveVo
{
    internal sealed partial class MockupFit : Ferramenta
    {
        /// <summary>
        /// Returns {x0, y0, x1, y1}, or null when the list is empty, no point was found, or the
        /// width or height is zero.
        /// </summary>
        private static double[] Caixa(List<Svg.Forma> formas)
        {
            if (formas.Count == 0) return null;
            var tok = new Regex(@"([MLCZ])([^MLCZ]*)");
            double x0 = 1e30, y0 = 1e30, x1 = -1e30, y1 = -1e30;
            // (cx, cy) carries the current point, which is the start of the next C segment.
            double cx = 0, cy = 0; bool tem = false;
            Action<double, double> P = (x, y) => { x0 = Math.Min(x0, x); y0 = Math.Min(y0, y); x1 = Math.Max(x1, x); y1 = Math.Max(y1, y); tem = true; };
            foreach (var f in formas)
            {
                foreach (Match m in tok.Matches(f.Dados))
                {
                    var n = Svg.Nums(m.Groups[2].Value);
                    switch (m.Groups[1].Value)
                    {
                        case "M": case "L":
                            if (n.Count < 2) break;
                            cx = n[0]; cy = n[1]; P(cx, cy); break;
                        case "C":
                            // Commands with too few numbers are ignored without moving the current
                            // point.
                            if (n.Count < 6) break;
                            // amostra a curva (o suficiente para o enquadramento)
                            for (double t = 0.0625; t <= 1.0001; t += 0.0625)
                            {
                                // Bernstein weights, with 16 samples from t = 1/16 to 1. At t = 1,
                                // d = 1 and the other weights are 0, so the endpoint is included.
                                double mt = 1 - t, a = mt * mt * mt, b = 3 * mt * mt * t, c2 = 3 * mt * t * t, d = t * t * t;
                                P(a * cx + b * n[0] + c2 * n[2] + d * n[4], a * cy + b * n[1] + c2 * n[3] + d * n[5]);
                            }
                            cx = n[4]; cy = n[5];
                            break;
                    }
                }
            }
            // A flat box, such as one made by a single horizontal line, also yields null.
            return tem && x1 > x0 && y1 > y0 ? new[] { x0, y0, x1, y1 } : null;
        }

        // Desce dentro de grupos e PowerClips convertendo os textos em curvas.
        private static void TextosEmCurvas(dynamic s)
        {
            // Any exception stops work on this shape and its remaining children, but does not
            // propagate.
            try
            {
                int tipo = s.Type;
                if (tipo == 6 /* texto */) { s.ConvertToCurves(); return; }
                if (tipo == 7 /* grupo */)
                {
                    foreach (dynamic sub in s.Shapes) TextosEmCurvas(sub);
                }
                // This check runs after the group check, so a group that also has a PowerClip gets
                // both traversals.
                if (Cdr.TemPC(s))
                {
                    foreach (dynamic sub in s.PowerClip.Shapes) TextosEmCurvas(sub);
                }
            }
            catch { }
        }
    }
}
