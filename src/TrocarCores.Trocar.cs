/*
 * Recolours every object whose fill or outline matches the selected colour to a colour picked in
 * the CorelDRAW palette, all inside one undo step. In swap mode it also moves the listed colour
 * that matches the new one onto the old colour. Trocar checks the choices, finds that partner,
 * then runs one matching pass per list while optimisation is on and events are paused. Changed
 * objects are collected per colour and passed to Mover, then colours left empty are dropped and
 * the selection and picked colour are reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BriveVo
{
    /// <summary>Troca, de uma vez, todos os objetos da cor atual pela nova cor escolhida na paleta
    /// do CorelDRAW. Altera preenchimentos E traços.</summary>
    internal sealed partial class TrocarCores : Ferramenta
    {
        /// <param name="permutar">Inverte as cores: o que é atual passa para a outra tinta e o que
        /// era da outra tinta passa para a atual.</param>
        private void Trocar(bool permutar)
        {
            Cdr.ExigirDoc();
            // Each check throws before any object is changed.
            if (atual == null) throw new AvisoException("Escolha a cor atual na lista.");
            if (novaCorel == null)
                throw new AvisoException("Clique em NOVA COR e escolha a cor na paleta do CorelDRAW.");

            var velha = atual;
            Cor destino = null;
            if (permutar)
            {
                int c2, m2, y2, k2, x2;
                string n2;
                // The picked colour is read as CMYK only in swap mode; if the read fails, destino
                // stays null, no partner is searched and the run acts as a plain replacement.
                if (LerCmyk(novaCorel, out c2, out m2, out y2, out k2, out x2, out n2))
                    destino = new Cor { C = c2, M = m2, Y = y2, K = k2 };
                if (destino != null && velha.Igual(destino.C, destino.M, destino.Y, destino.K))
                    throw new AvisoException("A nova cor é igual à cor atual.");
            }

            // tinta da outra cor, para poder permutar
            Cor outra = null;
            if (destino != null)
            {
                // If several listed colours match destino, the last one found wins; velha itself
                // is skipped by reference.
                foreach (var item in cores)
                    if (!ReferenceEquals(item, velha) && item.Igual(destino.C, destino.M, destino.Y, destino.K))
                        outra = item;
            }

            // total drives the progress fraction: 250 fills, 100 outlines and 30 partner objects
            // give 380, which is above 300, so the dialog opens.
            int total = velha.Fills.Count + velha.Outs.Count + (outra != null ? outra.Fills.Count + outra.Outs.Count : 0);
            int feitos = 0, n = 0;
            var mudouA = new List<KeyValuePair<object, bool>>();
            var mudouB = new List<KeyValuePair<object, bool>>();

            var conf = new Leitor();
            Progresso pr = total > 300 ? Progresso.Abrir("Trocar cores", "Trocando " + total.ToString("N0", new CultureInfo("pt-BR")) + " objetos…") : null;
            dynamic app = Cdr.App;
            bool otimizOn = false;
            try
            {
                // The flags record whether this method changed the setting, so finally restores
                // only what it altered; errors while reading or setting are ignored.
                if (!(bool)app.Optimization) { app.Optimization = true; otimizOn = true; }
            }
            catch { }
            bool eventsOn = false;
            try
            {
                if ((bool)app.EventsEnabled) { app.EventsEnabled = false; eventsOn = true; }
            }
            catch { }
            try
            {
                using (var d = new Cdr.Desfazer("Trocar cores"))
                {
                    Action<List<object>, bool, Cor, object, List<KeyValuePair<object, bool>>> aplicar =
                        delegate (List<object> lista, bool fill, Cor de, object para, List<KeyValuePair<object, bool>> mudou)
                        {
                            foreach (dynamic o in lista)
                            {
                                try
                                {
                                    dynamic enc = fill ? o.Fill.UniformColor : o.Outline.Color;
                                    dynamic c = conf.Ler(enc);
                                    // Each object is re-read and compared with the colour it is
                                    // expected to carry, so objects that no longer match are
                                    // counted as processed but left alone.
                                    if (c.Ok && de.Igual(c.C, c.M, c.Y, c.K))
                                    {
                                        if (fill) o.Fill.ApplyUniformFill(para); else o.Outline.Color.CopyAssign(para);
                                        n++;
                                        mudou.Add(new KeyValuePair<object, bool>(o, fill));
                                    }
                                }
                                catch { /* objeto bloqueado: segue */ }
                                // feitos advances even for skipped or failing objects, so the bar
                                // still reaches total; with 380 it reports 100/380, 200/380 and
                                // 300/380.
                                feitos++;
                                if (pr != null && feitos % 100 == 0) pr.Passo(feitos / (double)total, null);
                            }
                        };
                    var eOutra = outra != null ? new List<object>(outra.Fills) : null;
                    var fOutra = outra != null ? new List<object>(outra.Outs) : null;

                    // The originals are processed first and the partner second; recoloured
                    // originals are not in the partner's lists, so the second pass cannot turn
                    // them back.
                    aplicar(velha.Fills, true, velha, novaCorel, mudouA);
                    aplicar(velha.Outs, false, velha, novaCorel, mudouA);
                    if (outra != null)
                    {
                        aplicar(eOutra, true, outra, velha.Amostra, mudouB);
                        aplicar(fOutra, false, outra, velha.Amostra, mudouB);
                    }
                }
            }
            finally
            {
                if (eventsOn) { try { app.EventsEnabled = true; } catch { } }
                if (otimizOn) { try { app.Optimization = false; } catch { } }
                try { app.ActiveWindow.Refresh(); } catch { }
                if (pr != null) pr.Dispose();
            }

            Aviso(n > 0 ? (permutar ? "Cores invertidas" : "Cor trocada") + " em " + n + " objeto(s)." : "Nada foi trocado.", n > 0);
            // Mover receives only the objects actually changed, each with its fill/outline flag;
            // its result becomes the new selection only if that colour survives the cleanup below.
            var k = Mover(velha, mudouA, novaCorel);
            if (outra != null)
                Mover(outra, mudouB, velha.Amostra);
            // cores que ficaram sem objeto saem da lista
            cores.RemoveAll(delegate (Cor x) { return x.Qtd <= 0; });
            atual = k != null && cores.Contains(k) ? k : null;
            novaCorel = null;
            Concluir();
        }
    }
}
