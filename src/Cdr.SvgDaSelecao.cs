/*
 * Turns a selection's paths into shape records or into an SVG file sized in millimetres. Both
 * outputs take their paths and bounds from Caminhos and write point data through the same command
 * walk: C takes three points, Z takes none, and every other command takes one. The SVG writer
 * moves each point to the bounds' left edge, flips Y against the top bound, and multiplies by one
 * scale. It also emits gradient and clip definitions before the paths that point to them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BriveVo
{
    internal static partial class Cdr
    {
        // folhas da árvore (grupos abertos) com o dono do recorte (PowerClip) de cada uma.
        private static void FolhasComRecorte(dynamic s, dynamic dono, List<KeyValuePair<dynamic, dynamic>> l)
        {
            try
            {
                if ((int)s.Type == 7)
                {
                    // Children are visited from last index to first, and they keep the current
                    // clip owner.
                    for (int i = s.Shapes.Count; i >= 1; i--) FolhasComRecorte(Item(s.Shapes, i), dono, l);
                }
                else l.Add(new KeyValuePair<dynamic, dynamic>(s, dono));
                // A shape carrying a PowerClip also has its clip contents collected, with the
                // shape itself as their owner; any exception drops the rest of that shape's
                // branch.
                if (TemPC(s))
                {
                    for (int i = s.PowerClip.Shapes.Count; i >= 1; i--) FolhasComRecorte(Item(s.PowerClip.Shapes, i), s, l);
                }
            }
            catch { }
        }
        internal static List<Svg.Forma> FormasDoc(List<object> sel)
        {
            var inv = CultureInfo.InvariantCulture;
            double x0, y0, x1, y1; Func<double, string> N = v => v.ToString("0.####", inv);
            var o = new List<Svg.Forma>();
            foreach (var pa in Caminhos(sel, null, out x0, out y0, out x1, out y1))
                o.Add(new Svg.Forma { Dados = Dados(pa, N, (x, y) => new double[] { x, y }), Fill = pa.Fill, Stroke = pa.Stroke, Traco = pa.Traco, EvenOdd = true, CmykFill = pa.CmykF, CmykStroke = pa.CmykS, G = pa.G, Paradas = pa.Paradas });
            return o;
        }
        private static string Dados(Caminho p, Func<double, string> N, Func<double, double, double[]> m)
        {
            // k walks Pts across all commands; for example, M, L, Z with points (0,0) and (10,5)
            // gives "M0,0 L10,5 Z".
            var d = new StringBuilder(); int k = 0;
            foreach (var c in p.Cmd) { d.Append(c); int n = c == "C" ? 3 : c == "Z" ? 0 : 1;
                for (int j = 0; j < n; j++, k++) { var A = m(p.Pts[k][0], p.Pts[k][1]); d.Append(N(A[0])).Append(',').Append(N(A[1])).Append(j < n - 1 ? " " : ""); }
                d.Append(' '); }
            return d.ToString().Trim();
        }
        // Grava o .svg da seleção/página — para virar sticker (arrastar do navegador pra mesa).
        // Escala: se escalaFixa>0 usa ela (px do SVG por unidade do documento); senão enquadra o lado maior em "lado" mm.
        public static bool SvgDaSelecao(List<object> sel, string arq, double lado, string cor = null, double escalaFixa = 0.0)
        {
            double x0, y0, x1, y1;
            var ps = Caminhos(sel, cor, out x0, out y0, out x1, out y1);
            if (ps.Count == 0 || x1 <= x0 || y1 <= y0) return false;
            // Example: lado 50 and bounds 200 by 100 give k 0.25, so W is 50 and H is 25.
            double k = escalaFixa > 0 ? escalaFixa : (lado / Math.Max(x1 - x0, y1 - y0));
            double W = (x1 - x0) * k, H = (y1 - y0) * k;
            var inv = CultureInfo.InvariantCulture; Func<double, string> S = v => Math.Round(v, 3).ToString("0.###", inv);
            var sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<!-- BriveVo - Logo MX (lado maior = " + S(lado) + " mm) -->\n");
            sb.Append("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"" + S(W) + "mm\" height=\"" + S(H) + "mm\" viewBox=\"0 0 " + S(W) + " " + S(H) + "\" style=\"fill-rule:evenodd; clip-rule:evenodd\">\n<g>\n");
            int idg = 0; var df = new StringBuilder();
            foreach (var p in ps) if (p.G != null && p.Paradas != null)
            {
                // Paths with a gradient have their own Fill replaced by a reference to that
                // gradient.
                p.Fill = "url(#g" + idg + ")";
                df.Append("<linearGradient id=\"g" + idg + "\" gradientUnits=\"userSpaceOnUse\" x1=\"" + S((p.G[0] - x0) * k) + "\" y1=\"" + S((y1 - p.G[1]) * k) + "\" x2=\"" + S((p.G[2] - x0) * k) + "\" y2=\"" + S((y1 - p.G[3]) * k) + "\">");
                foreach (var st in p.Paradas) df.Append("<stop offset=\"" + S(st.Key) + "\" stop-color=\"" + st.Value + "\"/>");
                df.Append("</linearGradient>"); idg++;
            }
            var cl = new Dictionary<Caminho, string>();
            // Each distinct Recorte is written once, and paths sharing it reuse its id.
            foreach (var p in ps) { if (p.Recorte == null || cl.ContainsKey(p.Recorte)) continue; string id = "r" + cl.Count; cl[p.Recorte] = id;
                // The comma is swapped for a space to match the path data format, and idg is
                // raised here only so that the defs check below also counts clips.
                df.Append("<clipPath id=\"" + id + "\"><path clip-rule=\"evenodd\" d=\"" + Dados(p.Recorte, S, (x, y) => new double[] { (x - x0) * k, (y1 - y) * k }).Replace(',', ' ') + "\"/></clipPath>"); idg++; }
            if (idg > 0) sb.Append("<defs>" + df + "</defs>\n");
            foreach (var pa in ps)
            {
                var d = new StringBuilder(); int q = 0;
                foreach (var c in pa.Cmd)
                {
                    // No separator follows a command's last point, so the next letter follows
                    // directly, as in "M0 25L2.5 23.75Z".
                    d.Append(c); int n = c == "C" ? 3 : c == "Z" ? 0 : 1;
                    for (int i = 0; i < n; i++, q++)
                    {
                        var P = pa.Pts[q];
                        // translada pra origem do objeto e inverte o Y
                        d.Append(S((P[0] - x0) * k)).Append(' ').Append(S((y1 - P[1]) * k)).Append(i < n - 1 ? " " : "");
                    }
                }
                // Stroke width is scaled with k but kept at least 0.01 so that thin lines stay
                // visible.
                sb.Append(" <path d=\"" + d + "\" fill=\"" + (pa.Fill ?? "none") + "\"" + (pa.Recorte != null ? " clip-path=\"url(#" + cl[pa.Recorte] + ")\"" : "") + (pa.CmykF != null ? " data-cmyk=\"" + pa.CmykF + "\"" : "") + (pa.Stroke != null ? " stroke=\"" + pa.Stroke + "\" stroke-width=\"" + S(Math.Max(0.01, pa.Traco * k)) + "\"" : "") + (pa.Stroke != null && pa.CmykS != null ? " data-cmyk-stroke=\"" + pa.CmykS + "\"" : "") + "/>\n");
            }
            sb.Append("</g>\n</svg>\n");
            // The file is written as UTF-8 without a byte order mark, replacing any existing file.
            File.WriteAllText(arq, sb.ToString(), new UTF8Encoding(false));
            return true;
        }
    }
}
