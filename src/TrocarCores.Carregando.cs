/*
 * Reads colours for a colour-swap tool and handles the loading state around that read. Percorrer
 * walks each shape on the layers from Camadas(), breaks it into leaf shapes and passes each leaf
 * to a reader. Carregando disables the action buttons and puts a text-and-bar loading panel in the
 * list. Concluir re-enables buttons, restores the selected colour by its CMYK values and redraws.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Transform = System.Windows.Media.Transform;
namespace BriveVo
{
    // -------- 10 · TROCAR CORES ------------------------------------------------
    internal sealed partial class TrocarCores : Ferramenta
    {
        /// <summary>
        /// Returns how many leaves were given to the reader, counted across every layer.
        /// </summary>
        private static int Percorrer(Leitor l)
        {
            int n = 0;
            foreach (dynamic ly in Camadas())
            {
                foreach (dynamic s in ly.Shapes)
                {
                    // If reading Visible throws, the shape is treated as visible and still walked.
                    try { if (!(bool)s.Visible) continue; } catch { }
                    var folhas = new List<dynamic>();
                    Cdr.Folhas(s, folhas);
                    foreach (dynamic f in folhas) { l.Folha(f); n++; }
                }
            }
            return n;
        }
        /// <summary>Diz se a camada está visível e não é auxiliar — guias, grade e
        /// área de trabalho ficam de fora.</summary>
        private static bool CamadaVisivel(dynamic ly)
        {
            try { if (!(bool)ly.Visible) return false; }
            catch { }
            // Each check has its own try, so a layer missing one property still gets the later
            // checks.
            try { if ((bool)ly.IsGuidesLayer || (bool)ly.IsGridLayer) return false; }
            catch { }
            try { if ((bool)ly.IsDesktopLayer) return false; }
            catch { }
            try
            {
                string nm = (string)ly.Name;
                if (nm == "Desktop" || nm == "Área de trabalho" || nm == "Guides" || nm == "Guias" || nm == "Grid" || nm == "Grade") return false;
            }
            catch { }
            return true;
        }
        private void Carregando()
        {
            El("txLista").Text = "lendo…";
            // Each button is disabled on its own, so a missing element does not stop the others.
            foreach (string n in new[] { "btPermutar", "btAtualizar", "btAtual", "btNova" })
            { try { El(n).IsEnabled = false; } catch { } }
            var el = Ui.Parse(
                "<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Width='250' Margin='0,2,0,10'>" +
                "<TextBlock Name='txCarga' Text='Identificando cores do projeto…' Foreground='#e9e4dc' FontSize='12.5' TextTrimming='CharacterEllipsis'/>" +
                "<Grid Height='4' Margin='0,10,0,0'><Border Background='{DynamicResource CorLinha}' CornerRadius='2'/>" +
                "<Border Name='barCarga' Width='4' HorizontalAlignment='Left' Background='{DynamicResource CorLaranja}' CornerRadius='2'/></Grid></StackPanel>");
            // Keeps the panel's text and bar in fields so code outside this method can reach them.
            txCarga = Ui.Achar(el, "txCarga"); barCarga = Ui.Achar(el, "barCarga");
            // Whatever the list showed before is replaced by the loading panel alone.
            dynamic lista = El("lista"); lista.Children.Clear(); lista.Children.Add((UIElement)el);
        }
        private void Concluir()
        {
            foreach (string n in new[] { "btAtualizar", "btAtual", "btNova" })
            { try { El(n).IsEnabled = true; } catch { } }
            // Guarda a cor pela coordenada, não pela instância — ao recontar a leitura dá
            // Cor novos, e o antigo já não está na lista.
            if (atual != null)
            {
                Cor mesma = null;
                // If several colours match, the last match wins.
                foreach (Cor c in cores) if (c.Igual(atual.C, atual.M, atual.Y, atual.K)) mesma = c;
                atual = mesma;
            }
            // If nothing matched, the first colour is chosen. With an empty list, atual stays
            // null.
            if (atual == null && cores.Count > 0) atual = cores[0];
            Desenhar();
        }
    }
}
