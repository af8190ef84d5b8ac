/*
 * Reads the current CorelDRAW selection and turns it into the pieces this tool works on. It
 * refuses to run while a layout is running, on an empty selection, or on a page whose name starts
 * with Prefixo. The analysis results are kept in shared fields, pieces are built and named, and
 * earlier results are cleared. A selection signature made of the page name and each shape's
 * StaticID is stored after analysis, and also when analysis throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        private void Analisar(bool novo)
        {
            Cdr.ExigirDoc();
            if (rodando) { throw new AvisoException("Espere o encaixe terminar ou clique em PARAR."); }
            List<object> sel = Cdr.Selecao();
            if (sel.Count == 0) { throw new AvisoException("Selecione as peças no CorelDRAW e clique em Atualizar."); }
            if (((string)Cdr.App.ActivePage.Name ?? "").StartsWith(Prefixo))
                throw new AvisoException("Volte para a página da arte original para analisar as peças.");

            Painel.Status("Lendo as peças…", Estilos.Suave, true);
            Analise an = new Analise();
            // The analysis runs inside a Cdr.Mm using block. If it fails, assinatura is refreshed
            // before the exception is rethrown, so it still matches the current selection.
            try { using (new Cdr.Mm()) { an.Rodar(sel); } }
            catch { assinatura = Assinatura(); throw; }
            objs = an.Objs; cutKey = an.CutKey; guiaKey = an.GuiaKey;
            corCorteRef = an.CorteRef; corGuiaRef = an.GuiaRef; guiaShapes = an.GuiasShapes;
            paginaPecas = Cdr.App.ActivePage;
            pecas = Encaixe.Montar(objs);
            guiasCache.Clear();

            // "Grupo"/"Curva" (padrão do Corel) nunca entram como nome.
            int seq = 1;
            foreach (Peca p in pecas)
            {
                string nm = "";
                try { nm = (string)objs.First(o => o.I == p.Objs[0]).Shape.Name; } catch { }
                // Example: the third piece named "Curva 12" becomes "Peça 3". seq advances for
                // every piece, so numbers follow position even when earlier pieces keep their own
                // names.
                p.Nome = (string.IsNullOrWhiteSpace(nm) || nm.StartsWith("Grupo") || nm.StartsWith("Group")
                    || nm.StartsWith("Curva") || nm.StartsWith("Curve")) ? "Peça " + seq : nm;
                seq++;
            }

            res = null;
            memArq = null;
            // The detected cut colour is only painted on the button when the user has not chosen
            // corCorte.
            if (corCorte == null && corCorteRef != null) El("btCorCorte").Background = Ui.Pincel(Cdr.Hex(corCorteRef));

            int comCorte = pecas.Count(p => p.TemCorte);
            int semCorte = pecas.Count(p => !p.TemCorte && !TemSangria(p));
            assinatura = Assinatura();
            // When novo is false and Recuperar succeeds, the status updates are skipped, but the
            // uncut pieces are still asked about.
            if (!novo && Recuperar()) { PerguntaSemCorte(semCorte); return; }  // refazer inteligente
            Estado("pronto");
            if (semCorte > 0)
                Painel.Status(semCorte + (semCorte == 1 ? " peça sem linha de corte e sangria." : " peças sem linha de corte e sangria.") + " Responda na prévia.",
                              Estilos.Laranja, false);
            else if (comCorte == 0)
                Painel.Status("Nenhuma linha de corte reconhecida: clique em Corte e escolha a cor da sua linha de corte.",
                              Estilos.Laranja, false);
            else Painel.Status(pecas.Count + " peças prontas. Clique em ENCAIXAR.", Estilos.Verde, false);
            PerguntaSemCorte(semCorte);
        }

        /// <summary>
        /// Assinatura da seleção: nome da página ativa e o StaticID de cada objeto.
        /// </summary>
        private static string Assinatura()
        {
            try
            {
                List<object> shapes = Cdr.Selecao();
                // An empty selection, like any exception, yields an empty signature.
                if (shapes.Count == 0) return "";
                StringBuilder sb = new StringBuilder();
                // If reading the page name fails, it is silently left out.
                try { sb.Append((string)Cdr.App.ActivePage.Name).Append('|'); } catch { }
                foreach (dynamic s in shapes)
                {
                    try { sb.Append(Convert.ToString(s.StaticID)).Append(','); } catch { }
                }
                return sb.ToString();
            }
            catch { return ""; }
        }
    }
}
