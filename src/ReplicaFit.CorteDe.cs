/*
 * Finds the cut-line shape for a base shape among the leaf shapes collected from the ids that
 * Achar returns for the list. Each candidate must be closed, unfilled, have outline type 1 and not
 * be the base itself, and it is ranked first by kind and then by how closely its area matches the
 * base's area.
 */
using System;
using System.Collections.Generic;

namespace BriveVo
{
    internal sealed partial class ReplicaFit : Ferramenta
    {
        private static dynamic CorteDe(dynamic bse, List<int> lista)
        {
            var planos = new List<dynamic>();
            foreach (var id in Achar(lista)) Cdr.Folhas(id, planos);
            Cdr.Caixa(bse, out double bx, out double by, out double bw, out double bh);
            dynamic melhor = null;
            int melhorFo = 0;
            double melhorConf = double.MaxValue;
            foreach (var a in planos)
            {
                // Any exception while reading a candidate silently skips it.
                try
                {
                    if ((int)a.StaticID == (int)bse.StaticID || !SemFundo(a) || !Cdr.Fechada(a)) continue;
                    if ((int)a.Outline.Type != 1) continue;
                    string nmA = (string)a.Name ?? "";
                    if (nmA == "Sangria") continue;
                    dynamic cor = Analise.ChaveCor(a.Outline.Color, out int[] rgb, out string na);
                    // A cut-style name scores 2 and a magenta outline scores 1, so a named
                    // candidate beats a magenta one.
                    int fo = (nmA == "Linha de Corte" || Analise.NomeEhCorte(nmA) || Analise.NomeEhCorte(na)) ? 2 : (Analise.Magenta(cor) ? 1 : 0);
                    if (fo == 0) continue;
                    Cdr.Caixa(a, out double ax, out double ay, out double aw, out double ah);
                    double cx = ax + aw / 2d, cy = ay + ah / 2d;
                    if (cx < bx || cx > bx + bw || cy < by || cy > by + bh) continue;
                    double razao = (aw * ah) / Math.Max(1e-6, bw * bh);
                    if (razao < 0.6 || razao > 1.4) continue;   // só sobrepõe a peça real da lista
                    // The log makes ratios symmetric: 0.8 and 1.25 both give about 0.223.
                    double conf = Math.Abs(Math.Log(razao));
                    // Equal scores and equal closeness keep the earlier candidate.
                    if (fo > melhorFo || (fo == melhorFo && conf < melhorConf)) { melhor = a; melhorFo = fo; melhorConf = conf; }
                }
                catch { }
            }
            // Returns null when no candidate qualifies.
            return melhor;
        }
    }
}
