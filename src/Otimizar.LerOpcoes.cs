/*
 * Keeps the bleed checkbox and spacing box in step, saves the form's options under keys prefixed
 * "otm_", and builds an Opcoes from the form. SobreporSangria keeps the typed spacing in
 * spGuardado while the box is forced to "0", so GravarOpcoes saves that value instead of the zero.
 */
using System;

namespace BriveVo
{
    sealed partial class Otimizar : Ferramenta
    {
        void SobreporSangria()
        {
            var sp = El("tbSp");
            if (Marcado("ckSangria"))
            {
                // Saving only while enabled stops a repeat call from overwriting spGuardado with
                // the forced "0".
                if ((bool)sp.IsEnabled) spGuardado = (string)sp.Text;
                sp.Text = "0"; sp.IsEnabled = false;
            }
            else if (!(bool)sp.IsEnabled)
            {
                sp.Text = spGuardado; sp.IsEnabled = true;
            }
            else spGuardado = (string)sp.Text;
            Resumo();
        }

        void GravarOpcoes()
        {
            Action<string, string> g = (k, v) => Config.Gravar("otm_" + k, v);
            g("w", (string)El("tbW").Text); g("h", (string)El("tbH").Text);
            g("sp", Marcado("ckSangria") ? spGuardado : (string)El("tbSp").Text);
            g("mg", (string)El("tbMg").Text);
            g("giro", ((int)El("cbGiro").SelectedIndex).ToString());
            // Codes 0, 1 and 2 follow the Esforcos indexes LerOpcoes uses for the same buttons.
            g("esforco", Marcado("rbRapido") ? "0" : Marcado("rbMax") ? "2" : "1");
            foreach (var k in new[] { "ckSangria", "ckConferir", "ckSep", "ckMarcas", "ckCorteCart" })
                g(k, Marcado(k) ? "1" : "0");
            g("fundo", fundo ? "1" : "0"); g("cantos", cantos ? "1" : "0");
        }

        Opcoes LerOpcoes()
        {
            // Giro is clamped so a SelectedIndex of -1 becomes 0.
            var o = new Opcoes
            {
                W = Num("tbW", 84) * 10,
                H = Num("tbH", 0) * 10,
                Sp = Marcado("ckSangria") ? 0 : Num("tbSp", 0.02),
                Mg = Num("tbMg", 1),
                Giro = Math.Max(0, (int)El("cbGiro").SelectedIndex),
                Segundos = Marcado("rbRapido") ? Esforcos[0] : Marcado("rbMax") ? Esforcos[2] : Esforcos[1],
                SangriaPorBaixo = Marcado("ckSangria"), Conferir = Marcado("ckConferir"),
                Sep = Marcado("ckSep"), Marcas = Marcado("ckMarcas"),
                CorteCart = Marcado("ckCorteCart"), Fundo = fundo, Cantos = cantos
            };
            if (o.W <= 0) throw new AvisoException("Informe a largura do material.");
            // A negative height is clamped to 0 rather than rejected.
            if (o.H < 0) o.H = 0;
            return o;
        }
    }
}
