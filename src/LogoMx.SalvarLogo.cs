/*
 * Saves the vector selection of the open drawing as an SVG file in a collection folder under the
 * logos library. The selection is checked for content and bitmaps, then exported to a temporary
 * SVG. That file feeds both the dialog preview and the final copy. The dialog offers existing
 * collection folders or a new one: its first callback wires the controls and its second validates
 * input and sets the destination path. Cancelling deletes the temporary file. Saving copies it
 * into place, deletes it, then remembers the collection, selects the new file and redraws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BriveVo
{
    sealed partial class LogoMx : Ferramenta
    {
        void SalvarLogo()
        {
            // With no document open the list is empty, so the same warning covers both cases.
            var sel = Cdr.TemDoc ? Cdr.Selecao() : new List<object>();
            if (sel.Count == 0)
            { Dialogo.Avisar("Salvar logo", "Selecione no CorelDRAW o logo (em vetor) que você quer guardar para usar nos próximos projetos e clique em SALVAR LOGO de novo.", "enviar_selecao"); return; }
            // Any bitmap anywhere in the selection aborts before anything is exported or written.
            foreach (dynamic o in sel)
                if (Cdr.TemBitmap(o)) { Dialogo.Avisar("Salvar logo", "A seleção tem imagem (bitmap). A biblioteca guarda só logos em vetor.", null); return; }

            // The tick count makes the temporary name distinct on each call.
            string tmp = Path.Combine(Pastas.Temp, "envio_" + DateTime.Now.Ticks + ".svg");
            bool ok;
            // The export runs inside a Cdr.Mm scope that is disposed right after it, even if the
            // export throws.
            using (new Cdr.Mm()) ok = Cdr.SvgDaSelecao(sel, tmp, 100, null, 0);
            if (!ok || Svg.Arquivo(tmp).Vazio) throw new AvisoException("Não consegui ler o vetor da seleção.");

            string nome = "";
            // Reading the name through dynamic can fail on some objects; a failure leaves the
            // empty string, which the next check replaces.
            try { nome = (string)((dynamic)sel[0]).Name; } catch { }
            // Blank names and names with generic prefixes become "Logo " plus day-month and
            // hour-minute, so "Grupo 3" saved at 14:05 gets "Logo" followed by the date and
            // "1405".
            if (string.IsNullOrWhiteSpace(nome) || nome.StartsWith("Logo MX") || nome.StartsWith("Grupo") || nome.StartsWith("Group") || nome.StartsWith("Curva") || nome.StartsWith("Curve"))
                nome = "Logo " + DateTime.Now.ToString("dd-MM HHmm");

            // Collections are the subfolder names, sorted case-insensitively; combo items follow
            // this order, so list indexes match combo indexes.
            var cols = Directory.GetDirectories(Pastas.Logos).Select(Path.GetFileName).OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
            bool temCols = cols.Count > 0;

            string xaml =
                "<Grid Margin='0,6,0,0'>" +
                  "<Grid.ColumnDefinitions><ColumnDefinition Width='84'/><ColumnDefinition/></Grid.ColumnDefinitions>" +
                  "<Border Width='74' Height='74' VerticalAlignment='Top' HorizontalAlignment='Left' CornerRadius='8' Background='{DynamicResource CorPrevia}' Padding='6'>"
                  + Svg.Arquivo(tmp).Xaml(60, 60, "escuro") +
                  "</Border>" +
                  "<StackPanel Grid.Column='1'>" + Xb.Rot("Nome do logo") +
                    "<TextBox Name='dlgFoco' Text='" + Ui.Esc(nome) + "'/>" +
                  "</StackPanel>" +
                "</Grid>" +
                "<StackPanel Margin='0,14,0,0'>" +
                  "<RadioButton Name='rbExistente' GroupName='dlgcol' Content='Adicionar a uma coleção existente'" + (temCols ? " IsChecked='True'" : " IsEnabled='False'") + " Margin='0,0,0,8'/>" +
                  "<ComboBox Name='cbCol' Margin='26,0,0,12'" + (temCols ? "" : " IsEnabled='False'") + ">" + string.Join("", cols.Select(c => "<ComboBoxItem Content='" + Ui.Esc(c) + "'/>")) + "</ComboBox>" +
                  "<RadioButton Name='rbNova' GroupName='dlgcol' Content='Criar nova coleção'" + (temCols ? "" : " IsChecked='True'") + " Margin='0,0,0,8'/>" +
                  "<TextBox Name='tbNova' Margin='26,0,0,0'" + (temCols ? " IsEnabled='False'" : "") + "/>" +
                "</StackPanel>";

            string destino = null, col = null;
            if (!Dialogo.Abrir("Salvar logo", null, xaml, "Salvar", "aplicar", false, r =>
            {
                var cb = Ui.Achar(r, "cbCol");
                // Preselects the last used collection; FindIndex returns -1 when none matches, and
                // Math.Max turns that into the first item.
                if (temCols) ((dynamic)cb).SelectedIndex = Math.Max(0, cols.FindIndex(c => c.Equals(chip, StringComparison.OrdinalIgnoreCase)));
                // Shared by both radio buttons: it enables only the input for the chosen option
                // and keeps the combo disabled when no collections exist.
                var alt = new System.Windows.RoutedEventHandler((o, e) =>
                {
                    bool nova = ((dynamic)Ui.Achar(r, "rbNova")).IsChecked == true;
                    ((dynamic)Ui.Achar(r, "tbNova")).IsEnabled = nova;
                    ((dynamic)cb).IsEnabled = !nova && temCols;
                    if (nova) { try { ((dynamic)Ui.Achar(r, "tbNova")).Focus(); } catch { } }
                });
                dynamic rE = Ui.Achar(r, "rbExistente"), rN = Ui.Achar(r, "rbNova");
                rE.Checked += alt;
                rN.Checked += alt;
            }, r =>
            {
                // Names are passed through Limpar before use; a name left empty after that is
                // rejected.
                string novoNome = Limpar((string)((dynamic)Ui.Achar(r, "dlgFoco")).Text);
                if (string.IsNullOrEmpty(novoNome)) throw new AvisoException("Dê um nome ao logo.");
                bool usaNova = ((dynamic)Ui.Achar(r, "rbNova")).IsChecked == true;
                if (usaNova)
                    { col = Limpar((string)((dynamic)Ui.Achar(r, "tbNova")).Text); if (string.IsNullOrEmpty(col)) throw new AvisoException("Dê um nome à nova coleção."); }
                else
                {
                    var item = ((dynamic)Ui.Achar(r, "cbCol")).SelectedItem;
                    col = item != null ? Limpar((string)item.Content) : "";
                    if (string.IsNullOrEmpty(col)) throw new AvisoException("Escolha a coleção.");
                }
                destino = Path.Combine(Pastas.Criar(Path.Combine(Pastas.Logos, col)), novoNome + ".svg");
                // On a clash the time is appended once, so an existing "Logo.svg" leads to "Logo
                // 143005.svg".
                if (File.Exists(destino)) destino = Path.Combine(Path.GetDirectoryName(destino), novoNome + " " + DateTime.Now.ToString("HHmmss") + ".svg");
            }, false))
            { try { File.Delete(tmp); } catch { } return; }

            File.Copy(tmp, destino);
            try { File.Delete(tmp); } catch { }
            // Remembering the collection makes the next save preselect it, and selecting the new
            // file before redrawing lets the grid show it as chosen.
            chip = col;
            grade.Selecionado = destino;
            Desenhar();
            Aviso("“" + Path.GetFileNameWithoutExtension(destino) + "” salvo em " + col + ".", true);
        }
    }
}
