/*
 * Rebuilds the palette selection list from the open palettes, keeping them in the shared paletas
 * field. With none open, it shows a notice and disables generation. Otherwise each palette gets a
 * checkbox named by its index, and checking or unchecking any box reruns Total.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo {
    sealed partial class ProvaCor : Ferramenta {


        // lista de paletas abertas
        void Listar() {
            paletas = PaletasAbertas();
            // Clearing txTotal and disabling btGerar stops a previous list's total or generate
            // button from staying active.
            if (paletas.Count == 0) {
                El("lista").Content = Ui.Parse("<Border xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' CornerRadius='10' Padding='14'><TextBlock Text='Nenhuma paleta aberta. Abra em Janela › Paletas.' Foreground='{DynamicResource CorSuave}' FontSize='12.5' TextAlignment='Center' TextWrapping='Wrap'/></Border>");
                El("txTotal").Text = "";
                El("btGerar").IsEnabled = false;
                return;
            }
            var sb = new StringBuilder("<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>");
            for (int i = 0; i < paletas.Count; i++)
                sb.Append(Xb.Check("ck" + i, paletas[i].Nome, true, paletas[i].Total + (paletas[i].Total == 1 ? " cor" : " cores")));
            dynamic stack = Ui.Parse(sb.Append("</StackPanel>").ToString());
            for (int i = 0; i < paletas.Count; i++) {
                // Names ck0, ck1, … follow paletas order, so box i stands for paletas[i].
                var cb = Ui.Achar(stack, "ck" + i);
                if (cb != null) {
                    cb.Checked += new RoutedEventHandler((o, e) => Ui.Seguro("total", Total));
                    cb.Unchecked += new RoutedEventHandler((o, e) => Ui.Seguro("total", Total));
                }
            }
            El("lista").Content = stack;
            El("btGerar").IsEnabled = true;
            // Computes the starting total, since the handlers were attached after the boxes were
            // already checked.
            Total();
        }
    }
}
