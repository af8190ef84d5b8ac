/*
 * Builds the markup for a panel that sets up cut lines, bleeds and guide lines, and wires its
 * buttons to actions. Corpo joins two cards made by Cartao (cut line, then bleed), the apply
 * buttons, a show/hide and remove row, a note, and a separate guide-line card. Ligar then binds
 * handlers by control name, so each name passed to Clique must match a Name written into that
 * markup. The show/hide and remove handlers work on the object list that Nossas passes in.
 */
using System;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
        internal const string NomeCorte = "Linha de Corte";
        /// <summary>
        /// Also used as the bleed card's title in Corpo.
        /// </summary>
        internal const string NomeSangria = "Sangria";
        private object corCorte;
        private object corSang;
        private object corGuia;
        private static object estTraco;
        private static object estPonto;
        private static object estCheio;

        public override string Titulo => "Sangria e corte";
        /// <summary>
        /// Each label from Xb.Rot has its bottom margin swapped for zero margin and vertical
        /// centring, so it lines up with the control beside it in the 64-wide label column. The
        /// stored guide thickness is read through Config with "1,0" as its default, and EstiloGuia
        /// supplies which of the three style options starts selected.
        /// </summary>
        protected override string Corpo => Cartao("ckCorte", "Linha de corte", "txCorte",
                "CutContour · 0,0762 mm", "btCorCorte", "#e6007e",
                "Cor da linha de corte (paleta do CorelDRAW)",
                Xb.Rot("Cantos", null).Replace("Margin='0,0,0,4'", "Margin='0' VerticalAlignment='Center'"),
                Xb.Seletor("cantos", new[] { "rbReto", "rbRedondo" }, new[] { "Reto", "Arredondado" }, 1, 30d))
            + Cartao("ckSang", NomeSangria, "txSang", "Preto 70% · acompanha a peça", "btCorSang", "#4d4d4d",
                "Cor da sangria (paleta do CorelDRAW)",
                Xb.Rot("Largura", null).Replace("Margin='0,0,0,4'", "Margin='0' VerticalAlignment='Center'"),
                Xb.Campo("tbSang", "3", "mm", 0d, Double.NaN, null))
                .Replace("Margin='0'>", "Margin='0,8,0,0'>")   // segundo cartao com respiro do primeiro
            + Xb.Linha(16d, Xb.Bt("btAplicar", "Aplicar na seleção", "pri", "aplicar", null, true))
            + Xb.Linha(
                Xb.Bt("btMostrar", "Mostrar / ocultar", "sec", "olho", "Mostra ou esconde as linhas de corte e sangrias da seleção (ou da página)", true),
                Xb.Bt("btRemover", "Remover", "sec", "lixeira", "Apaga as linhas de corte e sangrias criadas pelo BriveVo na seleção", true))
            + Xb.Info("Selecione as peças. Peça só de linhas usa a cor da sangria; peça com cor ou arte em PowerClip leva a própria cor/arte pra sangria. Aplicar de novo substitui o que já existe.")
            + Xb.Secao("Linha Guia", null, null, 22d, false)
            + Xb.Cartao("<StackPanel><Grid><Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>"
                + "<StackPanel VerticalAlignment='Center'><TextBlock Text='Cor' FontSize='13' FontWeight='SemiBold'/><TextBlock Name='txGuia' Text='Guidelines · 100%' FontSize='11' Foreground='{DynamicResource CorSuave}' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap'/></StackPanel>"
                + "<ContentControl Grid.Column='1' Focusable='False'>" + Xb.Cor("btCorGuia", "#31b25e", 30d, "Cor da linha guia (paleta do CorelDRAW)", false) + "</ContentControl></Grid>"
                + "<Border Height='1' Background='{DynamicResource CorLinha}' Margin='0,12,0,10'/>"
                + "<Grid Margin='0,0,0,8'><Grid.ColumnDefinitions><ColumnDefinition Width='64'/><ColumnDefinition/></Grid.ColumnDefinitions>"
                + Xb.Rot("Espessura", null).Replace("Margin='0,0,0,4'", "Margin='0' VerticalAlignment='Center'") + "<ContentControl Grid.Column='1' Focusable='False'>" + Xb.Campo("tbGuiaEsp", Config.Ler("guia_espessura", "1,0"), "pt", 0.5, 0.1, null) + "</ContentControl></Grid>"
                + "<Grid><Grid.ColumnDefinitions><ColumnDefinition Width='64'/><ColumnDefinition/></Grid.ColumnDefinitions>"
                + Xb.Rot("Estilo", null).Replace("Margin='0,0,0,4'", "Margin='0' VerticalAlignment='Center'") + "<ContentControl Grid.Column='1' Focusable='False'>" + Xb.Seletor("guiaEstilo", new[] { "rbGuiaTraco", "rbGuiaPonto", "rbGuiaCheia" }, new[] { "— —", "· · ·", "——" }, EstiloGuia(), 30d) + "</ContentControl></Grid>"
                + "</StackPanel>", null, "14", "0,0,0,8")
            + Xb.Linha(8d, Xb.Bt("btAplicarGuia", "Aplicar na seleção", "pri", "aplicar", null, true));

        /// <summary>
        /// Lays out one card: a toggle in an auto-width column, the title and a trimmed one-line
        /// subtitle in the middle, and the colour button on the right, then a divider and a row
        /// holding the label and the adjustment control. The title, subtitle name and subtitle text
        /// go unescaped into single-quoted attributes, so they must not contain an apostrophe.
        /// </summary>
        private static string Cartao(string chave, string titulo, string nomeSub, string sub, string btCor,
            string cor, string dicaCor, string rot, string ajuste)
        {
            return Xb.Cartao(
                "<StackPanel><Grid><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>"
                + Xb.Chave(chave, true)
                + "<StackPanel Grid.Column='1' Margin='12,0,8,0' VerticalAlignment='Center'><TextBlock Text='" + titulo + "' FontSize='13' FontWeight='SemiBold'/><TextBlock Name='" + nomeSub + "' Text='" + sub + "' FontSize='11' Foreground='{DynamicResource CorSuave}' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap'/></StackPanel>"
                + "<ContentControl Grid.Column='2' Focusable='False'>" + Xb.Cor(btCor, cor, 30d, dicaCor, false) + "</ContentControl></Grid>"
                + "<Border Height='1' Background='{DynamicResource CorLinha}' Margin='0,12,0,10'/>"
                + "<Grid><Grid.ColumnDefinitions><ColumnDefinition Width='64'/><ColumnDefinition/></Grid.ColumnDefinitions>"
                + rot + "<ContentControl Grid.Column='1' Focusable='False'>" + ajuste + "</ContentControl></Grid>"
                + "</StackPanel>", null, "14", "0,0,0,8");
        }

        /// <summary>
        /// Each handler is looked up by the control name used in Corpo.
        /// </summary>
        protected override void Ligar()
        {
            Clique("btAplicar", () => Aplicar());
            Clique("btCorCorte", () => EscolherCor(true));
            Clique("btCorSang", () => EscolherCor(false));
            Clique("btAplicarGuia", () => AplicarGuia());
            Clique("btCorGuia", () => EscolherCorGuia());
            Clique("btMostrar", () => Nossas(l =>
            {
                // Visibility is toggled as a group: if any object is visible, all are hidden,
                // otherwise all are shown. For example, with three objects of which one is
                // visible, mostrar becomes false and all three are hidden. An empty list leaves
                // mostrar true.
                bool mostrar = true;
                // Objects whose Visible cannot be read are skipped by the empty catch and do not
                // affect the choice.
                foreach (object o in l) { try { if ((bool)((dynamic)o).Visible) { mostrar = false; break; } } catch { } }
                // A failed assignment on one object does not stop the rest.
                foreach (object o in l) { try { ((dynamic)o).Visible = mostrar; } catch { } }
                Aviso(mostrar ? "Linhas de corte e sangrias visíveis." : "Linhas de corte e sangrias ocultas.", null);
            }));
            Clique("btRemover", () => Nossas(l =>
            {
                // The using block covers only the deletions, so they are grouped under one undo
                // entry, and the message is shown after that scope closes.
                using (new Cdr.Desfazer("Remover corte e sangria"))
                foreach (object o in l) { try { ((dynamic)o).Delete(); } catch { } }
                // The reported count is the size of the list, including any objects whose Delete
                // threw.
                Aviso(l.Count + " objeto(s) removido(s).", true);
            }));
        }
    }
}
