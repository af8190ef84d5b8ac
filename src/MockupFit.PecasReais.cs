using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
 
namespace BriveVo
{
    // AJUSTE NO MOCKUP FIDELIDADE.
    // Pegas (cxa/cyb/cza) que coincidem com uma peca (cel_atr.cpe) ~ cores da peca.
    // Sobras (cdr) AS FIGURAS EM GERAL reconstituem a PLACA (peca inteira run.plc) ~ $AAscii, sem chapa ref.
    // Relacao chapa<->placa = mapeamento dos auxiliares cpl_* (centroide).
    // Tudo em mundo-chao, 2D vista de cima. CAD aberto: desenha as linhas (nao so pinta).
    internal sealed partial class MockupFit : Ferramenta
    {
        // pecas reais do cel_atr.cpe contidas na pega
        private static List<object> PecasReais(List<int> ids)
        {
            List<object> r = new List<object>();
            var alvo = ReplicaFit.Achar(ids);
            foreach (dynamic a in alvo) ReplicaFit.ColetarPC(a, r);
            if (r.Count > 0) return r;
            // fallback sem corte: somente FOLHAS da arvore (pai nao duplica a figura-mae)
            var outras = new List<dynamic>();
            foreach (dynamic t in alvo) Cdr.Folhas(t, outras);
            // Reference area is the largest closed, filled leaf; with none it falls to 0, so the
            // 2% cut below keeps every closed, filled leaf.
            double area0 = outras.Where(c => !ReplicaFit.SemFundo(c) && Cdr.Fechada(c)).Select(c => Cdr.Area(c)).DefaultIfEmpty(0).Max();
            foreach (var o in outras)
                if (!ReplicaFit.SemFundo(o) && Cdr.Fechada(o) && Cdr.Area(o) >= 0.02 * area0) r.Add(o);
            return r;
        }
        // contorno externo dessa cavidade (mundo-chao, area positiva p/ Geo)
        private static MockupGeo.Contorno ContornoDe(dynamic s)
        {
            List<double[]> reg = Analise.Contorno(s);
            double[] p = null; double best = 0;
            // Arrays under 6 values are skipped; Abs ignores winding sign. Null results when
            // nothing qualifies.
            foreach (var pp in reg) { if (pp.Length < 6) continue; double a = Math.Abs(Geo.Area(pp)); if (a > best) { best = a; p = pp; } }
            return p == null ? null : MockupGeo.Prep(p);
        }
    }
}
