/*
 * Fits artwork drawn for one region onto another region: point lists are taken from both boundary
 * sets, a per-axis scale and translation is seeded from their bounding boxes, then refined by
 * repeated two-way nearest-point matching and a trimmed least-squares fit on each axis. The fitted
 * map, changed by a percentage scale and offsets about the destination box center, is returned
 * through mapa and applied to every art object. Each object is marked in logos (which must be at
 * least as long as arte) and then scaled uniformly or stretched per axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    internal sealed partial class ReplicaFit : Ferramenta
    {
        // Encaixa a arte de um território em outro com escala e deslocamento por eixo.
        private bool AjustarConjunto(List<object> bO, List<object> bD, List<object> arte,
            bool[] logos, double esc, double offX, double offY, bool espelhar,
            out Func<double, double, double[]> mapa)
        {
            mapa = null;
            var pO = PontosContorno(bO, 240);
            var pD = PontosContorno(bD, 240);
            // With fewer than 20 points on either side nothing is moved and mapa stays null.
            if (pO.Count < 20 || pD.Count < 20) return false;

            Uniao(bO, out double oL, out double oT, out double oR, out double oB);
            Uniao(bD, out double dL, out double dT, out double dR, out double dB);
            double m = espelhar ? -1 : 1;
            // The seed maps box onto box; when mirroring, sx is negative so the origin's left edge
            // lands on the destination's right edge, e.g. widths 10 and 20 give sx = -2.
            double sx = m * (dR - dL) / (oR - oL), sy = (dB - dT) / (oB - oT);
            double tx = (dL + dR) / 2 - sx * (oL + oR) / 2, ty = (dT + dB) / 2 - sy * (oT + oB) / 2;

            // rodadas de ajuste descartando os 15% de pares mais distantes
            for (int it = 0; it < 30; it++)
            {
                var pares = new List<double[]>();
                var resid = new List<double>();
                foreach (var a in pO)
                {
                    double pxd = sx * a[0] + tx, pyd = sy * a[1] + ty;
                    int mi = 0; double md = double.MaxValue;
                    for (int i = 0; i < pD.Count; i++)
                    {
                        double d2 = (pD[i][0] - pxd) * (pD[i][0] - pxd) + (pD[i][1] - pyd) * (pD[i][1] - pyd);
                        if (d2 < md) { md = d2; mi = i; }
                    }
                    pares.Add(new[] { a[0], a[1], pD[mi][0], pD[mi][1] }); resid.Add(md);
                }
                // Matching runs in both directions so that destination points with no near origin
                // point also pull the fit; each pair stores the origin point, then the destination
                // point, and the residual is a squared distance.
                foreach (var a in pD)
                {
                    int mi = 0; double md = double.MaxValue;
                    for (int i = 0; i < pO.Count; i++)
                    {
                        double pxd = sx * pO[i][0] + tx, pyd = sy * pO[i][1] + ty;
                        double d2 = (a[0] - pxd) * (a[0] - pxd) + (a[1] - pyd) * (a[1] - pyd);
                        if (d2 < md) { md = d2; mi = i; }
                    }
                    pares.Add(new[] { pO[mi][0], pO[mi][1], a[0], a[1] }); resid.Add(md);
                }
                // The threshold is the 85th percentile residual, e.g. 480 residuals give sorted
                // index 408; only pairs strictly above it are dropped.
                double limite = resid.OrderBy(r => r).ElementAt((int)(resid.Count * 0.85));
                double saa = 0, sab = 0, sap = 0, saq = 0, sbb = 0, sbc = 0, sbp = 0, sbq = 0; int n = 0;
                foreach (var (p, r) in pares.Zip(resid, (p, r) => (p, r)))
                {
                    if (r > limite) continue;
                    saa += p[0] * p[0]; sab += p[0] * p[2]; sap += p[0]; saq += p[2];
                    sbb += p[1] * p[1]; sbc += p[1] * p[3]; sbp += p[1]; sbq += p[3]; n++;
                }
                if (n < 10) break;
                // x and y are fitted independently as one-dimensional regressions dest = s * orig
                // + t over the kept pairs.
                double det = n * saa - sap * sap, det2 = n * sbb - sbp * sbp;
                if (Math.Abs(det) < 1e-9 || Math.Abs(det2) < 1e-9) break;
                double sxn = (n * sab - sap * saq) / det, syn = (n * sbc - sbp * sbq) / det2;
                // An estimate whose x scale has the wrong sign for the mirroring, whose y scale is
                // not positive, or whose axis ratio exceeds 2.5 is rejected and the previous one
                // is kept.
                if (sxn * m <= 0 || syn <= 0 || Math.Abs(sxn) / syn > 2.5 || syn / Math.Abs(sxn) > 2.5) break;
                double txn = (saq - sxn * sap) / n, tyn = (sbq - syn * sbp) / n;
                bool conv = Math.Abs(sxn - sx) < 1e-5 && Math.Abs(syn - sy) < 1e-5 &&
                            Math.Abs(txn - tx) < 1e-3 && Math.Abs(tyn - ty) < 1e-3;
                sx = sxn; sy = syn; tx = txn; ty = tyn;
                if (conv) break;
            }
            Log.Info($"replica: escala {sx:0.###} x {sy:0.###}");

            // esc is a percentage about the destination center: with esc 50, a point fitted 10
            // units right of cx ends 5 units right, then offX is added.
            double k = esc / 100.0;
            double cx = (dL + dR) / 2, cy = (dT + dB) / 2;
            Func<double, double, double[]> aplicar = (x, y) => new[]
            {
                cx + (sx * x + tx - cx) * k + offX,
                cy + (sy * y + ty - cy) * k + offY
            };
            mapa = aplicar;

            // Mean box area per origin object; art boxes under 6% of it count as logos.
            double areaO = (oR - oL) * (oB - oT) / Math.Max(1, bO.Count);

            // cada objeto é logo se tem texto, é do tipo 5 ou é pequeno; depois é escalado e movido
            double px = 0, py = 0, aw = 0, ah = 0;
            for (int i = 0; i < arte.Count; i++)
            {
                dynamic o = arte[i];
                Cdr.Caixa(o, out px, out py, out aw, out ah);
                int tipo = (int)o.Type;
                bool tem = TemTexto(o) || tipo == 5 || aw * ah < 0.06 * areaO;
                logos[i] = tem;
                // The target center is taken before stretching, so the object keeps its mapped
                // position.
                var sv = aplicar(px + aw / 2, py + ah / 2);
                if (tem)
                {
                    double ls = TamanhoLogo(sx, sy) * k;
                    if (Math.Abs(ls - 1.0) > 1e-6) o.Stretch(ls, ls, true);
                }
                else
                {
                    // a escala usa o módulo de sx; o espelhamento vem do Flip
                    o.Stretch(Math.Abs(sx) * k, sy * k, true);
                    if (espelhar) o.Flip(1);
                }
                // Measured again after the stretch or flip so the move puts the new center exactly
                // on sv.
                Cdr.Caixa(o, out px, out py, out aw, out ah);
                o.Move(sv[0] - (px + aw / 2), sv[1] - (py + ah / 2));
            }
            // An early break still succeeds, using the last accepted estimate.
            return true;
        }
    }
}
