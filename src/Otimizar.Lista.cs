/*
 * Builds the parts list as one XAML string, parses it into a panel, then wires each visible row's
 * checkbox and quantity box back to its entry in pecas. Only the first five rows are shown unless
 * mostrarTodas is set, and a link flips that flag and rebuilds the list. Row controls are found by
 * the names pk and pq plus the row index, so both loops must cover the same rows.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        private void Lista()
        {
            // Nothing is built or replaced while Raiz is null.
            if(Raiz == null) return;
            int ent = pecas.Where(p => p.Incluir).Sum(p => p.Qtd);
            // For quantities 3 (included) and 2 (excluded), this reads "3 de 5 entram"; an empty
            // list gives an empty text.
            El("txPecasInfo").Text = pecas.Count == 0 ? "": ent + " de " + pecas.Sum(p => p.Qtd) + " entram";
            var sp = new StringBuilder("<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>");
            if(pecas.Count == 0)
                sp.Append("<Border BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' CornerRadius='10' Padding='14'><TextBlock Text='Selecione as peças no CorelDRAW e clique em Atualizar.' Foreground='{DynamicResource CorSuave}' FontSize='12.5' TextAlignment='Center'/></Border>");
            else
            {
                sp.Append("<Border Style='{DynamicResource Cartao}' Padding='12,4'><StackPanel>");
                // This count must equal cV below, or the lookups would ask for rows that were
                // never emitted.
                int cN = mostrarTodas ? pecas.Count: Math.Min(5, pecas.Count);
                for(int i=0;i<cN;i++)
                {
                    Peca p = pecas[i];
                    if(i>0)
                        sp.Append("<Border Height='1' Background='{DynamicResource CorLinha}'/>");
                    sp.Append("<Grid Height='44'" + (p.Incluir ? "": " Opacity='0.55'") + "><Grid.ColumnDefinitions><ColumnDefinition Width='26'/><ColumnDefinition Width='48'/><ColumnDefinition/><ColumnDefinition Width='72'/></Grid.ColumnDefinitions>");
                    sp.Append("<CheckBox Name='pk" + i + "' IsChecked='" + (p.Incluir ? "True": "False") + "' VerticalAlignment='Center'/>");
                    sp.Append("<Border Grid.Column='1' Width='40' Height='32' CornerRadius='6' Background='{DynamicResource CorPrevia}' Padding='4' HorizontalAlignment='Left'>" + Miniatura(p) + "</Border>");
                    // The name goes through Ui.Esc because it sits inside a single-quoted
                    // attribute; a W of 850 becomes 85.0 before formatting.
                    sp.Append("<StackPanel Grid.Column='2' VerticalAlignment='Center' Margin='2,0,6,0'><TextBlock Text='" + Ui.Esc(p.Nome) + "' FontSize='12.5' FontWeight='Medium' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap'/>" + (p.TemCorte ? "<TextBlock Text='" + Ui.Br(p.W / 10d, "0.0") + " × " + Ui.Br(p.H / 10d, "0.0") + " cm' FontSize='10' Foreground='" + Estilos.Apagado + "'/>": "<StackPanel Orientation='Horizontal'>" + Icones.Xaml("aviso", 11d, "#ff9933", "#2d2b28") + "<TextBlock Text='sem linha de corte' FontSize='10' Foreground='{DynamicResource CorLaranja}' Margin='4,0,0,0'/></StackPanel>") + "</StackPanel>");
                    sp.Append("<Grid Grid.Column='3' Height='28'><TextBox Name='pq" + i + "' Text='" + p.Qtd + "' Height='28' Padding='8,0,30,0'/><TextBlock Text='×' Foreground='" + Estilos.Apagado + "' HorizontalAlignment='Right' VerticalAlignment='Center' Margin='0,0,10,0' IsHitTestVisible='False'/></Grid></Grid>");
                }
                sp.Append("</StackPanel></Border>");
                if(pecas.Count > 5)
                    sp.Append("<Grid HorizontalAlignment='Center' Margin='0,8,0,0'>" + Xb.Link("btTodas", mostrarTodas ? "Mostrar menos": ("Ver as " + pecas.Count + " peças")) + "</Grid>");
            }
            sp.Append("</StackPanel>");
            dynamic panel = Ui.Parse(sp.ToString()); int cV = mostrarTodas ? pecas.Count: Math.Min(5, pecas.Count);
            for(int i=0;i<cV;i++)
            {
                // Copying the row and index per pass makes each handler act on its own piece.
                Peca p = pecas[i]; int k = i;
                dynamic chk = Ui.Achar(panel, "pk" + k); dynamic txq = Ui.Achar(panel, "pq" + k);
                // Changing inclusion clears res and calls Lista again, which replaces the whole
                // panel and attaches new handlers.
                RoutedEventHandler oc = (o,e) => Ui.Seguro("peca", () => { p.Incluir = chk.IsChecked == true; res = null; Lista(); PreviaConfig(); });
                chk.Click += oc;
                // The typed value is rounded and clamped, so 2.6 becomes 3 and negatives become 0;
                // the box is then rewritten with the stored value. Only the summary text is
                // refreshed here, not the list.
                oc = (o,e) => Ui.Seguro("qtd", () => { p.Qtd = Math.Max(0, (int)Math.Round(Ui.Num((string)txq.Text, 1d))); txq.Text = p.Qtd.ToString(); res = null; El("txPecasInfo").Text = pecas.Where(x => x.Incluir).Sum(x => x.Qtd) + " de " + pecas.Sum(x => x.Qtd) + " entram"; });
                txq.LostFocus += oc;
            }
            // The link exists only when there are more than five pieces, so it is wired only then.
            if(pecas.Count > 5) Ui.Clique(panel, "btTodas", (Action)(() => { mostrarTodas = !mostrarTodas; Lista(); }));
            El("listaPecas").Content = panel;
            DefinirSub(Sub);
        }
    }
}
