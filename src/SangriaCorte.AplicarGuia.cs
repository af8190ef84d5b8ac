/*
 * Applies a guide-line outline to the shapes gathered from the current selection. It reads the
 * thickness and style from the form, saves both to the config, and caches the guide colour. It
 * then sets the outline type, width, colour and dash inside one undo step, counts the results and
 * reports them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
        private void AplicarGuia()
        {
            Cdr.ExigirDoc();
            var sel = Cdr.Selecao();
            if (sel.Count == 0) throw new AvisoException("Selecione a linha ou as linhas.");
            double esp = Ui.Num((string)El("tbGuiaEsp").Text, 1);
            if (esp <= 0) throw new AvisoException("A espessura precisa ser maior que zero.");
            int estilo = Marcado("rbGuiaPonto") ? 1 : (Marcado("rbGuiaCheia") ? 2 : 0);
            // Any dot in the formatted thickness is stored as a comma.
            Config.Gravar("guia_espessura", Ui.N(esp).Replace('.', ','));
            Config.Gravar("guia_estilo", estilo.ToString());
            // The colour is looked up only on the first call and reused afterwards.
            var cor = corGuia ?? (corGuia = CorGuidelines());
            var shapes = new List<object>();
            foreach (dynamic sh in sel) Folhas(sh, shapes);
            int aplicados = 0, semTraco = 0;
            using (new Cdr.Mm()) using (new Cdr.Desfazer("Linha guia"))
            {
                // A failing shape is logged and skipped so the remaining shapes are still styled.
                foreach (dynamic s in shapes) try
                {
                    s.Outline.Type = 1;
                    // For example, 1 point gives 25.4 / 72 ≈ 0.353 mm.
                    s.Outline.Width = esp * 25.4 / 72.0;          // ponto de impressão -> mm
                    s.Outline.Color.CopyAssign(cor);
                    try { s.Outline.Color.Tint = 100; } catch { } // cor não transparente
                    // A rejected dash still counts the shape as applied.
                    if (!AplicarTraco(s, estilo)) semTraco++;
                    aplicados++;
                }
                catch (Exception e) { Log.Erro("linha guia", e); }
            }
            if (aplicados == 0) throw new AvisoException("Não consegui aplicar a linha guia na seleção.");
            if (semTraco > 0) Aviso("Cor e espessura aplicadas em " + aplicados + " objeto(s), mas o CorelDRAW não aceitou o traço em " + semTraco + ".", false);
            else Aviso("Linha guia aplicada em " + aplicados + " objeto(s).", true);
        }
    }
}
