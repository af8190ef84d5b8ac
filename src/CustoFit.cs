/*
 * Builds a print-quote calculator: the user enters or measures a piece's width and height in cm, a
 * quantity and a price per m², and each added item gets an area and a total. Items sit in one
 * in-memory list that Lista redraws and Totais sums, applying a clamped discount percentage and a
 * fee. Sizes can come from the CorelDRAW selection (MedirSelecao) or from saved .rmx layout files
 * (Cartelas). The price per m² is written to a text file and reloaded when the handlers are wired.
 * Copiar turns the same figures into plain text for the clipboard.
 */
using System; using System.Collections.Generic; using System.Diagnostics; using System.Globalization; using System.IO; using System.Linq; using System.Text; using System.Windows; using Microsoft.Win32;
namespace BriveVo
{
    internal sealed class CustoFit : Ferramenta
    {
        /// <summary>
        /// Item order here is the row order on screen and the index behind each remove button; only
        /// btLimpar empties it all at once.
        /// </summary>
        readonly List<Item> itens = new List<Item>();
        /// <summary>
        /// Holds the price per m² between sessions; Ligar reads it and SalvarValor writes it.
        /// </summary>
        private string ArqValor { get { return Path.Combine(Pastas.Dados, "calculadora.txt"); } }

        public override string Titulo { get { return "Custo fit"; } }
        /// <summary>
        /// The Name values in this markup (tbW, txTotal, lista, pnCart and the rest) are the keys
        /// later passed to El, so renaming one here means renaming every El call that uses it.
        /// </summary>
        protected override string Corpo { get { return Xb.Cartao("<StackPanel>"
            + Xb.Um(Xb.Rot("Descrição", null), Xb.Campo("tbDesc"), 12)
            + Xb.Par(Xb.Rot("Largura", "(cm)"), Xb.Campo("tbW"), Xb.Rot("Altura", "(cm)"), Xb.Campo("tbH"))
            + Xb.Par(Xb.Rot("Quantidade", null), Xb.Campo("tbQ", "1"), Xb.Rot("Valor por m²", "(R$)"), Xb.Campo("tbV"))
            + Xb.Linha(2, Xb.Bt("btAplicar", "Aplicar", "sec", "aplicar", "Calcula e mostra o resultado antes de adicionar"),
                          Xb.Bt("btAdd", "Adicionar item", "pri", "mais")) + "</StackPanel>", null, "14", "0")
          + "<Border Name='pnPrevia' Visibility='Collapsed' Background='{DynamicResource CorLaranjaFundo}' BorderBrush='{DynamicResource CorLaranja}' BorderThickness='1.2' CornerRadius='10' Padding='14,10' Margin='0,10,0,0'>"
            + "<Grid><StackPanel><TextBlock Text='PRÉVIA DO ITEM' FontFamily='{DynamicResource Titulo}' FontSize='10' FontWeight='SemiBold' Foreground='{DynamicResource CorLaranja}'/>"
            + "<TextBlock Name='txPrevia' FontSize='12.5' FontWeight='Medium' Margin='0,4,0,0'/></StackPanel>"
            + "<TextBlock Name='txPreviaV' FontFamily='{DynamicResource Titulo}' FontSize='22' FontWeight='SemiBold' Foreground='{DynamicResource CorLaranja}' HorizontalAlignment='Right' VerticalAlignment='Center'/></Grid></Border>"
          + Xb.Linha(10, Xb.Bt("btMedir", "Medir seleção", "sec", "regua", "Usar a largura e a altura do que está selecionado no CorelDRAW"),
                        Xb.Bt("btCart", "Cartelas", "sec", "otimizar", "Usar as medidas dos encaixes salvos na ferramenta Impressão"))
          + "<StackPanel Name='pnCart' Visibility='Collapsed' Margin='0,10,0,0'><Grid Margin='0,0,0,6'><TextBlock Text='Encaixes salvos' Style='{DynamicResource Rot}'/>"
            + "<Grid HorizontalAlignment='Right'>" + Xb.Link("btPastaCart", "Abrir pasta") + "</Grid></Grid><ContentControl Name='listaCart' Focusable='False'/></StackPanel>"
          + Xb.Secao("Itens", "", "txQtd") + "<ContentControl Name='lista' Focusable='False'/>"
          + Xb.Secao("Ajustes", null, null, 14, false) + Xb.Par(Xb.Rot("Desconto", "(%)"), Xb.Campo("tbDescPct"), Xb.Rot("Taxa / acréscimo", "(R$)"), Xb.Campo("tbTaxa"))
          + "<UniformGrid Columns='3' Margin='-4,0,-4,0'>" + Metrica("Total m²", "txM2", "0,000", "#ff9933")
          + Metrica("Desconto", "txDesc", "R$ 0,00", "#ff5f52") + Metrica("Taxa", "txTaxa", "R$ 0,00", "#4cc38a") + "</UniformGrid>"
          + "<Border Background='{DynamicResource CorLaranja}' CornerRadius='12' Padding='12,10' Margin='0,8,0,0'><StackPanel HorizontalAlignment='Center'>"
          + "<TextBlock Text='TOTAL A PAGAR' FontFamily='{DynamicResource Titulo}' FontSize='11' FontWeight='SemiBold' Foreground='{DynamicResource CorEscuro}' HorizontalAlignment='Center'/>"
          + "<TextBlock Name='txTotal' Text='R$ 0,00' FontFamily='{DynamicResource Titulo}' FontSize='28' FontWeight='Bold' Foreground='{DynamicResource CorEscuro}' HorizontalAlignment='Center'/></StackPanel></Border>"
          + Xb.Linha(10, Xb.Bt("btCopiar", "Copiar orçamento", "sec", "copiar"), Xb.Bt("btLimpar", "Limpar", "sec", "lixeira")); } }
        /// <summary>
        /// Copies the bounding box of the CorelDRAW selection into the width and height fields;
        /// with no open document the selection counts as empty and only a warning is shown.
        /// </summary>
        private void MedirSelecao()
        {
            var sel = Cdr.TemDoc ? Cdr.Selecao() : new List<object>();
            if (sel.Count == 0) { Dialogo.Avisar("Medir seleção", "Selecione no CorelDRAW os elementos que quer orçar e clique em MEDIR SELEÇÃO de novo. A largura e a altura vêm da seleção; o resto você completa."); return; }
            double x = 0, y = 0, w = 0, h = 0;
            // The box values are divided by 10 for the cm fields, so a box width of 1234.5 is
            // shown as 123.45.
            using (new Cdr.Mm())
            {
                // Every selected object goes into one shape range so Caixa measures the combined
                // box rather than a single shape.
                dynamic rag = Cdr.App.CreateShapeRange();
                foreach (var f in sel) rag.Add(f);
                Cdr.Caixa(rag, out x, out y, out w, out h);
            }
            El("tbW").Text = Ui.Br(w / 10.0, "0.##");
            El("tbH").Text = Ui.Br(h / 10.0, "0.##");
            // descrição pronta a partir do nome da seleção, quando for único
            if (string.IsNullOrWhiteSpace((string)El("tbDesc").Text))
            {
                string nome = "";
                // The name is taken only when exactly one object is selected; any failure while
                // reading Name leaves it empty.
                try { if (sel.Count == 1) nome = (string)((dynamic)sel[0]).Name; } catch { }
                // Names starting with Grupo, Group, Curva or Curve are skipped, so they never
                // become the description.
                if (!string.IsNullOrWhiteSpace(nome) && !nome.StartsWith("Grupo") && !nome.StartsWith("Group") && !nome.StartsWith("Curva") && !nome.StartsWith("Curve")) El("tbDesc").Text = nome;
            }
            // leva o cursor direto para a quantidade
            try { El("tbQ").Focus();
                  El("tbQ").SelectAll(); } catch { }
            Aviso("Medida da seleção: " + Ui.Br(w / 10.0, "0.##") + " × " + Ui.Br(h / 10.0, "0.##") + " cm. Complete a quantidade e o valor.", true); }
        /// <summary>
        /// Builds one metric card; nome becomes the TextBlock Name that Totais fills, rot is shown
        /// uppercased and v is the starting text.
        /// </summary>
        static string Metrica(string rot, string nome, string v, string cor) { return "<Border Style='{DynamicResource Cartao}' Margin='4' Padding='12,8'><StackPanel><TextBlock Text='" + rot.ToUpperInvariant() + "' FontFamily='{DynamicResource Titulo}' FontSize='10' FontWeight='Medium' Foreground='{DynamicResource CorSuave}'/>"
            + "<TextBlock Name='" + nome + "' Text='" + v + "' FontFamily='{DynamicResource Titulo}' FontSize='15' FontWeight='SemiBold' Foreground='" + cor + "' TextWrapping='NoWrap' Margin='0,2,0,0'/></StackPanel></Border>"; }
        protected override void Ligar()
        {
            Clique("btAdd", Adicionar); Clique("btMedir", MedirSelecao); Clique("btAplicar", Previa);
            // Toggles the layouts panel; on each opening the list is rebuilt from disk, so files
            // saved since the last opening show up.
            Clique("btCart", () => { var pn = El("pnCart"); if ((Visibility)pn.Visibility == Visibility.Visible) { pn.Visibility = Visibility.Collapsed; return; } Cartelas(); pn.Visibility = Visibility.Visible; });
            Clique("btPastaCart", () => Process.Start("explorer.exe", "\"" + Pastas.Encaixes + "\""));
            // Clears the items, description and fee but keeps the discount, price per m² and size
            // fields.
            Clique("btLimpar", () => { itens.Clear(); El("tbDesc").Text = ""; El("tbTaxa").Text = ""; Lista(); });
            Clique("btCopiar", Copiar);
            // A change to the price runs Preco, which reprices every item before the totals are
            // computed; a change to the discount or fee only recomputes the totals.
            foreach (var n in new[] { "tbV", "tbDescPct", "tbTaxa" }) { string nome = n; dynamic c = El(nome);
                c.TextChanged += new System.Windows.Controls.TextChangedEventHandler((s, e) => Ui.Seguro("calc", () => { if (nome == "tbV") Preco(); Totais(); })); }
            // The handler is already attached, so loading the saved price fires TextChanged and
            // runs Preco, which writes the same value back to the file.
            try { if (File.Exists(ArqValor)) El("tbV").Text = File.ReadAllText(ArqValor).Trim(); } catch { }
        }
        public override void AoAbrir() { Lista(); }
        /// <summary>
        /// Reads Brazilian or dotted input: spaces are removed and, when a comma is present, dots
        /// count as thousands separators, so "1.234,5" becomes "1234.5", while "12.5" with no comma
        /// is left as it is.
        /// </summary>
        static double N(object t) { string s = ((string)t ?? "").Replace(" ", ""); if (s.Contains(",")) s = s.Replace(".", "").Replace(",", "."); return Ui.Num(s, 0); }
        /// <summary>
        /// Uses pt-BR grouping and a fixed number of decimals: 1234.5 with d = 2 gives "1.234,50".
        /// </summary>
        static string Fmt(double x, int d) { return x.ToString("N" + d, new CultureInfo("pt-BR")); }
        static string R(double x) { return "R$ " + Fmt(x, 2); }
        /// <summary>
        /// Saves the raw field text; write failures are ignored.
        /// </summary>
        void SalvarValor() { try { File.WriteAllText(ArqValor, (string)El("tbV").Text ?? ""); } catch { } }
        /// <summary>
        /// W and H are in cm; Area is in m² and already includes the quantity Q; Total is Area × V.
        /// </summary>
        sealed class Item { public string Desc; public double W, H, Area, V, Total; public int Q; }
        /// <summary>
        /// Worked example: 100 × 50 cm with q = 2 gives 100·50·2 / 10000 = 1 m², and at 40 per m² a
        /// total of 40.
        /// </summary>
        void Novo(string desc, double w, double h, int q, double v) { double a = w * h * q / 10000.0; itens.Add(new Item { Desc = desc, W = w, H = h, Q = q, V = v, Area = a, Total = a * v }); }
        /// <summary>
        /// Uses the same area formula as Novo but adds nothing; bad input raises AvisoException
        /// instead of opening a dialog.
        /// </summary>
        void Previa()
        {
            double w = N(El("tbW").Text), h = N(El("tbH").Text); int q = (int)Math.Round(N(El("tbQ").Text)); double v = N(El("tbV").Text);
            if (w <= 0 || h <= 0 || q <= 0 || v <= 0) throw new AvisoException("Preencha largura, altura, quantidade e valor por m².");
            double m2 = w * h * q / 10000.0;
            El("txPrevia").Text = Fmt(m2, 3) + " m² × " + R(v);
            El("txPreviaV").Text = R(m2 * v);
            El("pnPrevia").Visibility = Visibility.Visible;
        }
        void Adicionar()
        {
            // 1) lê e confere TUDO primeiro — se algo estiver errado, avisa e não faz nada (nem limpa, nem salva)
            string desc = ((string)El("tbDesc").Text ?? "").Trim();
            double w = N(El("tbW").Text), h = N(El("tbH").Text);
            int q = (int)Math.Round(N(El("tbQ").Text)); double v = N(El("tbV").Text);
            var falta = new List<string>();
            if (w <= 0) falta.Add("largura"); if (h <= 0) falta.Add("altura"); if (q <= 0) falta.Add("quantidade"); if (v <= 0) falta.Add("valor por m²");
            // Joins the missing fields the Portuguese way: one name on its own, or several as
            // "largura, altura e valor por m²".
            if (falta.Count > 0) { string falt = falta.Count == 1 ? falta[0] : string.Join(", ", falta.Take(falta.Count - 1)) + " e " + falta[falta.Count - 1]; Dialogo.Avisar("Adicionar item", "Falta preencher: " + falt + "."); return; }
            // An empty description gets a name not yet used in the list: "Novo orçamento", then
            // "Novo orçamento 2", "Novo orçamento 3" and so on.
            if (desc.Length == 0) { desc = "Novo orçamento"; int i = 2; while (itens.Any(x => x.Desc == desc)) desc = "Novo orçamento " + i++; }
            // 2) tudo certo — agora sim adiciona e limpa os campos para o próximo item
            Novo(desc, w, h, q, v);
            // Saves the price just used so it is there at the next start.
            SalvarValor();
            El("tbDesc").Text = ""; El("tbW").Text = ""; El("tbH").Text = ""; El("tbQ").Text = "1"; El("pnPrevia").Visibility = Visibility.Collapsed;
            Lista();
            Aviso("Item adicionado.", true);
            // não mexe no desconto, na taxa nem no valor por m²
        }
        /// <summary>
        /// Applies a new price to every existing item, not only to new ones; zero or unreadable
        /// input is ignored, so a half-typed value does not wipe the totals.
        /// </summary>
        void Preco() { double v = N(El("tbV").Text); if (v <= 0) return; foreach (Item i in itens) { i.V = v; i.Total = i.Area * v; } Lista(); SalvarValor(); }
        /// <summary>
        /// Rebuilds the whole item list from scratch each time, then refreshes the count and the
        /// totals.
        /// </summary>
        void Lista()
        {
            var sb = new StringBuilder("<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>");
            if (itens.Count == 0) sb.Append("<Border BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' CornerRadius='10' Padding='12'><TextBlock Text='Nenhum item adicionado ainda.' Foreground='{DynamicResource CorSuave}' FontSize='12.5' HorizontalAlignment='Center'/></Border>");
            for (int i = 0; i < itens.Count; i++) { Item x = itens[i];
                // Each remove button is named "x" plus its list index, which ties the button to
                // the item at that position.
                sb.Append("<Border Style='{DynamicResource Cartao}' Padding='12,8' Margin='0,0,0,6'><Grid><Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width='Auto'/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions><StackPanel><TextBlock Text='" + Ui.Esc(x.Desc) + "' FontWeight='SemiBold' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap'/><TextBlock Text='" + Fmt(x.W, 1) + " × " + Fmt(x.H, 1) + " cm · " + x.Q + "× · " + Fmt(x.Area, 3) + " m²' Foreground='{DynamicResource CorSuave}' FontSize='11'/></StackPanel><TextBlock Grid.Column='1' Text='" + R(x.Total) + "' FontFamily='{DynamicResource Titulo}' FontSize='13' FontWeight='Medium' VerticalAlignment='Center' Margin='8,0'/><Button Name='x" + i + "' Grid.Column='2' Style='{DynamicResource Passo}' Height='28' ToolTip='Remover'>" + Icones.Xaml("lixeira", 15, "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}") + "</Button></Grid></Border>"); }
            sb.Append("</StackPanel>"); object grid = Ui.Parse(sb.ToString());
            // Because the list is redrawn after every removal, the button names always match the
            // current indices.
            for (int i = 0; i < itens.Count; i++) { int k = i; Ui.Clique(grid, "x" + k, () => { itens.RemoveAt(k); Lista(); }); }
            // Uses "1 item" for a single item and "N itens" for any other count, zero included.
            El("lista").Content = grid; El("txQtd").Text = itens.Count == 1 ? "1 item" : itens.Count + " itens";
            Totais();
        }
        void Totais()
        {
            // The discount is clamped to 0–100 % and a negative fee counts as 0; for example, a
            // subtotal of 200 with 10 % and a fee of 15 gives 200 − 20 + 15 = 195.
            double m2 = itens.Sum(i => i.Area), sub = itens.Sum(i => i.Total);
            double dp = Math.Min(100, Math.Max(0, N(El("tbDescPct").Text))), txa = Math.Max(0, N(El("tbTaxa").Text));
            double desc = sub * dp / 100.0, total = sub - desc + txa;
            El("txM2").Text = Fmt(m2, 3);
            El("txDesc").Text = R(desc);
            El("txTaxa").Text = R(txa);
            El("txTotal").Text = R(total);
        }
        void Cartelas()
        {
            var salvas = new List<KeyValuePair<string, List<double[]>>>();
            // Lists the newest layout files first, by last write time.
            foreach (string a in Directory.GetFiles(Pastas.Encaixes, "*.rmx").OrderByDescending(File.GetLastWriteTime))
            {
                // Each file is parsed on its own; one that fails to read or parse is skipped
                // without a message.
                try { Dictionary<string, object> j = Json.Ler(File.ReadAllText(a)); var l = new List<double[]>();
                      // rw and rh are used when present, otherwise W and H, and the values are
                      // divided by 10 to give cm.
                      foreach (var x in Json.Pegar(j, "cartelas") as System.Collections.IEnumerable ?? new object[0]) { double cw = Convert.ToDouble(Json.Pegar(x, "rw") ?? Json.Pegar(x, "W")), ch = Convert.ToDouble(Json.Pegar(x, "rh") ?? Json.Pegar(x, "H")); l.Add(new[] { cw / 10.0, ch / 10.0 }); }
                      // A layout is listed only if it has at least one cartela; its title is the
                      // JSON "nome" or, failing that, the file name.
                      if (l.Count > 0) salvas.Add(new KeyValuePair<string, List<double[]>>(Json.Texto(j, "nome") ?? Path.GetFileNameWithoutExtension(a), l)); } catch { }
            }
            var sb = new StringBuilder("<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>");
            if (salvas.Count == 0) sb.Append("<TextBlock Text='Nenhum encaixe salvo ainda. Na ferramenta Impressão, encaixe e clique em SALVAR.' Foreground='{DynamicResource CorSuave}' FontSize='11'/>");
            for (int i = 0; i < salvas.Count; i++) sb.Append("<Button Name='o" + i + "' Style='{DynamicResource CartaoBt}' Margin='0,0,0,6'><StackPanel><TextBlock Text='" + Ui.Esc(salvas[i].Key) + "' FontWeight='SemiBold'/><TextBlock Text='" + salvas[i].Value.Count + " cartela(s) · " + string.Join(" + ", salvas[i].Value.Select(c => Fmt(c[0], 1) + " × " + Fmt(c[1], 1) + " cm")) + "' Foreground='{DynamicResource CorSuave}' FontSize='11'/></StackPanel></Button>");
            sb.Append("</StackPanel>"); object grid = Ui.Parse(sb.ToString());
            for (int i = 0; i < salvas.Count; i++) { var o = salvas[i];
                // Needs a price per m²; an empty description falls back to the layout's title, and
                // the quantity is raised to at least 1 instead of being rejected as in Adicionar.
                Ui.Clique(grid, "o" + i, () => { double v = N(El("tbV").Text); if (v <= 0) throw new AvisoException("Informe o valor por m² antes."); string desc = ((string)El("tbDesc").Text ?? "").Trim(); if (desc.Length == 0) desc = o.Key; int q = Math.Max(1, (int)Math.Round(N(El("tbQ").Text)));
                    // Adds one item per cartela, numbered only when there are several ("Banner 1",
                    // "Banner 2"), with sizes rounded to 0.1 cm, e.g. 29.74 becomes 29.7.
                    for (int t = 0; t < o.Value.Count; t++) Novo(o.Value.Count > 1 ? desc + " " + (t + 1) : desc, Math.Round(o.Value[t][0] * 10) / 10.0, Math.Round(o.Value[t][1] * 10) / 10.0, q, v);
                    SalvarValor(); El("tbDesc").Text = ""; El("pnCart").Visibility = Visibility.Collapsed; Lista(); Aviso(o.Value.Count + " cartela(s) adicionada(s).", true); }); }
            El("listaCart").Content = grid;
        }
        /// <summary>
        /// Works out the totals again with the same formula as Totais, so the two must be changed
        /// together.
        /// </summary>
        void Copiar()
        {
            if (itens.Count == 0) throw new AvisoException("Adicione itens antes de copiar o orçamento.");
            double m2 = itens.Sum(i => i.Area), sub = itens.Sum(i => i.Total); double dp = Math.Min(100, Math.Max(0, N(El("tbDescPct").Text))), tx = Math.Max(0, N(El("tbTaxa").Text));
            double desc = sub * dp / 100.0, total = sub - desc + tx;
            // The asterisks around a phrase show it as bold when the text is pasted into WhatsApp.
            var t = new StringBuilder("📋 *Orçamento de Impressão*\n\n");
            foreach (Item i in itens) t.Append("➤ " + i.Desc + ": " + Fmt(i.W, 1) + "x" + Fmt(i.H, 1) + "cm | " + i.Q + " un | " + Fmt(i.Area, 3) + "m² | " + R(i.Total) + "\n");
            t.Append("\n📊 *Resumo*\n- Total m²: " + Fmt(m2, 3) + "\n- Subtotal: " + R(sub) + "\n");
            // A whole discount is printed with no decimals and any other with one: 10 gives "10",
            // 7.5 gives "7,5".
            if (dp > 0) t.Append("- Desconto (" + Fmt(dp, dp % 1 == 0 ? 0 : 1) + "%): -" + R(desc) + "\n");
            if (tx > 0) t.Append("- Taxa/Acréscimo: +" + R(tx) + "\n");
            t.Append("\n💵 *Total a Pagar: " + R(total) + "*");
            System.Windows.Forms.Clipboard.SetText(t.ToString());
            Aviso("Orçamento copiado. Cole no WhatsApp ou e-mail.", true);
        }
    }
}
