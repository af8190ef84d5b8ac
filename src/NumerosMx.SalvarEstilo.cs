/*
 * Saves digit drawings selected in CorelDRAW as a numbers style, one SVG per digit. If troca has
 * entries and estilo names an existing folder under Pastas.Numeros, the work goes to
 * SalvarComCores instead. Otherwise the selection is split into clusters and a dialog asks for the
 * collection, subcollection and digit order. Cluster i is then written as ordem[i].svg, with every
 * cluster using one scale factor. Finally colecao and sub are set to the saved style, the view is
 * redrawn and the saved count is reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BriveVo
{
    // NÚMEROS — o usuário desenha os dígitos lado a lado no CorelDRAW (0..9, nessa ordem), agrupa as partes de cada número (Ctrl+G) e salva. O BriveVo separa os dígitos e cada um vira um SVG na pasta da coleção/subcoleção, em configuracao/numeros.
    #region NumerosMx

    internal sealed partial class NumerosMx : Ferramenta
    {
        private void SalvarEstilo()
        {
            if (troca.Count > 0 && estilo.Length > 0 && System.IO.Directory.Exists(System.IO.Path.Combine(Pastas.Numeros, estilo)))
            {
                SalvarComCores();
                return;
            }
            // With no open document the list is empty, so the warning below is shown.
            var sel = Cdr.TemDoc ? Cdr.Selecao() : new List<object>();
            if (sel.Count == 0) { Dialogo.Avisar("Salvar estilo", "Selecione no CorelDRAW os dígitos de 0 a 9 lado a lado (agrupe as partes de cada dígito com Ctrl+G) e clique em SALVAR ESTILO de novo.", "salvar"); return; }
            // One bitmap anywhere in the selection cancels the whole save before any clustering.
            foreach (var s in sel) if (Cdr.TemBitmap(s)) { Dialogo.Avisar("Salvar estilo", "A seleção tem imagem (bitmap). Os estilos guardam só vetores.", null); return; }
            List<List<object>> clusters;
            // Later, cluster index i is paired with ordem[i], so the order Clusters returns
            // decides which file each drawing becomes.
            using (new Cdr.Mm()) clusters = Clusters(sel);
            var cols = Colecoes().Keys.ToList();
            bool temCols = cols.Count > 0;
            // Collection names are escaped with Ui.Esc. With no collections, the
            // existing-collection radio and combo start disabled and the new-collection radio
            // starts checked.
            var xaml = "<StackPanel Margin='0,6,0,0'><TextBlock Text='" + clusters.Count + (clusters.Count == 1 ? " dígito encontrado" : " dígitos encontrados") + " na seleção.' Foreground='{DynamicResource CorSuave}' FontSize='12.5' Margin='0,0,0,12'/>" +
                "<RadioButton Name='rbExistente' GroupName='dlgcol' Content='Adicionar a uma coleção existente'" + (temCols ? " IsChecked='True'" : " IsEnabled='False'") + " Margin='0,0,0,8'/>" +
                "<ComboBox Name='cbCol' Margin='26,0,0,12'" + (temCols ? "" : " IsEnabled='False'") + ">" + string.Join("", cols.Select(c => "<ComboBoxItem Content='" + Ui.Esc(c) + "'/>")) + "</ComboBox>" +
                "<RadioButton Name='rbNova' GroupName='dlgcol' Content='Criar nova coleção'" + (temCols ? "" : " IsChecked='True'") + " Margin='0,0,0,8'/>" +
                "<TextBox Name='tbNova' Margin='26,0,0,14'" + (temCols ? " IsEnabled='False'" : "") + "/>" +
                "<Grid><Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width='12'/><ColumnDefinition/></Grid.ColumnDefinitions>" +
                "<StackPanel>" + Xb.Rot("Subcoleção", "(efeito)") + "<TextBox Name='dlgFoco' Text='Normal'/></StackPanel>" +
                "<StackPanel Grid.Column='2'>" + Xb.Rot("Ordem dos dígitos", null) + "<TextBox Name='tbOrdem' Text='0123456789'/></StackPanel></Grid></StackPanel>";
            string col = null, fg = null, ordem = null;
            if (!Dialogo.Abrir("Salvar estilo", null, xaml, "Salvar", "salvar", false,
                r => {
                    // Preselects the current colecao, ignoring case. If it is absent, FindIndex
                    // gives -1 and Math.Max turns that into the first item.
                    dynamic cb = Ui.Achar(r, "cbCol"); if (temCols) cb.SelectedIndex = Math.Max(0, cols.FindIndex(c => string.Equals(c, colecao, StringComparison.OrdinalIgnoreCase)));
                    // One handler serves both radios. The combo stays disabled when there are no
                    // collections, and a failed Focus call is ignored.
                    System.Windows.RoutedEventHandler h = (o, e) => { bool novo = ((dynamic)Ui.Achar(r, "rbNova")).IsChecked == true; ((dynamic)Ui.Achar(r, "tbNova")).IsEnabled = novo; cb.IsEnabled = !novo & temCols; if (novo) try { ((dynamic)Ui.Achar(r, "tbNova")).Focus(); } catch { } };
                    ((dynamic)Ui.Achar(r, "rbExistente")).Checked += h; ((dynamic)Ui.Achar(r, "rbNova")).Checked += h; },
                r => {
                    // The names are cleaned with LogoMx.Limpar first, so a name that cleans down
                    // to nothing counts as empty.
                    if (((dynamic)Ui.Achar(r, "rbNova")).IsChecked == true) col = LogoMx.Limpar((string)((dynamic)Ui.Achar(r, "tbNova")).Text);
                    else { dynamic item = ((dynamic)Ui.Achar(r, "cbCol")).SelectedItem; col = item == null ? "" : LogoMx.Limpar((string)item.Content); }
                    if (col.Length == 0) throw new AvisoException("Escolha a coleção ou dê um nome à nova.");
                    fg = LogoMx.Limpar((string)((dynamic)Ui.Achar(r, "dlgFoco")).Text);
                    if (fg.Length == 0) throw new AvisoException("Dê um nome à subcoleção (ex.: Normal, Sombra).");
                    // Non-digit characters are dropped, so "0 1 2" becomes "012". Repeated digits
                    // are kept, and with "00" the second cluster writes over the first 0.svg.
                    ordem = new string(((string)((dynamic)Ui.Achar(r, "tbOrdem")).Text ?? "").Where(char.IsDigit).ToArray());
                    if (ordem.Length == 0) ordem = "0123456789";
                    // The digit count must equal the cluster count. For example, 9 clusters
                    // against the default order of 10 digits is refused.
                    if (clusters.Count != ordem.Length) throw new AvisoException("Achei " + clusters.Count + " dígito(s) na seleção e a ordem tem " + ordem.Length + ". Separe os dígitos e agrupe as partes de cada um (Ctrl+G).");
                    // A subcollection path shipped with the plugin cannot be reused.
                    if (DoPlugin(System.IO.Path.Combine(col, fg))) throw new AvisoException("Essa subcoleção vem com o plugin. Use outro nome.");
                }, false)) return;
            var d = Pastas.Criar(System.IO.Path.Combine(Pastas.Numeros, col, fg));
            int ok = 0; double emMm = 100;
            using (new Cdr.Mm()) { 
                // tamanho coerente entre os dígitos: define a altura comum a partir do maior (todos na mesma escala)
                double maxAltura = 0;
                foreach (var cl in clusters) { dynamic forma0 = Cdr.App.CreateShapeRange(); foreach (var s in cl) forma0.Add(s); double x, y, wd, hd; Cdr.Caixa(forma0, out x, out y, out wd, out hd); maxAltura = Math.Max(maxAltura, hd); }
                // The same factor goes to every digit. For example, if the tallest cluster is 20
                // mm high, sNorm = 100 / 20 = 5. A height of 0 falls back to a factor of 1.
                double sNorm = maxAltura > 0 ? emMm / maxAltura : 1;
                // ok counts only the digits whose export returned true.
                for (int i = 0; i < clusters.Count; i++) if (Cdr.SvgDaSelecao(clusters[i], System.IO.Path.Combine(d, ordem[i] + ".svg"), emMm, null, sNorm)) ok++;
            }
            // The view switches to the new style even when some digits failed.
            colecao = col; sub = fg; Desenhar();
            if (ok < clusters.Count) Aviso("Só consegui salvar " + ok + " de " + clusters.Count + " dígitos.", false);
            else Aviso("Estilo " + col + " · " + fg + " salvo (" + ok + " dígitos, com as cores).", true);
        }
    }
    #endregion
}
