/*
 * Keeps a saved list of card sizes (width × height, in cm) in config as a string like
 * "60x0;84x35", and ties it to the cbTamanhos combo box and the tbW/tbH fields. Each save or
 * delete reads the list again from config, writes it back, then calls Tamanhos to rebuild the
 * combo and the tamanhos field, whose order matches the combo items index for index. The
 * preenchendo flag makes EscolherTamanho ignore selection changes while the combo is being
 * refilled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    sealed partial class Otimizar : Ferramenta
    {
        static List<double[]> TamanhosSalvos()
        {
            string txt = Config.Ler("otm_tamanhos", "");
            // Migração: versões antigas guardavam só as larguras numa linha só.
            if (txt.Length == 0)
            {
                // Widths from the old single-line key are turned into "WxH" pairs: for example
                // "60,84" becomes "60x0;84x35", so only 84 gets a height and the rest get height
                // 0.
                string antigo = Config.Ler("otm_larguras", "60,84,100,137");
                txt = string.Join(";", antigo.Split(',').Select(x => x.Trim())
                    .Where(x => x.Length > 0)
                    .Select(x => x + "x" + (x == "84" ? "35" : "0")));
            }
            var lista = new List<double[]>();
            foreach (var pedaco in txt.Split(';'))
            {
                var p = pedaco.Split('x');
                // Pieces that do not split into exactly two parts around 'x' are skipped.
                if (p.Length != 2) continue;
                double w = Ui.Num(p[0]), h = Ui.Num(p[1]);
                // Widths of zero or less are dropped, and a size within 0.01 of one already read
                // is not added again.
                if (w > 0 && !lista.Any(a => Math.Abs(a[0] - w) < 0.01 && Math.Abs(a[1] - h) < 0.01))
                    lista.Add(new[] { w, h });
            }
            // Sorting by width and then by height fixes the order that the combo items and the
            // tamanhos indices share.
            return lista.OrderBy(a => a[0]).ThenBy(a => a[1]).ToList();
        }
        static void GravarTamanhos(List<double[]> l) =>
            Config.Gravar("otm_tamanhos", string.Join(";", l.Select(a => Ui.N(a[0]) + "x" + Ui.N(a[1]))));
        static string Rotulo(double[] a) =>
            Ui.Br(a[0], "0.#") + " × " + (a[1] > 0 ? Ui.Br(a[1], "0.#") + " cm" : "rolo (cm)");

        void Tamanhos()
        {
            tamanhos = TamanhosSalvos();
            dynamic cb = El("cbTamanhos");
            preenchendo = true;
            try
            {
                cb.Items.Clear();
                double w = Num("tbW"), h = Num("tbH");
                int igual = -1;
                for (int i = 0; i < tamanhos.Count; i++)
                {
                    cb.Items.Add(Rotulo(tamanhos[i]));
                    if (Math.Abs(tamanhos[i][0] - w) < 0.01 && Math.Abs(tamanhos[i][1] - h) < 0.01) igual = i;
                }
                if (tamanhos.Count == 0) cb.Items.Add("Nenhum tamanho salvo");
                // If no saved size matches the current fields, index -1 leaves the combo with no
                // selection; an empty list selects the disabled placeholder.
                cb.SelectedIndex = tamanhos.Count == 0 ? 0 : igual;
                cb.IsEnabled = tamanhos.Count > 0;
            }
            finally { preenchendo = false; }
        }
        void EscolherTamanho()
        {
            if (preenchendo) return;
            int i = (int)El("cbTamanhos").SelectedIndex;
            // With an empty list the placeholder sits at index 0, which fails i < Count, so
            // nothing is copied into the fields.
            if (i < 0 || i >= tamanhos.Count) return;
            El("tbW").Text = Ui.Br(tamanhos[i][0], "0.#");
            El("tbH").Text = Ui.Br(tamanhos[i][1], "0.#");
            res = null;
        }
        void SalvarTamanho()
        {
            // Both values are rounded to one decimal, and a negative height is clamped to 0; for
            // example 84.26 × -3 is saved as 84.3 × 0.
            double w = Math.Round(Num("tbW"), 1), h = Math.Max(0.0, Math.Round(Num("tbH"), 1));
            if (w <= 0) throw new AvisoException("Digite a largura da cartela antes de salvar.");
            var lista = TamanhosSalvos();
            var novo = new[] { w, h };
            if (lista.Any(a => Math.Abs(a[0] - w) < 0.01 && Math.Abs(a[1] - h) < 0.01))
            { Tamanhos(); Aviso(Rotulo(novo) + " já está na lista."); return; }
            lista.Add(novo); GravarTamanhos(lista.OrderBy(a => a[0]).ThenBy(a => a[1]).ToList());
            Tamanhos(); Aviso("Tamanho " + Rotulo(novo) + " salvo.", true);
        }
        void ApagarTamanho()
        {
            int i = (int)El("cbTamanhos").SelectedIndex;
            if (i < 0 || i >= tamanhos.Count) throw new AvisoException("Escolha na lista o tamanho que quer tirar.");
            var t = tamanhos[i];
            var lista = TamanhosSalvos();
            // RemoveAll works on a fresh copy read from config and drops every entry within 0.01
            // of the chosen size.
            lista.RemoveAll(a => Math.Abs(a[0] - t[0]) < 0.01 && Math.Abs(a[1] - t[1]) < 0.01);
            GravarTamanhos(lista);
            Tamanhos(); Aviso("Tamanho " + Rotulo(t) + " tirado da lista.", true);
        }
    }
}
