/*
 * Applies a cut line, a bleed or both to the selected pieces. It reads the options and the bleed
 * width, then filters old marks out of the selection. Each remaining target has its earlier marks
 * cleared and is processed again inside the Cdr.Mm and Cdr.Desfazer scopes. It counts successes
 * and failures per piece for a closing notice.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace BriveVo
{
    /// <summary>Linha de corte ou sangria ao redor da peça.</summary>
    internal sealed partial class SangriaCorte : Ferramenta
    {
        private void Aplicar()
        {
            verCorte = Marcado("ckCorte");
            verSang = Marcado("ckSang");
            redondo = Marcado("rbRedondo");
            if (!verCorte && !verSang) throw new AvisoException("Ative a linha de corte ou a sangria.");
            double esp = Ui.Num((string)El("tbSang").Text, 3);

            Cdr.ExigirDoc();
            var sel = Cdr.Selecao();
            if (sel.Count == 0) throw new AvisoException("Selecione as peças.");
            // Descarta da seleção as sangrias antigas.
            var base_ = new List<dynamic>();
            foreach (dynamic it in sel)
                if (Nome(it) != NomeSangria) base_.Add(it);
            // Linha de corte antiga junto de uma peça selecionada não é reprocessada.
            var alvo = new List<object>();
            foreach (var it in base_)
            {
                // An old cut line is skipped only if a selected item that is not a cut line is
                // near it, since that piece is itself a target.
                if (Nome(it) == NomeCorte && base_.Exists(o => Nome(o) != NomeCorte && Perto(o, it))) continue;
                alvo.Add(it);
            }
            // Checked again because a selection made only of old bleeds leaves alvo empty.
            if (alvo.Count == 0) throw new AvisoException("Selecione as peças.");

            int ok = 0, falhou = 0;
            using (new Cdr.Mm())
            using (new Cdr.Desfazer("Linha de corte"))
                foreach (dynamic shape in alvo)
                {
                    // A false result or an exception counts as a failure without stopping the
                    // remaining shapes.
                    try { RemoverAnteriores(shape, esp); if (Processar(shape, esp)) ok++; else falhou++; }
                    catch (Exception ex) { Log.Erro("corte", ex); falhou++; }
                }
            Aviso(falhou > 0
                ? ok + " peça(s) prontas, " + falhou + " não puderam ser processadas."
                : "Aplicado em " + ok + " peça(s).", falhou == 0);
        }
    }
}
