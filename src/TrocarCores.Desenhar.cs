/*
 * Rebuilds the color panel from the tool's fields: one swatch button per entry in cores, built as
 * XAML text, parsed and wired to clicks, then the current and new color previews. Clicking a
 * swatch sets atual, clears alvoNova and reruns Desenhar, so every selection redraws the whole
 * panel.
 */
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    internal sealed partial class TrocarCores : Ferramenta
    {
        private void Desenhar()
        {
            El("txLista").Text = cores.Count == 1 ? "1 cor" : cores.Count + " cores";
            var sb = new System.Text.StringBuilder(
                "<WrapPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>");
            for (int i = 0; i < cores.Count; i++)
            {
                var c = cores[i]; bool sel = (c == atual);
                sb.Append("<Button Name='c" + i + "' Style='{DynamicResource Amostra}' Width='30' Height='30' Margin='0,0,12,8' Background='" + c.Hex + "'"
                    + (sel ? " Tag='sel'" : "") + " ToolTip='" + Ui.Esc(c.Rotulo + "  (" + c.Qtd + "×)") + "'/>");
            }
            // With no colors, the hint depends on escopo: "sel" asks for a click on a piece, any
            // other scope reports no solid colors.
            if (cores.Count == 0)
                sb.Append("<TextBlock Text='" + (escopo == "sel" ? "Clique numa peça no CorelDRAW." : "Nenhuma cor sólida encontrada.") + "' Foreground='{DynamicResource CorSuave}' FontSize='12.5' Margin='0,4,0,10'/>");
            sb.Append("</WrapPanel>");

            object mock = Ui.Parse(sb.ToString());
            // Each handler captures the loop-local c, so every button selects its own color rather
            // than the last one.
            for (int i = 0; i < cores.Count; i++) { var c = cores[i]; Ui.Clique(mock, "c" + i, () => { atual = c; alvoNova = false; Desenhar(); }); }
            var host = El("lista"); host.Children.Clear(); host.Children.Add(mock);

            // atual + nova
            El("swAtual").Background = Ui.Pincel(atual != null ? atual.Hex : "#3a3734");
            El("txAtual").Text = atual != null ? atual.Rotulo : (escopo == "sel" ? "Clique numa peça" : "—");

            string nh = (novaCorel == null) ? null : Cdr.Hex(novaCorel);
            El("swNova").Background = Ui.Pincel(nh ?? "#3a3734");
            string nome = (novaCorel != null) ? (Cdr.Nome(novaCorel) as string) : null;
            // A non-empty name wins over the hex; without a new color, the prompt text shows.
            El("txNova").Text = (novaCorel != null) ? ((nome != null && nome.Length > 0) ? nome : nh) : "Clique para escolher";
            // Swapping is enabled only once a current color is chosen.
            El("btPermutar").IsEnabled = (atual != null);
            Marcar();
        }
    }
}
