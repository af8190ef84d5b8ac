/*
 * Builds XAML markup strings for the panel's headers, buttons, fields, selectors and empty states
 * by concatenating text. Bt uses Rotulo for its label, while Linha, Par, Um and Cartao wrap
 * fragments that other helpers return, so larger layouts are nested strings. Elements get Name
 * attributes so they can be found after loading: Alternar finds a block and its arrow through
 * Ui.Achar and switches them using the same ▾/▸ glyphs that SecaoRecolhivel writes. Display text
 * goes through E, but names, hex colours, paddings and resource keys are inserted exactly as
 * passed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BriveVo
{
    // Montagem dos trechos de XAML usados pelo painel.
    internal static class Xb
    {
        /// <summary>
        /// Shorthand for Ui.Esc, applied to every text value and tooltip in this class but never to
        /// names, colours or the inner fragments passed in.
        /// </summary>
        static string E(string t) { return Ui.Esc(t); }
        // Cabeçalho de seção: rótulo em caixa-alta, leve, com filete até a borda.
        public static string Secao(string titulo, string extra = null, string nomeExtra = null,
            double topo = 14, bool extraJunto = false)
        {
            // The side-by-side layout is used only when extraJunto is set and extra has text. With
            // extraJunto set and extra empty, the default layout below is used instead.
            if (extraJunto && !string.IsNullOrEmpty(extra))
            {
                // Variação: a observação FICA JUNTO do título (como na seção Corrimão),
                // ocupando só o espaço do próprio texto — o filete vai até a borda.
                return
                  "<Grid Margin='0," + Ui.N(topo) + ",0,10'>" +
                  "<Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition Width='Auto'/>" +
                  "<ColumnDefinition/></Grid.ColumnDefinitions>" +
                  "<TextBlock Text='" + E(Idioma.T(titulo).ToUpperInvariant()) + "'" +
                  " Style='{DynamicResource TituloSecao}'/>" +
                  "<TextBlock Grid.Column='1' " + (nomeExtra != null ? "Name='" + nomeExtra + "' " : "") +
                  "Text='" + E("· " + Idioma.T(extra)) + "' FontSize='11' FontWeight='Medium'" +
                  " Foreground='" + Estilos.Suave + "' VerticalAlignment='Center' Margin='6,1,0,0'/>" +
                  "<Border Grid.Column='2' Height='1' Background='" + Estilos.Linha + "'" +
                  " VerticalAlignment='Center' Margin='10,1,0,0'/>" +
                  "</Grid>";
            }
            // Default layout: title in an Auto column, the rule in the star column, and extra
            // right-aligned in a trailing Auto column. A null extra becomes "", so this TextBlock
            // is always emitted and a given nomeExtra stays findable even when it starts blank.
            return
              "<Grid Margin='0," + Ui.N(topo) + ",0,10'>" +
              "<Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/>" +
              "<ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>" +
              "<TextBlock Text='" + E(Idioma.T(titulo).ToUpperInvariant()) + "'" +
              " Style='{DynamicResource TituloSecao}'/>" +
              "<Border Grid.Column='1' Height='1' Background='" + Estilos.Linha + "' VerticalAlignment='Center'" +
              " Margin='10,1,10,0'/>" +
              "<TextBlock Grid.Column='2' " + (nomeExtra != null ? "Name='" + nomeExtra + "' " : "") +
              "Text='" + E(Idioma.T(extra ?? "")) + "' FontSize='11' FontWeight='Medium'" +
              " Foreground='" + Estilos.Suave + "' VerticalAlignment='Center'/>" +
              "</Grid>";
        }

        // Cabeçalho de seção RECOLHÍVEL: mesmo visual de Secao, mas clicável (seta + ocultar).
        public static string SecaoRecolhivel(string titulo, string extra, string nomeBotao,
            string nomeSeta, bool aberta, double topo = 14)
        {
            // Without extra, the column-1 TextBlock is left out and its Auto column shrinks to
            // zero width, so the rule starts right after the title.
            bool temExtra = !string.IsNullOrEmpty(extra);
            // The arrow starts as ▾ when aberta and ▸ otherwise. These are the glyphs Alternar
            // writes, so the first toggle continues from a matching state.
            return
              "<Button Name='" + nomeBotao + "' Style='{DynamicResource Link}' HorizontalAlignment='Stretch'" +
              " HorizontalContentAlignment='Stretch' Margin='0," + Ui.N(topo) + ",0,10'" +
              " ToolTip='" + (aberta ? "Ocultar seção" : "Mostrar seção") + "'>" +
              "<Grid Background='Transparent'>" +
              "<Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition Width='Auto'/>" +
              "<ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>" +
              "<TextBlock Text='" + E(Idioma.T(titulo).ToUpperInvariant()) + "'" +
              " Style='{DynamicResource TituloSecao}'/>" +
              (temExtra ? "<TextBlock Grid.Column='1' Text='" + E("· " + Idioma.T(extra)) + "'" +
                " FontSize='11' FontWeight='Medium' Foreground='" + Estilos.Suave + "'" +
                " VerticalAlignment='Center' Margin='6,1,0,0'/>" : "") +
              "<Border Grid.Column='2' Height='1' Background='" + Estilos.Linha + "' VerticalAlignment='Center'" +
              " Margin='10,1,8,0'/>" +
              "<TextBlock Name='" + nomeSeta + "' Grid.Column='3' Text='" + (aberta ? "▾" : "▸") + "'" +
              " FontSize='13' Foreground='" + Estilos.Suave + "' VerticalAlignment='Center'" +
              " Width='12' TextAlignment='Center'/>" +
              "</Grid></Button>";
        }

        // Cabeçalho recolhível com seta LARANJA (seção Corrimão).
        public static string Recolher(string titulo, string nomeBotao, string nomeSeta, double topo = 14)
        {
            // The arrow always starts as ▸, the glyph Alternar uses for a collapsed block. It is
            // orange and sits next to the title, not at the far right.
            return
              "<Button Name='" + nomeBotao + "' Style='{DynamicResource Link}' HorizontalContentAlignment='Stretch'" +
              " Margin='0," + Ui.N(topo) + ",0,10' ToolTip='Mostrar ou esconder'>" +
              "<Grid Background='Transparent'>" +
              "<Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition Width='Auto'/>" +
              "<ColumnDefinition/></Grid.ColumnDefinitions>" +
              "<TextBlock Text='" + E(Idioma.T(titulo).ToUpperInvariant()) + "'" +
              " Style='{DynamicResource TituloSecao}'/>" +
              "<TextBlock Name='" + nomeSeta + "' Grid.Column='1' Text='▸' FontSize='13'" +
              " Foreground='" + Estilos.Laranja + "' VerticalAlignment='Center' Margin='6,0,0,0'/>" +
              "<Border Grid.Column='2' Height='1' Background='" + Estilos.Linha + "'" +
              " VerticalAlignment='Center' Margin='10,1,0,0'/>" +
              "</Grid></Button>";
        }

        /// <summary>
        /// Finds the block and the arrow by name under raiz. If the block is missing, nothing
        /// happens. If only the arrow is missing, the visibility still changes.
        /// </summary>
        public static void Alternar(dynamic raiz, string nomeBloco, string nomeSeta, bool? aberto = null)
        {
            dynamic bloco = Ui.Achar(raiz, nomeBloco);
            dynamic seta = Ui.Achar(raiz, nomeSeta);
            if (bloco == null) return;
            // With aberto null the state flips: Visible becomes Collapsed, and Collapsed or Hidden
            // becomes Visible. An explicit true or false sets that state whatever the current one
            // is.
            bool novo = aberto ?? (bloco.Visibility != Visibility.Visible);
            bloco.Visibility = novo ? Visibility.Visible : Visibility.Collapsed;
            if (seta != null) seta.Text = novo ? "▾" : "▸";
        }

        // Estado de uma seção vazia — ilustra a falta do item em vez de só dizer
        public static string Vazio(string nome, string texto, string icone = "info")
        {
            // IsHitTestVisible is False, so clicks pass through the empty-state illustration to
            // whatever lies underneath.
            return
              "<StackPanel Name='" + nome + "' HorizontalAlignment='Center' VerticalAlignment='Center'" +
              " Margin='20,0' IsHitTestVisible='False'>" +
              "<Border HorizontalAlignment='Center'>" + Icones.Xaml(icone, 22, Estilos.Apagado, Estilos.Previa) + "</Border>" +
              "<TextBlock Text='" + E(texto) + "' FontSize='12.5' Foreground='" + Estilos.Suave + "'" +
              " TextWrapping='Wrap' TextAlignment='Center' MaxWidth='240' Margin='0,8,0,0'/>" +
              "</StackPanel>";
        }

        // Linha de estado vazio, lista ABAIXO de um seletor (os cantos): ponto + texto.
        public static string VazioLinha(string nomePonto, string nomeTexto, string texto)
        {
            // The dot and the text each get their own name, so they can be found later to recolour
            // the dot or change the message.
            return
              "<Grid><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/></Grid.ColumnDefinitions>" +
              "<Ellipse Name='" + nomePonto + "' Width='8' Height='8' Fill='" + Estilos.Apagado + "'" +
              " VerticalAlignment='Center'/>" +
              "<TextBlock Name='" + nomeTexto + "' Grid.Column='1' Margin='10,0,0,0' FontSize='12.5'" +
              " FontWeight='Medium' TextWrapping='Wrap' Text='" + E(texto) + "'/></Grid>";
        }

        /// <summary>
        /// Unlike the headers, t is not passed through Idioma.T. sub becomes a smaller Run in a
        /// lighter colour with a leading space, and a null sub adds nothing.
        /// </summary>
        public static string Rot(string t, string sub = null)
        {
            return "<TextBlock Style='{DynamicResource Rot}'>" + E(t) +
              (sub != null ? "<Run Text=' " + E(sub) + "' Foreground='" + Estilos.Apagado +
               "' FontWeight='Normal' FontSize='10'/>" : "") + "</TextBlock>";
        }
        /// <summary>
        /// The Name attribute is written only when nome is given. It has a fixed top margin of 10.
        /// </summary>
        public static string Dica(string t, string nome = null)
        {
            return "<TextBlock " + (nome != null ? "Name='" + nome + "' " : "") +
              "Style='{DynamicResource Dica}' Text='" + E(t) + "' Margin='0,10,0,0'/>";
        }
        // Caixa de aviso: borda tracejada, ícone de info e texto.
        public static string Info(string t)
        {
            // The dashed border comes from a tiled DrawingBrush: a 6×6 tile holding two 3×3
            // squares on its diagonal gives a checker pattern, which a 1-pixel border shows as
            // dashes.
            return
              "<Border BorderThickness='1' CornerRadius='8' Padding='12,10' Margin='0,14,0,0'>" +
              "<Border.BorderBrush><DrawingBrush Viewport='0,0,6,6' ViewportUnits='Absolute' TileMode='Tile'>" +
              "<DrawingBrush.Drawing><GeometryDrawing Brush='" + Estilos.Borda + "'>" +
              "<GeometryDrawing.Geometry><GeometryGroup>" +
              "<RectangleGeometry Rect='0,0,3,3'/><RectangleGeometry Rect='3,3,3,3'/>" +
              "</GeometryGroup></GeometryDrawing.Geometry></GeometryDrawing></DrawingBrush.Drawing></DrawingBrush></Border.BorderBrush>" +
              "<Grid>" +
              "<Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/></Grid.ColumnDefinitions>" +
              Icones.Xaml("info", 16, Estilos.Apagado, Estilos.Fundo) +
              "<TextBlock Grid.Column='1' Style='{DynamicResource Dica}' Margin='10,0,0,0' Text='" + E(t) + "'/>" +
              "</Grid></Border>";
        }
        /// <summary>
        /// dentro, padding and margem are inserted raw. dentro must be a well-formed XAML fragment,
        /// and padding or margem can be any thickness form such as "12,10".
        /// </summary>
        public static string Cartao(string dentro, string nome = null, string padding = "12", string margem = "0")
        {
            return "<Border " + (nome != null ? "Name='" + nome + "' " : "") + "Style='{DynamicResource Cartao}'" +
              " Padding='" + padding + "' Margin='" + margem + "'>" + dentro + "</Border>";
        }

        // Rótulo de botão: texto CAIXA-ALTA + ícone DESENHADO por nós — as cores
        // acompanham o Foreground/Background do próprio botão (normal e destacado).
        public static string Rotulo(string texto, string icone)
        {
            // Foreground is bound to the enclosing Button, so the text colour follows the button's
            // style states without being set here.
            var t = "<TextBlock Text='" + E(Idioma.T(texto).ToUpperInvariant()) + "' FontFamily='{DynamicResource Titulo}'" +
              " FontSize='13' FontWeight='Medium' TextWrapping='NoWrap' TextTrimming='CharacterEllipsis'" +
              " VerticalAlignment='Center' Foreground='{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}'/>";
            // With no icon, the label is just the TextBlock, with no StackPanel around it.
            if (string.IsNullOrEmpty(icone)) { return t; }
            // Both icon colours are bindings to the button's Foreground and Background, so the
            // icon recolours together with the text.
            return "<StackPanel Orientation='Horizontal'>" +
              "<Border Margin='0,0,6,0' VerticalAlignment='Center'>" + Icones.Xaml(icone, 16, "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}", "{Binding Background, RelativeSource={RelativeSource AncestorType=Button}}") + "</Border>" + t + "</StackPanel>";
        }

        public static string Bt(string nome, string texto, string tipo = "sec",
            string icone = null, string dica = null, bool ativo = true)
        {
            // The trash icon picks the danger style only for non-primary buttons: tipo "pri" with
            // icone "lixeira" stays BtPri. Any tipo other than "pri" is treated as secondary.
            bool lixeira = tipo != "pri" && icone == "lixeira";
            return "<Button Name='" + nome + "' Style='{DynamicResource " +
              (tipo == "pri" ? "BtPri" : lixeira ? "BtPerigo" : "Bt") + "}'"
              + (dica != null ? " ToolTip='" + E(dica) + "'" : "") + (ativo ? "" : " IsEnabled='False'") + ">" +
              Rotulo(texto, icone) + "</Button>";
        }

        // Botão quadrado só com ícone (sincronizar, ligado…) — alternado = BtIcSel
        public static string BtIc(string nome, string icone, string dica, bool sel = false)
        {
            // sel only chooses between the BtIc and BtIcSel styles when the markup is built; the
            // icon takes its colours from the button, as in Rotulo.
            return "<Button Name='" + nome + "' Style='{DynamicResource " + (sel ? "BtIcSel" : "BtIc") +
              "}' ToolTip='" + E(dica) + "'>" + Icones.Xaml(icone, 18, "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}", "{Binding Background, RelativeSource={RelativeSource AncestorType=Button}}") + "</Button>";
        }

        public static string Linha(params string[] itens)
        {
            // The overload without a margin uses a top margin of 8.
            return Linha(8, itens);
        }

        // Grid com colunas iguais separadas por 8px; cada item vai dentro
        // de um ContentControl.
        public static string Linha(double topo, params string[] itens)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("<Grid Margin='0," + Ui.N(topo) + ",0,0'><Grid.ColumnDefinitions>");
            for (int i = 0; i < itens.Length; i++)
            {
                // n items produce 2n−1 columns, with an 8-pixel spacer between each pair. For
                // example, 3 items give star, 8, star, 8, star.
                if (i > 0) { sb.Append("<ColumnDefinition Width='8'/>"); }
                sb.Append("<ColumnDefinition/>");
            }
            sb.Append("</Grid.ColumnDefinitions>");
            for (int i = 0; i < itens.Length; i++)
            {
                // Items go in even columns only (0, 2, 4…), skipping the spacers. Focusable is
                // False so the wrapper itself takes no keyboard focus.
                sb.Append("<ContentControl Grid.Column='" + (i * 2) + "' Focusable='False'>" + itens[i] + "</ContentControl>");
            }
            return sb.Append("</Grid>").ToString();
        }

        public static string Link(string nome, string texto)
        {
            return "<Button Name='" + nome + "' Style='{DynamicResource Link}'>" +
              "<TextBlock Text='" + E(texto) + "' Foreground='{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}'/></Button>";
        }

        // Campo de medida: caixa EDITÁVEL com os passos -/+.
        public static string Campo(string nome, string valor = "", string unidade = null,
            double passo = 0, double min = double.NaN, string dica = null)
        {
            // The right padding keeps the typed text clear of the overlays: 62 when step buttons
            // are present, otherwise 34 for the unit alone.
            string box = "<TextBox Name='" + nome + "' Text='" + E(valor) + "'" +
              (dica != null ? " ToolTip='" + E(dica) + "'" : "") +
              (unidade != null || passo > 0 ? " Padding='10,0," + (passo > 0 ? 62 : 34) + ",0'" : "") + "/>";
            // With no unit and no positive step, the bare TextBox is returned without a Grid.
            if (unidade == null && passo <= 0) { return box; }
            var sb = new System.Text.StringBuilder("<Grid>" + box);
            if (unidade != null)
            {
                // The unit sits 66 from the right edge when steppers follow it, otherwise 11.
                sb.Append("<TextBlock Text='" + E(unidade) + "' Foreground='" + Estilos.Apagado + "' FontSize='11'" +
                  " IsHitTestVisible='False' HorizontalAlignment='Right' VerticalAlignment='Center'" +
                  " Margin='0,0," + (passo > 0 ? 66 : 11) + ",0'/>");
            }
            if (passo > 0)
            {
                // Packs the field name, step and minimum as "name|step|min"; a NaN min leaves the
                // last part empty. Each button's Tag prefixes "menos|" or "mais|", so the Tag
                // alone tells which field, which direction and by how much.
                string d = nome + "|" + Ui.N(passo) + "|" + (double.IsNaN(min) ? "" : Ui.N(min));
                sb.Append("<StackPanel Orientation='Horizontal' HorizontalAlignment='Right' Margin='0,7,1,7'>" +
                  "<Border Width='1' Background='" + Estilos.Borda + "'/>" +
                  "<Button Style='{DynamicResource Passo}' Tag='menos|" + d + "'>" + Icones.Xaml("menos", 12, "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}", Estilos.Campo) + "</Button>" +
                  "<Border Width='1' Background='" + Estilos.Borda + "'/>" +
                  "<Button Style='{DynamicResource Passo}' Tag='mais|" + d + "'>" + Icones.Xaml("mais", 12, "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}", Estilos.Campo) + "</Button>" +
                  "</StackPanel>");
            }
            return sb.Append("</Grid>").ToString();
        }

        // Duas colunas iguais: rotA em cima de campoA | rotB em cima de campoB
        public static string Par(string rotA, string campoA, string rotB, string campoB, double topo = 0)
        {
            // Two equal columns with an 8-pixel gap. Each side stacks its label over its field,
            // and the bottom margin is fixed at 12.
            return "<Grid Margin='0," + Ui.N(topo) + ",0,12'><Grid.ColumnDefinitions>" +
              "<ColumnDefinition/><ColumnDefinition Width='8'/><ColumnDefinition/></Grid.ColumnDefinitions>" +
              "<StackPanel>" + rotA + campoA + "</StackPanel>" +
              "<StackPanel Grid.Column='2'>" + rotB + campoB + "</StackPanel></Grid>";
        }

        // Bloco rótulo em cima do campo, largura total: Um(rot, campo)
        public static string Um(string rot, string campo, double baixo = 12)
        {
            // The label and the field are stacked full width with a bottom margin of baixo.
            return "<StackPanel Margin='0,0,0," + Ui.N(baixo) + "'>" + rot + campo + "</StackPanel>";
        }

        // Seletor segmentado (Material 3): RadioButtons no Style Seg dentro de borda pill
        public static string Seletor(string grupo, string[] nomes, string[] textos, int sel = 0, double alto = 32)
        {
            // nomes and textos are read in parallel, so textos must be at least as long as nomes
            // or indexing throws. A sel outside the range leaves no segment checked.
            var sb = new System.Text.StringBuilder(
              "<Border Style='{DynamicResource Seletor}' Height='" + Ui.N(alto) + "'><UniformGrid Rows='1'>");
            for (int i = 0; i < nomes.Length; i++)
            {
                // Each segment is 4 units shorter than the pill, so with the default alto of 32
                // the segments are 28.
                sb.Append("<RadioButton Name='" + nomes[i] + "' GroupName='" + grupo + "'" +
                  " Style='{DynamicResource Seg}' Height='" + Ui.N(alto - 4) + "' Content='" + E(textos[i]) + "'" +
                  (i == sel ? " IsChecked='True'" : "") + "/>");
            }
            return sb.Append("</UniformGrid></Border>").ToString();
        }

        public static string Check(string nome, string texto, bool on, string sub = null)
        {
            // sub is appended as a smaller, lighter Run; the text is not passed through Idioma.T.
            return "<CheckBox Name='" + nome + "' IsChecked='" + (on ? "True" : "False") + "' Margin='0,0,0,10'>" +
              "<TextBlock>" + E(texto) +
              (sub != null ? "<Run Text=' " + E(sub) + "' Foreground='" + Estilos.Apagado + "' FontSize='11'/>" : "") +
              "</TextBlock></CheckBox>";
        }

        // Switch M3 desenhado: borda=trilho, cor da fonte=bolinha, Background=fundo.
        public static string Chave(string nome, bool on)
        {
            // Only the name, the initial state and the Chave style are set here; the switch look
            // comes from that style.
            return "<CheckBox Name='" + nome + "' Style='{DynamicResource Chave}'" +
              " IsChecked='" + (on ? "True" : "False") + "' VerticalAlignment='Center'/>";
        }

        // Bolinha de cor (paleta fixa) — hex null = sem cor
        public static string Cor(string nome, string hex, double tam = 28, string dica = null, bool sel = false)
        {
            // A null hex draws a white swatch with the SemCor diagonal. Selection is marked by
            // Tag='sel' for the Amostra style rather than by a separate element.
            bool nada = hex == null;
            return "<Button Name='" + nome + "' Style='{DynamicResource Amostra}' HorizontalAlignment='Left'" +
              " Width='" + Ui.N(tam) + "' Height='" + Ui.N(tam) + "' Background='" + (nada ? "#ffffff" : hex) + "'" +
              (sel ? " Tag='sel'" : "") + (dica != null ? " ToolTip='" + E(dica) + "'" : "") + ">" +
              (nada ? SemCor() : "") + "</Button>";
        }

        public static string SemCor()
        {
            // A red diagonal from bottom-left to top-right, stretched to fill the swatch inside a
            // 3-unit margin.
            return "<Path Data='M3,22 L22,3' Stretch='Fill' Margin='3'" +
              " Stroke='#e1251b' StrokeThickness='1.8' StrokeStartLineCap='Round' StrokeEndLineCap='Round'/>";
        }

        // Listagem de seleção única (A4 / US Letter) — RadioButton no estilo Chip
        public static string Chips(string grupo, string prefixo, string[] textos, int sel)
        {
            // The panel is named prefixo+"Painel" and the options prefixo+index; for example,
            // prefix "pg" gives pgPainel, pg0, pg1.
            var sb = new System.Text.StringBuilder("<WrapPanel Name='" + prefixo + "Painel'>");
            for (int i = 0; i < textos.Length; i++)
            {
                sb.Append("<RadioButton Name='" + prefixo + i + "' GroupName='" + grupo +
                  "' Style='{DynamicResource Chip}' Content='" + E(textos[i]) + "'" +
                  (i == sel ? " IsChecked='True'" : "") + "/>");
            }
            return sb.Append("</WrapPanel>").ToString();
        }

        public static string Busca(string nome, string texto)
        {
            // The left padding of 34 leaves room for the 15-unit icon at margin 11. The hint
            // TextBlock is named nome+"Dica" and ignores hit tests, so clicks reach the TextBox
            // beneath it.
            return "<Grid Margin='0,0,0,10'>" +
              "<TextBox Name='" + nome + "' Padding='34,0,10,0'/>" +
              "<Border IsHitTestVisible='False' HorizontalAlignment='Left' VerticalAlignment='Center' Margin='11,0,0,0'>" + Icones.Xaml("buscar", 15, Estilos.Apagado, Estilos.Campo) + "</Border>" +
              "<TextBlock Name='" + nome + "Dica' Text='" + E(texto) + "' Foreground='" + Estilos.Apagado + "'" +
              " FontSize='12.5' IsHitTestVisible='False' VerticalAlignment='Center' Margin='36,0,0,0'/>" +
              "</Grid>";
        }
    }
}
