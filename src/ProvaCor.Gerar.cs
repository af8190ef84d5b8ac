/*
 * Builds a color-proof document: it reads every color of each chosen palette with its code and
 * name, then draws them on a new page as a grid of swatches under each palette's title. A first
 * pass collects the samples into one block per palette, dropping palettes that yield nothing. The
 * page height and scale are worked out from those counts, and a second pass draws the blocks top
 * to bottom. Progress runs from 0 to 0.25 while reading, from 0.25 to 0.97 while drawing, then
 * reaches 1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace BriveVo
{
    // =========================================================================
    //  PROVA DE COR — um documento novo com as paletas escolhidas: o título
    //  de cada paleta e, abaixo, a amostra de cada cor com o nome e o
    //  código dela embaixo.
    // =========================================================================
    internal sealed partial class ProvaCor : Ferramenta
    {
        /// <summary>
        /// Throws AvisoException when none of the chosen palettes gives a readable color.
        /// </summary>
        private void Gerar(List<Pal> escolhidas, double largPed, double altPed, Progresso prog)
        {
            // ---- 1.ª passada: ler cores e códigos ------------------------
            int tot = Math.Max(1, escolhidas.Sum(p => p.Total));
            int lidas = 0;
            var blocos = new List<KeyValuePair<Pal, List<Amostra>>>();
            foreach (Pal p in escolhidas)
            {
                var lst = new List<Amostra>();
                // Colors are indexed from 1; any color that throws or comes back null is skipped,
                // so lidas can end below tot.
                for (int i = 1; i <= p.Total; i++)
                {
                    dynamic cor = null;
                    try { cor = Cdr.Prop(p.Obj, "Color", i); } catch { }
                    if (cor == null) continue;
                    dynamic cod = Codigo(cor, Tipo(cor));
                    dynamic nome = Cdr.Nome(cor);
                    // A name equal to the code once spaces are removed, such as "C0 M0" against
                    // "C0M0", is blanked so the same text isn't printed twice.
                    if (string.IsNullOrWhiteSpace(nome) || nome.Replace(" ", "") == cod.Replace(" ", "")) nome = "";
                    lst.Add(new Amostra { Cor = cor, Nome = (string)nome, Codigo = (string)cod, Paleta = p.Nome });
                    lidas++;
                    if (lidas % 10 == 0) prog.Passo(0.25 * lidas / tot, "Lendo " + p.Nome + "…");
                }
                if (lst.Count > 0) blocos.Add(new KeyValuePair<Pal, List<Amostra>>(p, lst));
            }
            if (blocos.Count == 0) throw new AvisoException("As paletas marcadas estão vazias.");

            // ---- página ---------------------------------------------------
            dynamic corel = Painel.Corel.App;
            Painel.Status("Gerando a prova de cor...", Estilos.Laranja, false);
            double escala, topo;
            // AlturaPagina gets the swatch count of each block, and Escala returns the scale and
            // the page height (topo) used for both the page size and the layout.
            Escala(largPed, altPed, AlturaPagina(blocos.Select(b => b.Value.Count)), out escala, out topo);
            double largPag = largPed;
            prog.Passo(0.25, "Criando a página…");

            dynamic doc = corel.CreateDocument();
            bool aberta = false;
            // aberta is set only if switching optimization on succeeded, so the finally block
            // turns it off only in that case.
            try { corel.Optimization = true; aberta = true; } catch { }
            int n = 0;
            try
            {
                doc.Unit = 3;
                dynamic pag = doc.ActivePage;
                TamanhoPagina(doc, pag, largPag, topo);
                double lezX = 0, lezTopo = topo;
                // If the page doesn't expose its edges, the left edge stays 0 and the top stays
                // topo.
                try { lezX = (double)pag.LeftX; lezTopo = (double)pag.TopY; } catch { }
                dynamic capa = pag.ActiveLayer;
                double x0 = lezX + (largPag - Larg * escala) / 2.0;   // mancha centralizada
                // y is the running top of the next row and only moves downward.
                double y = lezTopo - Margem * escala;

                // Total swatch count, used as the divisor for drawing progress; every block has at
                // least one swatch, so it is at least 1.
                int feitas = blocos.Sum(b => b.Value.Count);
                foreach (KeyValuePair<Pal, List<Amostra>> bl in blocos)
                {
                    Texto(capa, x0 + Margem * escala, y - 4.2 * escala, bl.Key.Nome, 9 * escala, false, 75);
                    y -= AltTitulo * escala;

                    int col = 0;
                    foreach (Amostra a in bl.Value)
                    {
                        double cx = x0 + (Margem + col * Passo + 0.5411764705882351) * escala;
                        dynamic sq = capa.CreateRectangle2(cx, y - Lado * escala, Lado * escala, Lado * escala);
                        try { sq.Fill.ApplyUniformFill(Cdr.Copia(a.Cor)); } catch { }
                        try { sq.Outline.Width = 0.45 * escala; sq.Outline.Color.CMYKAssign(0, 0, 0, 45); } catch { }
                        try { sq.Name = string.IsNullOrEmpty(a.Nome) ? a.Codigo : a.Nome; } catch { }
                        if (a.Nome.Length > 0) Texto(capa, cx, y - 11.9 * escala, Curto(a.Nome, 18), 2.6 * escala, false, 70);
                        // With no name line, the code sits closer under the swatch (1.3 instead of
                        // 2.4 scaled units).
                        Texto(capa, cx, y - (Lado + (a.Nome.Length > 0 ? 2.4 : 1.3)) * escala, a.Codigo, 2.3 * escala, false, 55);

                        n++;
                        if (n % 5 == 0) prog.Passo(0.25 + 0.72 * n / feitas, "Desenhando " + bl.Key.Nome + "…");
                        // After Colunas swatches the row wraps; with Colunas at 8, the ninth
                        // swatch starts a new row one Fileira lower.
                        if (++col == Colunas) { col = 0; y -= Fileira * escala; }
                    }
                    // A partly filled last row still takes a full row height before the gap to the
                    // next title.
                    if (col > 0) y -= Fileira * escala;   // pula para a próxima paleta
                    y -= 2 * escala;
                }

                prog.Passo(1, "Pronto");
                Painel.Status("Prova de cor pronta: " + n + " cores de " + blocos.Count + (blocos.Count == 1 ? " paleta." : " paletas."), Estilos.Verde, false);
            }
            finally
            {
                if (aberta) try { corel.Optimization = false; } catch { }
            }
            // Zooming runs after optimization is off; if fit-to-page fails it tries
            // fit-all-objects, and only logs if that fails too.
            try { (doc.ActiveWindow ?? corel.ActiveWindow).ActiveView.ToFitPage(); }
            catch { try { corel.ActiveWindow.ActiveView.ToFitAllObjects(); } catch (Exception ex) { Log.Info("zoom: " + ex.Message); } }
            try { corel.ActiveWindow.Refresh(); } catch { }
        }
    }
}
