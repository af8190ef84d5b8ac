using System;
using System.Collections.Generic;
using System.Windows;

namespace BriveVo
{
    internal sealed partial class ProvaCor : Ferramenta
    {
        /// <summary>Altura que um conjunto de fileiras de cores ocupa, do título
        /// da paleta à sua última fileira — o miolo da página.</summary>
        private static double AlturaPagina(IEnumerable<int> totais)
        {
            // Each palette adds a title and one row per 17 colors, rounded up: 35 colors take 3
            // rows.
            double a = 9.7;
            foreach (int c in totais)
                a += AltTitulo + Math.Ceiling(c / 17d) * Fileira + 2;
            return Math.Ceiling(a + Margem);
        }

        private void Gerar()
        {
            var esc = Escolhidas();
            // Throws before any setting is saved.
            if (esc.Count == 0)
                throw new AvisoException("Marque ao menos uma paleta.");
            Medidas(out double larg, out double alt);
            Config.Gravar("prova_larg", Ui.N(larg));
            // A height of zero or less is saved as an empty setting.
            Config.Gravar("prova_alt", alt > 0 ? Ui.N(alt) : "");
            using (var p = Progresso.Abrir("Prova de cor", "Lendo as paletas…"))
                Gerar(esc, larg, alt, p);
        }
    }
}
