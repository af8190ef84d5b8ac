/*
 * Stores which start-screen sections are collapsed as a sorted, comma-separated index list in
 * config, and toggles one section's grid, arrow and tooltip.
 */
using System.Collections.Generic;
using System.Windows;

namespace BriveVo
{

    static class SecoesFechadas
    {
        const string Chave = "secoes_ocultas";

        /// <summary>
        /// Non-integer tokens and indexes outside TelaInicio.Secoes are dropped. For example, "
        /// 1,x,9" with three sections yields {1}.
        /// </summary>
        static HashSet<int> Ler()
        {
            var s = new HashSet<int>();
            var txt = Config.Ler(Chave, "") ?? "";
            foreach (var tok in txt.Split(','))
                if (int.TryParse(tok.Trim(), out var n) && n >= 0 && n < TelaInicio.Secoes.Length) s.Add(n);
            return s;
        }

        public static bool Fechada(int i) => Ler().Contains(i);

        public static void Alternar(object inicio, int i)
        {
            var fechadas = Ler();
            // This is true when the section was open and is now being closed. It selects
            // Collapsed, the right arrow and the "show" tooltip.
            bool aberta = !fechadas.Contains(i);
            if (aberta) fechadas.Add(i); else fechadas.Remove(i);
            var ordem = new List<int>(fechadas);
            ordem.Sort();
            Config.Gravar(Chave, string.Join(",", ordem));

            // Controls are found by the index suffix, and any missing one is skipped.
            var grade = Ui.Achar(inicio, "grade" + i);
            if (grade != null) grade.Visibility = aberta ? Visibility.Collapsed : Visibility.Visible;
            var seta = Ui.Achar(inicio, "setaSec" + i);
            if (seta != null) seta.Text = aberta ? "▸" : "▾";
            var bt = Ui.Achar(inicio, "btSec" + i);
            if (bt != null) bt.ToolTip = aberta ? "Mostrar seção" : "Ocultar seção";
        }
    }
}
