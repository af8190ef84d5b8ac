/*
 * Joins or breaks the nodes of curves in the active drawing through late-bound calls on
 * Painel.Corel.App and the Cdr helpers, with each action wrapped in a Cdr.Desfazer scope. Unir
 * joins two selected end nodes of one curve directly. Otherwise it merges the selection into one
 * curve and repeatedly links the closest pair of open ends that lie within Tolerancia. Separar
 * breaks the curve at selected nodes, or else breaks every selected shape apart. Both report a
 * count through Painel.Status.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    /// Unir / separar os nós de uma curva.
    internal static class Nos
    {
        private const double Tolerancia = 1.0;
        private const int Curva = 3;          // cdrCurveShape

        /// Nós selecionados de UMA curva (entrada: Shape).
        private static List<dynamic> NosSelecionados(dynamic o)
        {
            // Any failure, such as a shape without a curve, is swallowed and yields an empty list,
            // so callers treat that the same as "no nodes selected".
            dynamic s = o;
            var l = new List<dynamic>();
            try
            {
                dynamic c = s.Curve.Selection();
                int n = (int)c.Count;
                for (int i = 1; i <= n; i++) l.Add(Cdr.Item(c, i));
            }
            catch { }
            return l;
        }

        /// <summary>
        /// Straight-line distance between two node positions; nodes at (0,0) and (3,4) give 5.
        /// </summary>
        private static double Dist(dynamic a, dynamic b)
        {
            double dx = (double)a.PositionX - (double)b.PositionX;
            double dy = (double)a.PositionY - (double)b.PositionY;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static void Unir()
        {
            var lista = Cdr.Selecao();
            if (lista.Count == 0)
                throw new AvisoException("Selecione as curvas (ou duas pontas com a ferramenta Forma).");

            dynamic app = Painel.Corel.App;
            using (var m = new Cdr.Mm())
            using (new Cdr.Desfazer("BriveVo: unir nós"))
            {
                // --- duas pontas de UMA só curva (com a Forma) -----------
                if (lista.Count == 1)
                {
                    // Nodes whose IsEnding cannot be read count as non-ending and are dropped.
                    var pontas = NosSelecionados((object)lista[0])
                        .Where(n => { try { return (bool)n.IsEnding; } catch { return false; } })
                        .ToList();
                    // With any count other than two ends, control falls through to the automatic
                    // pass on this same shape.
                    if (pontas.Count == 2)
                    {
                        pontas[0].JoinWith(pontas[1]);
                        Painel.Status("2 nós unidos.", Estilos.Verde);
                        return;
                    }
                }

                // --- várias curvas → combina numa só --------------------
                dynamic alvo;
                if (lista.Count > 1)
                {
                    dynamic rango = app.CreateShapeRange();
                    foreach (var s in lista) rango.Add(s);
                    // Combine merges all selected shapes into one, so every part becomes a subpath
                    // of alvo.
                    alvo = rango.Combine();
                }
                else
                {
                    alvo = lista[0];
                }

                // Garante que é curva.
                try
                {
                    // If Type cannot be read or conversion fails, the error is ignored and the
                    // later Curve access may throw instead.
                    if ((int)alvo.Type != Curva) alvo.ConvertToCurves();
                }
                catch { }

                int unions = 0, fechadas = 0;
                const double cerca = Tolerancia;     // 1 mm

                // Each pass does at most one join or close, then rereads the subpaths, because
                // joining renumbers them. The 5000 cap bounds the loop.
                for (int passo = 0; passo < 5000; passo++)
                {
                    // Coleta os nós abertos de todas as partes.
                    var abertos = new List<Tuple<dynamic, dynamic>>();   // (nó, parte)
                    dynamic partes = alvo.Curve.SubPaths;
                    int np = (int)partes.Count;
                    for (int i = 1; i <= np; i++)
                    {
                        dynamic part = Cdr.Item(partes, i);
                        if ((bool)part.Closed) continue;
                        // Start and end are added back to back, so entries 2k and 2k+1 always come
                        // from the same subpath.
                        abertos.Add(Tuple.Create((object)part.StartNode, (object)part));
                        abertos.Add(Tuple.Create((object)part.EndNode, (object)part));
                    }
                    if (abertos.Count == 0) break;

                    // Par de extremos mais próximo.
                    double melhor = double.MaxValue;
                    int ia = -1, ib = -1;
                    // All pairs of open ends are compared. The strict < keeps the first pair found
                    // at the minimum distance.
                    for (int i = 0; i < abertos.Count; i++)
                        for (int j = i + 1; j < abertos.Count; j++)
                        {
                            double d = Dist(abertos[i].Item1, abertos[j].Item1);
                            if (d < melhor) { melhor = d; ia = i; ib = j; }
                        }
                    // Stops once the nearest gap exceeds the tolerance. For example, ends 1.5
                    // apart with Tolerancia 1 end the loop.
                    if (ia < 0 || melhor > cerca) break;

                    dynamic na = abertos[ia].Item1;
                    dynamic nb = abertos[ib].Item1;
                    bool mesma = ReferenceEquals(abertos[ia].Item2, abertos[ib].Item2);

                    // Entries 4 and 5 give 4/2 == 5/2 == 2, which means both ends belong to one
                    // part, so that part is closed instead of joined.
                    if (mesma || ia / 2 == ib / 2)
                    {
                        // Uma parte aberta que se liga a si mesma → fecha.
                        abertos[ia].Item2.Closed = true;
                        fechadas++;
                    }
                    else
                    {
                        na.JoinWith(nb);
                        unions++;
                    }
                }

                // Limpa a seleção e deixa a curva resultante selecionada.
                Cdr.Doc.ClearSelection();
                // The merged curve stays selected so the result is visible after the action.
                alvo.Selected = true;

                if (unions + fechadas == 0)
                {
                    Painel.Status("Nenhuma ponta aberta a menos de " + Ui.N(Tolerancia) + " mm.", Estilos.Laranja);
                    return;
                }
                Painel.Status(
                    (unions > 0 ? unions + (unions == 1 ? " união" : " uniões") : "") +
                    (unions > 0 && fechadas > 0 ? " e " : "") +
                    (fechadas > 0 ? fechadas + (fechadas == 1 ? " curva fechada" : " curvas fechadas") : "") + ".",
                    Estilos.Verde);
            }
        }

        public static void Separar()
        {
            var lista = Cdr.Selecao();
            if (lista.Count == 0)
                throw new AvisoException("Selecione uma curva (ou os nós com a ferramenta Forma).");

            using (new Cdr.Desfazer("BriveVo: separar nós"))
            {
                // Com nós selecionados, quebra a curva neles.
                if (lista.Count == 1)
                {
                    var sel = NosSelecionados(lista[0]);
                    if (sel.Count > 0)
                    {
                        // Breaks at the currently selected nodes. The reported count is the number
                        // of selected nodes, not the number of resulting parts.
                        dynamic curva = ((dynamic)lista[0]).Curve.Selection();
                        curva.BreakApart();
                        Painel.Status(sel.Count + (sel.Count == 1 ? " nó quebrado." : " nós quebrados."), Estilos.Verde);
                        return;
                    }
                }

                int partes = 0;
                foreach (var s in lista)
                {
                    try
                    {
                        // The returned range's Count is added to the total. If BreakApartEx
                        // throws, BreakApart is tried and counted as one part. A shape on which
                        // both fail is skipped without any report.
                        dynamic r = ((dynamic)s).BreakApartEx();
                        partes += (int)r.Count;
                    }
                    catch
                    {
                        try { ((dynamic)s).BreakApart(); partes++; } catch { }
                    }
                }
                Painel.Status(partes + (partes == 1 ? " parte separada." : " partes separadas."), Estilos.Verde);
            }
        }
    }
}
