/*
 * Panel markup that provides a list area, a total line, a collapsible page-size section with width
 * and optional height fields, and two action buttons. Ligar wires the buttons, loads saved sizes
 * from Config and re-runs Total on every size edit. Medidas reads and bounds those sizes, and
 * Escala turns them into a scale for the 210 mm base sheet and a page height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    internal sealed partial class ProvaCor : Ferramenta
    {
        private const double Larg  = 210;   // folha quadrada de 210 mm
        private const double Margem = 5.7;
        private const double Lado  = 10.6;
        /// <summary>
        /// Usable width split over the columns: (210 − 2·5.7) / 17 = 198.6 / 17 ≈ 11.68 mm per
        /// column.
        /// </summary>
        private const double Passo = (Larg - 2 * Margem) / Colunas;   // largura útil repartida pelas colunas
        private const double Fileira = 14.6;
        private const double AltTitulo = 7.5;
        private const int Colunas = 17;

        public override string Titulo => "Prova de cor";

        protected override string Corpo =>
            Xb.Secao("Paletas abertas") +
            "<ContentControl Name='lista' Focusable='False'/>" +
            "<TextBlock Name='txTotal' FontSize='11' Foreground='{DynamicResource CorSuave}' Margin='0,8,0,0'/>" +

            // Tamanho da página em grade recolhível — mesmo padrão das seções da esquerda.
            "<Button Name='btTam' Style='{DynamicResource Link}' HorizontalContentAlignment='Stretch' Margin='0,16,0,0'>" +
              "<Grid>" +
                "<Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>" +
                "<TextBlock Text='TAMANHO' Style='{DynamicResource TituloSecao}'/>" +
                "<TextBlock Name='txTam' Grid.Column='1' Margin='10,0' FontSize='11' FontWeight='Normal' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center'/>" +
                "<TextBlock Name='txSetaTam' Grid.Column='2' Text='▸' FontSize='13' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center'/>" +
              "</Grid></Button>" +
            "<StackPanel Name='pnTam' Visibility='Collapsed' Margin='0,10,0,0'>" +
              Xb.Par(Xb.Rot("Largura"), Xb.Campo("tbLarg", "1000", "mm", 0, double.NaN),
                     Xb.Rot("Altura", "(vazio = automática)"), Xb.Campo("tbAlt", "", "mm", 0, double.NaN)) +
            "</StackPanel>" +

            Xb.Linha(14, Xb.Bt("btGerar", "Gerar prova de cor", "pri", "prova_cor")) +
            Xb.Linha(8, Xb.Bt("btRelista", "Atualizar lista", "sec", "atualizar"));

        protected override void Ligar()
        {
            Clique("btGerar", Gerar);
            Clique("btRelista", Listar);
            Clique("btTam", () =>
            {
                // The current visibility decides the new state, and the arrow is set to match it.
                bool ver = El("pnTam").Visibility == Visibility.Visible;
                El("pnTam").Visibility = ver ? Visibility.Collapsed : Visibility.Visible;
                El("txSetaTam").Text = ver ? "▸" : "▾";
            });
            El("tbLarg").Text = Config.Ler("prova_larg", "1000");
            El("tbAlt").Text  = Config.Ler("prova_alt", "");
            // Every keystroke in either size box calls Total through Ui.Seguro under the key
            // "tam".
            El("tbLarg").TextChanged += new TextChangedEventHandler((o, e) => Ui.Seguro("tam", Total));
            El("tbAlt").TextChanged  += new TextChangedEventHandler((o, e) => Ui.Seguro("tam", Total));
        }

        // Medidas escolhidas, em mm: a altura vazia vale 0 (= automática).
        private void Medidas(out double larg, out double alt)
        {
            larg = Num("tbLarg", 1000);
            // A width below 50 mm, including 0, falls back to 1000 mm.
            if (larg < 50) larg = 1000;
            alt = 0;
            // Blank, whitespace-only or null text leaves the height at 0, which means automatic.
            if (((string)El("tbAlt").Text ?? "").Trim().Length > 0)
            {
                alt = Num("tbAlt", 0);
                // A typed height below 30 mm also falls back to automatic.
                if (alt < 30) alt = 0;
            }
        }
        // Escala que cabe nas medidas (a menor entre largura e altura) e tamanho da página (mm).
        private static void Escala(double larg, double alt, double altBase, out double k, out double paginaAlt)
        {
            // For width 1000 and altBase 300: k = 1000 / 210 ≈ 4.762, and the automatic height is
            // ceil(300 · 4.762) = 1429 mm.
            k = larg / Larg;
            // With a fixed height of 800, k = min(4.762, 800 / 300) ≈ 2.667, so both sides fit,
            // and the page height stays 800.
            if (alt > 0) k = Math.Min(k, alt / altBase);
            paginaAlt = alt > 0 ? alt : Math.Ceiling(altBase * k);
        }

        public override void AoAbrir() => Listar();

        private static IEnumerable<object> Colecao(object col)
        {
            if (col == null) yield break;
            int n = 0;
            // Count is read dynamically; if that throws, n stays 0 and nothing is yielded.
            try { n = (int)((dynamic)col).Count; } catch { }
            // Indexes run from 1 through Count inclusive.
            for (int i = 1; i <= n; i++)
            {
                dynamic it = null;
                // Items whose lookup throws or returns null are skipped, so fewer than Count may
                // be yielded.
                try { it = Cdr.Item(col, i); } catch { }
                if (it != null) yield return it;
            }
        }
    }
}
