/*
 * Lets the user pick the cut or bleed colour, stores it, shows it on the matching button and
 * label, then recolours any cut or bleed objects found in the current selection inside one undo
 * step.
 */
using System.Collections.Generic;
using System.IO.Compression;
using R = System.Windows;
using RC = System.Windows.Controls;
using RI = System.Windows.Input;
using RD = System.Windows.Documents;
using RMEDIA = System.Windows.Media;
using RIMG = System.Windows.Media.Imaging;
using RR = System.Windows.Shapes;
using WF = System.Windows.Forms;
using SD = System.Drawing;
using C = BriveVo.Cdr;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
        private void EscolherCor(bool corte)
        {
            C.ExigirDoc();
            // The dialog opens on the stored colour, or on a default when none has been chosen
            // yet.
            dynamic atual = corte ? (corCorte ?? CorCutContour()) : (corSang ?? C.App.CreateRGBColor(77, 77, 77));
            dynamic c = Cdr.Escolher(atual);
            // A null result means the dialog was cancelled, so nothing changes.
            if (c == null) return;
            if (corte) corCorte = c; else corSang = c;
            El(corte ? "btCorCorte" : "btCorSang").Background = Ui.Pincel(Cdr.Hex(c));
            string nome = Cdr.Nome(c);
            // Falls back to the hex code when the colour has no name.
            El(corte ? "txCorte" : "txSang").Text = !string.IsNullOrEmpty(nome) ? nome : Cdr.Hex(c);
            var cand = new List<dynamic>();
            foreach (dynamic s in C.Selecao()) ColetarNossas(s, corte ? NomeCorte : NomeSangria, cand);
            // With no matching objects, the colour is only kept for later use.
            if (cand.Count == 0) { Aviso("Cor escolhida."); return; }
            using (new C.Desfazer("Cor do corte/sangria"))
                foreach (dynamic o in cand)
                {
                    // Cut objects take the colour on their outline, bleed objects as a uniform
                    // fill.
                    if (corte) o.Outline.Color.CopyAssign(c); else o.Fill.ApplyUniformFill(c);
                }
            Aviso("Cor aplicada em " + cand.Count + " objeto(s).", true);
        }
    }
}
