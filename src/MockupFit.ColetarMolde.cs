/*
 * Recursively walks shapes and collects outline shapes (those where Cdr.TemPC or Cdr.Fechada
 * holds) into a caller-owned list, skipping type-5 shapes and descending into type-7 groups.
 * ColetarMolde also filters by type name, by where the shape sits in a region, and by size;
 * ColetarMoldesSelecao takes everything it finds.
 */
using System;
using System.IO.Compression;

namespace BriveVo
{
    internal sealed partial class MockupFit : Ferramenta
    {
        private static void ColetarMolde(dynamic s, string herdado, string tipo,
                                         System.Collections.Generic.List<object> col,
                                         double x0, double y0, double x1, double y1)
        {
            // An exception on one shape drops only that shape and its subtree; the caller's loop
            // goes on with its siblings.
            try
            {
                int tipoN = s.Type;
                if (tipoN == 5) return;

                string tp = TipoNome((string)s.Name);
                // Unnamed children take the group's type, so they match through the group.
                if (tp.Length == 0) tp = herdado;

                if (tipoN == 7) // GROUP: herda o tipo do grupo
                {
                    foreach (dynamic sub in s.Shapes)
                        ColetarMolde(sub, tp, tipo, col, x0, y0, x1, y1);
                    return;
                }

                if (tp != tipo) return;

                if (!(Cdr.TemPC(s) || Cdr.Fechada(s))) return;

                double bx, by, bw, bh;
                Cdr.Caixa(s, out bx, out by, out bw, out bh);
                // The box centre must lie inside the region, e.g. bx 10 and bw 4 give a centre x
                // of 12.
                if (bx + bw / 2 < x0 || bx + bw / 2 > x1 || by + bh / 2 < y0 || by + bh / 2 > y1)
                    return;
                // Shapes larger than 30% of the region are rejected, e.g. a 100×50 region allows
                // at most 1500.
                if (bw * bh > 0.3 * (x1 - x0) * (y1 - y0))
                    return;
                col.Add(s);
            }
            catch { }
        }

        // Sem camada "design": os moldes da seleção (sem filtro de tipo nem de caixa).
        private static void ColetarMoldesSelecao(dynamic s, System.Collections.Generic.List<dynamic> col)
        {
            try
            {
                int tipoN = s.Type;
                if (tipoN == 5) return;
                if (tipoN == 7 && !Cdr.TemPC(s))
                {
                    foreach (dynamic sub in s.Shapes) ColetarMoldesSelecao(sub, col);
                    return;
                }
                if (Cdr.TemPC(s) || Cdr.Fechada(s)) col.Add(s);
            }
            catch { }
        }
    }
}
