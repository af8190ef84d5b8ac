/*
 * Builds and runs the panel for the tank vent cuts. Ligar wires the XAML from Corpo, field values
 * are kept in Config under keys that depend on the chosen pattern, and each selection change while
 * the panel is visible runs Reconhecer again. Reconhecer fills corteAchado with the best cut line
 * in the selection, or pecaSemCorte when one piece has none, and AdicionarCorte can create that
 * line. Aplicar reads the cut line as a region, asks Respiro for holes or slanted strokes inside
 * it, and draws them as one curve named NomeCortes, which Nossos later finds to show, hide or
 * delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace BriveVo
{
    // ================================================================
    //  CORTE DE RESPIRO DO TANQUE
    //
    //  Dentro da linha de corte da peça entram os furos (redondos) ou as
    //  hachuras (linhas inclinadas).
    //
    //  Tudo usa a mesma margem: os furos/hachuras entram 3 mm para
    //  dentro da linha de corte.
    // ================================================================
    internal sealed class CorteTanque : Ferramenta
    {
        /// <summary>
        /// Shared marker name: Aplicar stamps it on the result, Coletar collects by it, and
        /// AcharCorte skips any shape carrying it so an earlier result is never taken for the cut
        /// line.
        /// </summary>
        private const string NomeCortes = "Cortes de respiro";

        // trama (hachuras inclinadas) ou círculos (furos redondos)
        private bool circulos;

        /// <summary>
        /// Toggled by btMedidas and only read by Medidas(); it is not stored in Config, so it
        /// starts closed each time Ligar runs.
        /// </summary>
        private bool medidasAbertas;
        /// <summary>
        /// Guards the SelecaoMudou subscription so that repeated AoAbrir calls add the handler only
        /// once and AoFechar removes it only if it was added.
        /// </summary>
        private bool ligado;

        // corte reconhecido na seleção
        private dynamic corteAchado;

        // PEÇA selecionada quando NÃO tem linha de corte (pra criar ela)
        private dynamic pecaSemCorte;

        public override string Titulo { get { return "Tanque"; } }

        /// <summary>
        /// The element names given here (btTrama, tbA, pnPergunta, txResumo and the rest) are the
        /// ones looked up through El in the other methods, so renaming one means changing both
        /// places.
        /// </summary>
        protected override string Corpo
        {
            get
            {
                return Xb.Secao("Tipo de corte", null, null)
                + "<UniformGrid Columns='2' Margin='-4,0,-4,0'>"
                + Tipo("btTrama", "Trama", false)
                + Tipo("btCirculos", "Círculos", true)
                + "</UniformGrid>"

                + "<Border Name='pnPeca' Style='{DynamicResource Cartao}' Padding='12,10' Margin='0,14,0,0'>"
                + "<StackPanel>"
                + Xb.VazioLinha("ptPeca", "txPeca", "Selecione a peça do tanque.")
                + "<StackPanel Name='pnPergunta' Visibility='Collapsed' Margin='0,10,0,0'>"
                + Xb.Linha(0,
                    Xb.Bt("btAddCorte", "Adicionar corte e sangria", "pri", "aplicar"),
                    Xb.Bt("btAgoraNao", "Agora não", "sec", null))
                + "</StackPanel></StackPanel></Border>"

                + "<Button Name='btMedidas' Style='{DynamicResource Link}' HorizontalAlignment='Stretch' HorizontalContentAlignment='Stretch' Margin='0,14,0,0'>"
                + "<Grid>"
                + "<Grid.ColumnDefinitions>"
                + "<ColumnDefinition Width='Auto'/>"
                + "<ColumnDefinition/>"
                + "<ColumnDefinition Width='Auto'/>"
                + "</Grid.ColumnDefinitions>"
                + "<TextBlock Text='MEDIDAS' Style='{DynamicResource TituloSecao}'/>"
                + "<TextBlock Name='txResumo' Grid.Column='1' Margin='10,0' FontSize='11' "
                + "Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap'/>"
                + "<TextBlock Name='txSeta' Grid.Column='2' Text='▾' FontSize='13' "
                + "Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center'/>"
                + "</Grid></Button>"
                + "<StackPanel Name='pnMedidas' Visibility='Collapsed' Margin='0,12,0,0'>"
                + Xb.Par(
                    Xb.Rot("Comprimento", "(mm)").Replace("<TextBlock Style", "<TextBlock Name='rotA' Style"),
                    Xb.Campo("tbA", "10", "mm", 0, double.NaN),
                    Xb.Rot("Distância", "(mm)").Replace("<TextBlock Style", "<TextBlock Name='rotB' Style"),
                    Xb.Campo("tbB", "9", "mm", 0, double.NaN), 0)
                + Xb.Par(
                    Xb.Rot("Margem da borda", null),
                    Xb.Campo("tbMargem", "3", "mm", 0, double.NaN),
                    Xb.Rot("Espessura", null),
                    Xb.Campo("tbEsp", "0,0762", "mm", 0, double.NaN), 0)
                + "</StackPanel>"
                + Xb.Linha(16, Xb.Bt("btAplicar", "Aplicar cortes", "pri", "aplicar"))
                + Xb.Linha(
                    Xb.Bt("btMostrar", "Mostrar / ocultar", "sec", "olho"),
                    Xb.Bt("btRemover", "Remover", "sec", "lixeira"));
            }
        }

        // cartão de escolha do tipo de corte, com uma prévia do padrão
        private static string Tipo(string nome, string titulo, bool circ)
        {
            // Returns the XAML for one pattern card; the 60 by 34 canvas is scaled by the Viewbox,
            // so preview coordinates are in that small canvas space.
            var b = new StringBuilder();
            b.Append("<Button Name='" + nome + "' Style='{DynamicResource CartaoBt}' Margin='4' Padding='0'><StackPanel>");
            b.Append("<Border Height='58' CornerRadius='6' Background='{DynamicResource CorPrevia}' Margin='0,0,0,8'>"
                + "<Viewbox Stretch='Uniform' Margin='10'><Canvas Width='60' Height='34'>");
            if (circ)
            {
                // furo de 5,3 a cada 23,3601, na escala da prévia
                const double diam = 5.3 * 11 / 23.3601;
                // The y value is flipped as 34 - f[1] because the pattern's y grows upward while
                // canvas y grows downward.
                foreach (var f in Respiro.PadraoCirculos(2, 2, 58, 32, 2 * 5.5))
                    b.Append("<Ellipse Canvas.Left='" + Ui.N(f[0] - diam / 2) + "' Canvas.Top='" + Ui.N(34 - f[1] - diam / 2) +
                        "' Width='" + Ui.N(diam) + "' Height='" + Ui.N(diam) +
                        "' Stroke='#e6007e' StrokeThickness='0.8'/>");
            }
            else
            {
                // linhas inclinadas escalonadas, feito a trama do tanque
                for (int c = 0; c < 10; c++)
                    for (int k = 0; k < 5; k++)
                    {
                        // Columns sit at x = 3, 9, ... 57, and odd columns are shifted down by
                        // 3.5. For example c = 1, k = 4 gives i = 3 + 28 + 3.5 = 34.5, which the
                        // next line drops because it would fall past the canvas.
                        double cx = 3 + c * 6, i = 3 + k * 7 + (c % 2) * 3.5;
                        if (i >= 33) continue;
                        // Even columns run from lower left to upper right and odd columns slope
                        // the other way, each stroke being 4.4 wide and 4.4 tall around its
                        // centre.
                        b.Append("<Path Stroke='#e6007e' StrokeThickness='0.8' "
                            + "StrokeStartLineCap='Round' StrokeEndLineCap='Round' "
                            + "Data='M" + Ui.N(cx - 2.2) + "," + Ui.N(c % 2 == 0 ? i + 2.2 : i - 2.2)
                            + " L" + Ui.N(cx + 2.2) + "," + Ui.N(c % 2 == 0 ? i - 2.2 : i + 2.2) + "'/>");
                    }
            }
            b.Append("</Canvas></Viewbox></Border>"
                + "<TextBlock Text='" + titulo + "' FontSize='12.5' FontWeight='SemiBold' "
                + "Foreground='{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}' HorizontalAlignment='Center'/>"
                + "</StackPanel></Button>");
            return b.ToString();
        }

        protected override void Ligar()
        {
            // Guardar must run before circulos flips, so the current fields are stored under the
            // old pattern's keys; Tipo() then loads the new pattern's values into the same boxes.
            Clique("btTrama", () => { Guardar(); circulos = false; Tipo(); });
            Clique("btCirculos", () => { Guardar(); circulos = true; Tipo(); });

            Clique("btMedidas", () => { medidasAbertas = !medidasAbertas; Medidas(); });

            Clique("btAplicar", Aplicar);
            Clique("btAddCorte", AdicionarCorte);
            // Declining keeps corteAchado null, so Aplicar will still refuse until a piece with a
            // cut line is selected.
            Clique("btAgoraNao", () => { pecaSemCorte = null; El("pnPergunta").Visibility = Visibility.Collapsed; Peca("A peça precisa de linha de corte para receber os cortes do tanque.", Estilos.Suave); });
            Clique("btMostrar", () => Nossos(l =>
            {
                // Visibility is toggled as a set: if any collected shape is visible they are all
                // hidden, and they are only shown when every one is hidden.
                bool v = !l.Any(x => (bool)((dynamic)x).Visible);
                foreach (dynamic s in l)
                    try { s.Visible = v; }
                    catch { }
                Aviso(v ? "Cortes do tanque visíveis." : "Cortes do tanque ocultos.");
            }));
            Clique("btRemover", () => Nossos(l =>
            {
                // All deletions share one Cdr.Desfazer scope, and a shape that fails to delete is
                // skipped without stopping the rest.
                using (new Cdr.Desfazer("Remover cortes do tanque"))
                    foreach (dynamic s in l)
                        try { s.Delete(); }
                        catch { }
                Aviso("Cortes do tanque removidos.", true);
            }));

            // tirar o foco guarda as medidas e atualiza o resumo
            foreach (var nome in new[] { "tbA", "tbB", "tbMargem", "tbEsp" })
                El(nome).LostFocus += new RoutedEventHandler((o, e) => Ui.Seguro("medida", () => { Guardar(); Resumo(); }));

            // The saved pattern choice is applied before Tipo() runs, so the boxes are loaded from
            // the matching keys; margin and thickness have shared keys and are read once here.
            circulos = Config.Ler("tanque_tipo", "trama") == "circulos";
            El("tbMargem").Text = Config.Ler("tanque_margem", "3");
            El("tbEsp").Text = Config.Ler("tanque_esp", "0,0762");
            Tipo();
            Medidas();
        }

        public override void AoAbrir()
        {
            // Recognition runs right away on opening, so the status reflects the selection that
            // already exists.
            if (!ligado) { Painel.Corel.SelecaoMudou += AoMudarSelecao; ligado = true; }
            Ui.Seguro("tanque", Reconhecer);
        }

        public override void AoFechar()
        {
            if (ligado) { Painel.Corel.SelecaoMudou -= AoMudarSelecao; ligado = false; }
        }

        private void AoMudarSelecao()
        {
            // Selection changes are ignored while the panel is not visible, and any failure while
            // reading IsVisible is swallowed.
            try { if ((bool)Raiz.IsVisible) Ui.Seguro("tanque", Reconhecer); }
            catch { }
        }

        private void Tipo()
        {
            // The active card gets the orange border and background and the other gets the plain
            // card colours.
            El("btTrama").BorderBrush = Ui.Pincel(circulos ? Estilos.Linha : Estilos.Laranja);
            El("btTrama").Background = Ui.Pincel(circulos ? Estilos.Cartao : Estilos.LaranjaFundo);
            El("btCirculos").BorderBrush = Ui.Pincel(circulos ? Estilos.Laranja : Estilos.Linha);
            El("btCirculos").Background = Ui.Pincel(circulos ? Estilos.LaranjaFundo : Estilos.Cartao);
            El("rotA").Text = circulos ? "Diâmetro do furo (mm)" : "Comprimento (mm)";
            El("rotB").Text = circulos ? "Entre furos (mm)" : "Distância (mm)";
            // Each pattern keeps its own A and B values under keys such as tanque_circ2_a or
            // tanque_trama_b, with defaults 5,3 and 23,36 for holes or 10 and 9 for strokes.
            string p = circulos ? "circ2" : "trama";
            El("tbA").Text = Config.Ler("tanque_" + p + "_a", circulos ? "5,3" : "10");
            El("tbB").Text = Config.Ler("tanque_" + p + "_b", circulos ? "23,36" : "9");
            // Writing the choice here is what lets Ligar restore the same pattern on the next run.
            Config.Gravar("tanque_tipo", circulos ? "circulos" : "trama");
            Resumo();
        }

        private void Guardar()
        {
            // The text is stored as typed, without parsing; Num does the parsing when Aplicar
            // reads the values.
            string p = circulos ? "circ2" : "trama";
            Config.Gravar("tanque_" + p + "_a", ((string)El("tbA").Text));
            Config.Gravar("tanque_" + p + "_b", ((string)El("tbB").Text));
            Config.Gravar("tanque_margem", ((string)El("tbMargem").Text));
            Config.Gravar("tanque_esp", ((string)El("tbEsp").Text));
        }

        private void Medidas()
        {
            El("pnMedidas").Visibility = medidasAbertas ? Visibility.Visible : Visibility.Collapsed;
            El("txSeta").Text = medidasAbertas ? "▴" : "▾";

            // abertas, o resumo some
            El("txResumo").Visibility = medidasAbertas ? Visibility.Hidden : Visibility.Visible;
        }

        private void Resumo()
        {
            string a = (string)El("tbA").Text, b = (string)El("tbB").Text, m = (string)El("tbMargem").Text;
            // With the default values this reads "10 mm a cada 9 mm · margem 3 mm" for strokes or
            // "furo 5,3 a cada 23,36 mm · margem 3 mm" for holes.
            El("txResumo").Text = (circulos
                ? "furo " + a + " a cada " + b
                : a + " mm a cada " + b) + " mm · margem " + m + " mm";
        }

        private void Peca(string texto, string cor)
        {
            El("txPeca").Text = texto;
            El("ptPeca").Fill = Ui.Pincel(cor);
        }

        // ---- reconhecimento --------------------------------------------

        private void Reconhecer()
        {
            // Both found objects are cleared first, so a failed or partial recognition never
            // leaves an earlier piece or cut line behind.
            corteAchado = null; pecaSemCorte = null;
            El("pnPergunta").Visibility = Visibility.Collapsed;
            if (!Cdr.TemDoc) { Peca("Abra um documento e selecione a peça do tanque.", Estilos.Suave); return; }
            var sel = Cdr.Selecao();
            if (sel.Count == 0) { Peca("Selecione a peça do tanque.", Estilos.Suave); return; }
            using (new Cdr.Mm())
                corteAchado = AcharCorte(sel);
            if (corteAchado != null)
            { Peca("Linha de corte reconhecida. Os cortes entram 3 mm para dentro dela.".Replace("3", Ui.Br(Num("tbMargem", 3), "0.##")), Estilos.Verde); return; }
            // A piece to create a cut for is only offered when exactly one shape is selected; with
            // several shapes the user is asked to select just one.
            pecaSemCorte = sel.Count == 1 ? sel[0] : null;
            if (pecaSemCorte == null) { Peca("Não achei a linha de corte. Selecione só uma peça.", Estilos.Laranja); return; }
            Peca("Esta peça não tem linha de corte. Quer adicionar corte e sangria?", Estilos.Laranja);
            El("pnPergunta").Visibility = Visibility.Visible;
        }

        // a linha de corte da seleção: curva fechada, sem preenchimento e com
        // contorno. Vale mais o nome de corte, depois o contorno magenta e, por
        // fim, o tamanho (ao menos 80% da caixa da seleção)
        private static object AcharCorte(List<object> sel)
        {
            // Cdr.Folhas fills abertos from each selected shape, and those shapes are the
            // candidates; the bounding box below is still taken from the selection as given.
            var abertos = new List<object>();
            foreach (dynamic s in sel)
                Cdr.Folhas(s, abertos);
            double x0 = double.MaxValue, y0 = double.MaxValue, x1 = double.MinValue, y1 = double.MinValue;
            foreach (dynamic s in sel)
            {
                double cx, cy, cw, ch; Cdr.Caixa(s, out cx, out cy, out cw, out ch);
                x0 = Math.Min(x0, cx); y0 = Math.Min(y0, cy); x1 = Math.Max(x1, cx + cw); y1 = Math.Max(y1, cy + ch);
            }
            // The floor keeps the 80% test meaningful when the selection box has no area.
            double area = Math.Max(0.000001, (x1 - x0) * (y1 - y0));
            // Ranking: level 3 for a cut name on the shape or its outline colour key, 2 for a
            // magenta outline, 1 for a size test. For a 100 by 50 selection box (area 5000), a
            // plain candidate needs w * h of at least 4000 to reach level 1.
            object melhor = null;
            int nivel = 0;
            double melhorArea = 0;
            foreach (dynamic s in abertos)
                try
                {
                    string nome = (string)s.Name ?? "";
                    // PEÇAS de cortes ou sangria nunca são a peça de recorte
                    if (nome == NomeCortes || nome == "Sangria") continue;
                    // só curva sem preenchimento e com contorno
                    if ((int)s.Fill.Type != 0) continue;
                    if ((int)s.Outline.Type != 1) continue;
                    double sx, sy, w, h; Cdr.Caixa(s, out sx, out sy, out w, out h);
                    double a = w * h;
                    int[] rgb; string chave;
                    dynamic cor = Analise.ChaveCor(s.Outline.Color, out rgb, out chave);
                    int nv = 0;
                    if (nome == "Linha de Corte" || Analise.NomeEhCorte(nome) || Analise.NomeEhCorte(chave)) nv = 3;
                    else if (Analise.Magenta(cor)) nv = 2;
                    else if (a >= 0.8 * area) nv = 1;
                    if (nv == 0) continue;
                    // só contorno fechado
                    bool fechado = true;
                    // A shape counts as closed only if every subpath reports Closed; if reading
                    // the subpaths throws, it is still treated as closed.
                    try { foreach (dynamic q in s.Curve.SubPaths) if (!(bool)q.Closed) { fechado = false; break; } }
                    catch { }
                    if (!fechado) continue;
                    // no empate, fica a maior
                    if (nv > nivel || (nv == nivel && a > melhorArea)) { melhor = s; nivel = nv; melhorArea = a; }
                }
                catch { }
            return melhor;
        }

        private void AdicionarCorte()
        {
            Cdr.ExigirDoc();
            if (pecaSemCorte == null) throw new AvisoException("Selecione a peça do tanque.");
            dynamic corte;
            // Creation runs inside a Cdr.Mm scope with a labelled Cdr.Desfazer scope nested in it,
            // so the new cut and bleed are grouped under that label.
            using (new Cdr.Mm())
            {
                using (new Cdr.Desfazer("Corte e sangria"))
                    corte = SangriaCorte.CorteESangria(pecaSemCorte);
            }
            if (corte == null) throw new AvisoException("Não consegui criar a linha de corte dessa peça.");
            // The piece and the new cut are reselected so that the following Reconhecer sees both;
            // a failure here only leaves the selection as it was.
            try { Cdr.Doc.ClearSelection(); pecaSemCorte.CreateSelection(); try { corte.AddToSelection(); } catch { } }
            catch { }
            // reconhece de novo com a peça e o corte novo selecionados
            Reconhecer();
            // If recognition still does not rank the new line, the line that was just created is
            // used directly.
            if (corteAchado == null) corteAchado = corte;
            // This message and the hidden question replace whatever Reconhecer just showed.
            Peca("Corte e sangria adicionados. Clique em APLICAR CORTES.", Estilos.Verde);
            El("pnPergunta").Visibility = Visibility.Collapsed;
        }

        /// <summary>Os cortes de respiro da seleção ou, sem seleção, da página
        /// ativa. Reconhece pelo nome, também dentro de grupos.</summary>
        private void Nossos(Action<List<object>> fazer)
        {
            Cdr.ExigirDoc();
            var l = new List<object>();
            var sel = Cdr.Selecao();
            // With an empty selection, every top-level shape of the active page is searched
            // instead.
            if (sel.Count == 0)
                foreach (var s in Cdr.App.ActivePage.Shapes) sel.Add(s);
            foreach (var s in sel) Coletar(s, l);
            if (l.Count == 0) throw new AvisoException("Nenhum corte do tanque do BriveVo encontrado.");
            fazer(l);
        }

        private static void Coletar(dynamic s, List<object> l)
        {
            try
            {
                string nome = (string)s.Name;
                // A matching shape is collected whole, and its children are not walked.
                if (nome == NomeCortes) { l.Add(s); return; }
                // Only shapes whose Type is 7 are searched through their Shapes, and any error on
                // a shape is skipped, so nested results are found at any depth.
                if ((int)s.Type == 7)
                    foreach (dynamic f in s.Shapes) Coletar(f, l);
            }
            catch { }
        }

        // ---- o corte ----------------------------------------------------

        private void Aplicar()
        {
            Cdr.ExigirDoc();
            // Recognition runs again here, so the cuts always go to the current selection, not to
            // what was selected when the panel last updated.
            Reconhecer();
            if (corteAchado == null)
            { if (pecaSemCorte != null) throw new AvisoException("Esta peça não tem linha de corte. Clique em ADICIONAR CORTE E SANGRIA."); throw new AvisoException("Selecione a peça do tanque com a linha de corte."); }
            // Num falls back to the given values for each box; holes default to 5.3 and 23.3601
            // and strokes to 10 and 9, while margin and thickness have the same defaults in both
            // modes.
            double comp = Num("tbA", circulos ? 5.3 : 10), dist = Num("tbB", circulos ? 23.3601 : 9);
            double margem = Num("tbMargem", 3), esp = Num("tbEsp", 0.0762);
            if (comp <= 0 || dist <= 0) throw new AvisoException("Informe as medidas do corte.");
            // Values are saved only after they pass the check above, so a rejected entry does not
            // stop the fields from staying as typed.
            Guardar();
            int n = 0;
            using (new Cdr.Mm())
            using (new Cdr.Desfazer("Tanque"))
            {
                // cada subcaminho da linha de corte entra na região
                List<double[]> reg = Analise.Contorno(corteAchado);
                if (reg.Count == 0) throw new AvisoException("Não consegui ler a linha de corte.");
                // a caixa da região é a da maior parte
                var r = new Respiro.Regiao { Subs = reg };
                // The region keeps every subpath, but its bounding box comes from the subpath with
                // the largest absolute area, so small inner outlines do not shrink the box.
                var cx = Geo.Caixa(reg.OrderByDescending(s => Math.Abs(Geo.Area(s))).First());
                r.X0 = cx[0]; r.Y0 = cx[1]; r.X1 = cx[2]; r.Y1 = cx[3];
                // a camada da linha de corte, ou a ativa se ela não for editável
                dynamic camDesenho = corteAchado.Layer;
                // Drawing goes on the cut line's layer when it is editable; otherwise, or if
                // Editable cannot be read, it goes on the document's active layer.
                try { if (!(bool)camDesenho.Editable) camDesenho = Cdr.Doc.ActiveLayer; }
                catch { camDesenho = Cdr.Doc.ActiveLayer; }
                dynamic curva = Cdr.App.CreateCurve(Cdr.Doc);
                dynamic grupo = null;
                if (circulos)
                {
                    var furos = Respiro.Circulos(r, comp, dist, margem);
                    n = furos.Count;
                    if (n == 0) throw new AvisoException("A peça é pequena demais para os furos com essa margem.");
                    bool ok = true;
                    // The preferred path builds every hole as a subpath of one curve. If any
                    // append throws, separate ellipses are drawn instead, with f[2] given as both
                    // radii, and combined when there is more than one.
                    try { foreach (var f in furos) curva.AppendSubpathCircle(f[0], f[1], f[2]); }
                    catch { ok = false; }
                    if (ok) grupo = camDesenho.CreateCurve(curva);
                    else
                    {
                        dynamic furo = Cdr.App.CreateShapeRange();
                        foreach (var f in furos) furo.Add(camDesenho.CreateEllipse2(f[0], f[1], f[2], f[2]));
                        grupo = furo.Count > 1 ? furo.Combine() : Cdr.Item(furo, 1);
                    }
                }
                else
                {
                    // Each stroke t holds its start as t[0], t[1] and its end as t[2], t[3]; all
                    // of them become subpaths of one curve, so the result is a single shape.
                    var tracos = Respiro.Trama(r, comp, dist, margem, 43.6);
                    n = tracos.Count;
                    if (n == 0) throw new AvisoException("A peça é pequena demais para a trama com essa margem.");
                    foreach (var t in tracos)
                    {
                        dynamic sub = curva.CreateSubPath(t[0], t[1]);
                        // o traço é reto
                        sub.AppendLineSegment(t[2], t[3], false);
                    }
                    grupo = camDesenho.CreateCurve(curva);
                }
                // The name is set last on the finished shape and is the only link Nossos and
                // AcharCorte use to recognize it later.
                grupo.Name = NomeCortes;
                // sem preenchimento, só o contorno na espessura pedida
                try { grupo.Fill.ApplyNoFill(); } catch { }
                try { grupo.Outline.Width = esp; } catch { }
                // contorno na cor da linha de corte; sem ela, a cor de corte padrão
                try { grupo.Outline.Color.CopyAssign(corteAchado.Outline.Color); }
                catch
                {
                    try { grupo.Outline.Color.CopyAssign(SangriaCorte.CorCutContour()); } catch { }
                }
                // por cima da linha de corte
                try { grupo.OrderToFront(); } catch { }
            }
            // The count comes from Respiro's list, so it is the number of holes or strokes, not
            // the number of shapes created.
            Aviso(n + (circulos ? " furos adicionados no tanque." : " cortes adicionados no tanque."), true);
        }
    }

}
