/*
 * Replaces one color, matched by normalized hex, in the fills and outlines of the CorelDRAW
 * selection with a color the user picks, all within one undo step. It then updates troca, keyed by
 * the original palette color, and atualOrig, which maps the current hex back to that palette
 * color, so chained swaps stay tied to the first color.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace BriveVo
{
    internal sealed partial class NumerosMx : Ferramenta
    {
        // ------------------------------------------------------------ troca de cor
        // Troca uma cor, no preenchimento e no contorno, dos objetos da seleção.
        private void TrocarNaSelecao(string atual)
        {
            Cdr.ExigirDoc();
            var sel = Cdr.Selecao();
            if (sel.Count == 0) throw new AvisoException("Selecione o número no CorelDRAW.");

            dynamic nova = Cdr.Escolher(Cdr.DeHex(atual));
            if (nova == null) return;
            dynamic novoHex = Svg.Desenho.Norm(Cdr.Hex(nova));
            dynamic novoCmyk = Cdr.Cmyk(nova);
            // Stops when the new color normalizes to null or equals the current one, so nothing is
            // applied or recorded.
            if (novoHex == null || novoHex == atual) return;

            int aplicados = 0;
            using (new Cdr.Desfazer("Números MX - trocar cor"))
            {
                var items = new List<object>(); CoresDe(sel, items);
                foreach (dynamic item in items)
                {
                    // Only type-1 fills are compared; any exception on an item just skips that
                    // check.
                    try { if ((int)item.Fill.Type == 1 && Svg.Desenho.Norm(Cdr.Hex(item.Fill.UniformColor)) == atual) { item.Fill.ApplyUniformFill(nova); aplicados++; } } catch { }
                    try { if ((int)item.Outline.Type != 0 && Svg.Desenho.Norm(Cdr.Hex(item.Outline.Color)) == atual) { item.Outline.Color = nova; aplicados++; } } catch { }
                }
            }
            // Example: palette A is swapped to B, then B back to A. paletaCor is then A, so
            // troca's entry for A is removed instead of mapping A to itself.
            if (!atualOrig.TryGetValue(atual, out string paletaCor)) paletaCor = atual;
            atualOrig.Remove(atual);
            if (novoHex == paletaCor) troca.Remove(paletaCor);
            else
            {
                troca[paletaCor] = new KeyValuePair<string, string>(novoHex, novoCmyk);
                atualOrig[novoHex] = paletaCor;
            }
            CoresSelecao();
            Aviso(aplicados > 0 ? "Cor trocada no número selecionado. Para guardar como estilo, use SALVAR ESTILO." : "Essa cor não está na seleção.", aplicados > 0);
        }
    }
}
