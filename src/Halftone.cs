/*
 * Turns the current CorelDRAW selection into a halftone: it exports the selection to a temporary
 * PNG, reduces it to a grid of ink tones, and draws dots or bands as one curve. Ler does the
 * export and loading and fills the shared fields (box in mm, raster size, tone map, signature)
 * that Param, Previa and Gerar all read. Previa rebuilds a WPF path preview whenever a setting
 * changes, and Gerar first calls Ler again so the drawing always matches the selection. Pixel
 * sizes come from millimetre fields through the ratio pxW / bw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Runtime.Versioning;
using Forms = System.Windows.Forms;
using Microsoft.Win32;
using Color = System.Drawing.Color;
using Matrix = System.Windows.Media.Matrix;
using Point = System.Windows.Point;
using R = System.Runtime.InteropServices;
using Screen = System.Windows.Forms.Screen;
using CornerRadius = System.Windows.CornerRadius;
using Image = System.Windows.Controls.Image;
using Size = System.Windows.Size;
using Thickness = System.Windows.Thickness;
using WinMedia = System.Windows.Media;
using XamlReader = System.Windows.Markup.XamlReader;
using XmlReader = System.Xml.XmlReader;
using XmlWriter = System.Xml.XmlWriter;
using XmlWriterSettings = System.Xml.XmlWriterSettings;
using File = System.IO.File;
using Path = System.IO.Path;
using Directory = System.IO.Directory;


namespace BriveVo
{
    /// <summary>
    /// Halftone tool panel; Corpo supplies the markup, Ligar wires it, and AoAbrir triggers the
    /// first read.
    /// </summary>
    internal sealed class Halftone : Ferramenta
    {
        /// <summary>
        /// Generator built from the last tone map; null means there is nothing to preview or draw.
        /// </summary>
        private HalftoneGen gen;
        private double bx, by, bw, bh;          // caixa dos objetos, mm
        /// <summary>
        /// Raster size of the exported PNG; after loading it holds the bitmap's real width and
        /// height.
        /// </summary>
        private int pxW, pxH;
        /// <summary>
        /// Rounded box plus item count of the last read, used by Ler to skip a repeat export.
        /// </summary>
        private string assinatura;
        private string cor = "preto";
        /// <summary>
        /// Index into Formas, cast straight to HalftoneGen.Forma in Param, so positions here are
        /// read as that enum's values.
        /// </summary>
        private int forma;
        private static readonly string[] Formas = { "Círculo", "Quadrado", "Losango", "Linha" };
        /// <summary>
        /// Ink coverage per pixel, row-major, 0 for none and 1 for full.
        /// </summary>
        private float[] tons;
        /// <summary>
        /// Whether tons was built inverted, so Previa can tell when the checkbox no longer matches
        /// and reload.
        /// </summary>
        private bool tonsInvertidos;
        /// <summary>
        /// Path of the last exported PNG, reused to rebuild tones when only the invert option
        /// changes.
        /// </summary>
        private string arqAtual;

        public override string Titulo { get { return "Halftone"; } }

        protected override string Corpo
        {
            get
            {
                // The Replace calls edit the generated markup: one pushes the invert switch to the
                // right, the other changes the colour row's top margin from 0 to 16.
                return
                    "<Border Background='{DynamicResource CorPrevia}' CornerRadius='10' Height='170' Margin='0,0,0,6'>" +
                    "<Grid><ContentControl Name='previa' Focusable='False' Margin='8'/>" +
                    Xb.Vazio("txVazio", "Selecione uma imagem ou objeto no CorelDRAW", "info") + "</Grid></Border>" +
                    "<TextBlock Name='txInfo' FontSize='11' Foreground='{DynamicResource CorSuave}' " +
                    "HorizontalAlignment='Center' Margin='0,0,0,12'/>" +
                    Xb.Um(Xb.Rot("Forma do ponto"), "<ContentControl Name='formas' Focusable='False'/>", 10) +
            Xb.Par(Xb.Rot("Distância", "entre pontos"), Xb.Campo("tbCel", "2", "mm"),
                   Xb.Rot("Ângulo"), Xb.Campo("tbAng", "45", "°")) +
            Xb.Par(Xb.Rot("Ponto mínimo", "menores somem"), Xb.Campo("tbMin", "0.3", "mm"),
                   Xb.Rot("Ponto máximo", "100% = encosta"), Xb.Campo("tbMax", "100", "%"), 10) +

            // Ajuste da imagem, recolhido para não distrair de cara.
            "<Button Name='btTom' Style='{DynamicResource Link}' HorizontalContentAlignment='Stretch' Margin='0,16,0,0'>" +
            "<Grid><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>" +
            "<TextBlock Text='TOM' Style='{DynamicResource TituloSecao}'/>" +
            "<TextBlock Name='txTom' Grid.Column='1' Margin='10,0' FontSize='11' FontWeight='Normal' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center'/>" +
            "<TextBlock Name='txSetaTom' Grid.Column='2' Text='▸' FontSize='13' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center'/></Grid></Button>" +
            "<StackPanel Name='pnTom' Visibility='Collapsed' Margin='0,10,0,0'>" +
            Xb.Par(Xb.Rot("Contraste"), Xb.Campo("tbCon", "100", "%"),
                          Xb.Rot("Clarear"), Xb.Campo("tbBri", "0", "%")) +
            "<Grid Margin='0,10,0,0'><TextBlock Text='Inverter (claro vira ponto)' VerticalAlignment='Center'/>" +
            Xb.Chave("ckInv", false).Replace("VerticalAlignment='Center'", "HorizontalAlignment='Right' VerticalAlignment='Center'") + "</Grid></StackPanel>" +

            Xb.Um(Xb.Rot("Cor dos pontos"), "<ContentControl Name='cores' Focusable='False'/>", 0).Replace("Margin='0,0,0,0'", "Margin='0,16,0,0'") +
            Xb.Linha(16, Xb.Bt("btGerar", "Gerar halftone", "pri", "halftone")) +
            Xb.Linha(8, Xb.Bt("btLer", "Ler seleção", "sec", "atualizar"));
            }
        }

        protected override void Ligar()
        {
            Clique("btGerar", Gerar);
            // Clearing the signature makes Ler export again even when the box and count have not
            // changed.
            Clique("btLer", delegate { assinatura = null; Ler(true); });
            Clique("btTom", delegate
            {
                // Toggles the tone section and swaps the arrow glyph to match.
                bool ab = El("pnTom").Visibility != Visibility.Visible;
                El("pnTom").Visibility = ab ? Visibility.Visible : Visibility.Collapsed;
                El("txSetaTom").Text = ab ? "▾" : "▸";
            });

            // Cada caixa de número re-desenha a prévia assim que o valor muda.
            foreach (string id in new[] { "tbCel", "tbAng", "tbMin", "tbMax", "tbCon", "tbBri" })
            {
                // Restores the last value saved by Gerar under "ht_" plus the box name; any
                // failure keeps the default from the markup.
                try { El(id).Text = Config.Ler("ht_" + id, (string)El(id).Text); } catch { }
                El(id).TextChanged += new TextChangedEventHandler((o, e) => Ui.Seguro("halftone", Previa));
            }
            El("ckInv").Checked += new RoutedEventHandler((o, e) => Ui.Seguro("halftone", Previa));
            El("ckInv").Unchecked += new RoutedEventHandler((o, e) => Ui.Seguro("halftone", Previa));

            // A missing or unparsable setting leaves forma at 0, the first shape.
            int.TryParse(Config.Ler("ht_forma", "0"), out forma);
            cor = Config.Ler("ht_cor", "preto");
            Chips();
        }

        // Escolher a forma e a cor desenha a prévia na hora.
        private void Chips()
        {
            // Shape chips are built from markup and each one gets its own handler that saves the
            // choice and redraws.
            dynamic formas = Ui.Parse("<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
                Xb.Chips("htForma", "f", Formas, forma) + "</ContentControl>");
            for (int n = 0; n < Formas.Length; n++)
            {
                // ix copies n because the for variable is shared by every iteration, and each
                // handler must keep its own index.
                int ix = n; dynamic quem = Ui.Achar(formas, "f" + n);
                quem.Checked += new RoutedEventHandler(delegate { Ui.Seguro("forma", delegate { forma = ix; Config.Gravar("ht_forma", ix.ToString()); Previa(); }); });
            }
            El("formas").Content = formas;

            string[] cores = { "preto", "branco" };
            dynamic c = Ui.Parse("<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
                Xb.Chips("htCor", "c", new[] { "Preto", "Branco" }, Array.IndexOf(cores, cor) < 0 ? 0 : Array.IndexOf(cores, cor)) + "</ContentControl>");
            for (int n = 0; n < cores.Length; n++)
            {
                string cv = cores[n]; dynamic quem = Ui.Achar(c, "c" + n);
                quem.Checked += new RoutedEventHandler(delegate { Ui.Seguro("cor", delegate { cor = cv; Config.Gravar("ht_cor", cv); Previa(); }); });
            }
            El("cores").Content = c;
        }

        // Entrar na aba lê a seleção sozinho.
        public override void AoAbrir() { Ler(false); }

        /// <summary>
        /// avisar controls whether an empty selection shows a warning; opening the tab reads
        /// quietly, the button does not.
        /// </summary>
        private void Ler(bool avisar)
        {
            // With no CorelDRAW connection or document the generator is dropped and the preview
            // shows its empty state.
            if (!Painel.Corel.Ok || !Cdr.TemDoc) { gen = null; Previa(); return; }
            var itens = Cdr.Selecao();
            if (itens.Count == 0) { gen = null; if (avisar) Aviso("Selecione uma imagem ou objeto.", false); Previa(); return; }

            dynamic app = Painel.Corel.App;
            dynamic sr = app.CreateShapeRange();
            foreach (object it in itens) sr.Add(it);
            double x1, y1, x2, y2;
            using (new Cdr.Mm())
            {
                sr.GetBoundingBox(out x1, out y1, out x2, out y2, false);
                // Signature: the four box values rounded to 3 decimals plus the item count, so
                // tiny float noise does not force a new export.
                string assin = string.Join("|", new[] { x1, y1, x2, y2 }.Select(v => Math.Round(v, 3).ToString(CultureInfo.InvariantCulture))) + "|" + itens.Count;
                // Mesma seleção e mesma resolução: nada a refazer.
                double distPx = Math.Max(0.2, Num("tbCel", 2));
                // Reuses the raster unless the pixels per mm differ by half or more from 8 /
                // distance. Example: exported at distance 2 (4 px/mm); switching to 2.5 wants 3.2,
                // off by 25%, so it reuses; switching to 3 wants 2.67, off by 50%, so it exports
                // again.
                if (assin == assinatura && gen != null && Math.Abs((pxW / x2 - 8.0 / distPx) / (8.0 / distPx)) < 0.5) { Previa(); return; }
                // The third and fourth outputs are used as width and height from here on.
                bx = x1; by = y1; bw = x2; bh = y2;

                // 8 px por distância entre pontos: nitidez de sobra, mesmo aumentado.
                double m = Math.Min(8.0 / distPx, 4000.0 / Math.Max(x2, y2));
                // Example: distance 2 mm on a 100 × 50 mm box gives m = min(4, 40) = 4, so 400 ×
                // 200 px; a 2000 mm side caps m at 2 so the long side stays at 4000 px; sides
                // never drop below 16 px.
                pxW = Math.Max(16, (int)Math.Round(x2 * m));
                pxH = Math.Max(16, (int)Math.Round(y2 * m));

                string arq = Path.Combine(Path.GetTempPath(), "brivevo_halftone.png");
                if (!Cdr.ExportarPng(sr, arq, pxW, pxH)) { gen = null; Aviso("Não consegui ler a seleção.", false); Previa(); return; }
                // Selects the range again; a failure here is ignored.
                try { sr.CreateSelection(); } catch { }
                arqAtual = arq;
                // pxW and pxH are overwritten with the bitmap's real size, which is what Param and
                // Gerar scale against.
                gen = Carregar(arq, Marcado("ckInv"), out pxW, out pxH);
                assinatura = assin;
            }
            Previa();
        }

        /// <summary>
        /// Reads the PNG into tons and records the invert mode; w and h come back as the bitmap
        /// size.
        /// </summary>
        private HalftoneGen Carregar(string arq, bool inverter, out int w, out int h)
        {
            using (var bmp = new System.Drawing.Bitmap(arq))
            {
                w = bmp.Width; h = bmp.Height;
                // Lê os pixels pelo endereço de memória: GetPixel é lento no .NET Framework.
                var r = new System.Drawing.Rectangle(0, 0, w, h);
                // LockBits in 32bpp ARGB gives a fixed byte layout whatever the file's own format;
                // the buffer is copied out before unlocking.
                var bits = bmp.LockBits(r, System.Drawing.Imaging.ImageLockMode.ReadOnly,
                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                byte[] buf = new byte[bits.Stride * h];
                Marshal.Copy(bits.Scan0, buf, 0, buf.Length);
                bmp.UnlockBits(bits);

                // Rows start every Stride bytes, which can exceed w * 4, so offsets use Stride
                // rather than width.
                tons = new float[w * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int i = y * bits.Stride + x * 4;          // BGRA
                        double a = buf[i + 3] / 255.0;
                        // Rec. 709 luminance weights on the R, G and B bytes.
                        double lum = (0.2126 * buf[i + 2] + 0.7152 * buf[i + 1] + 0.0722 * buf[i]) / 255.0;
                        // O que o papel cobra: escuro = ponto grande.
                        tons[y * w + x] = (float)(a * (inverter ? lum : 1.0 - lum));
                    }
            }
            tonsInvertidos = inverter;
            return new HalftoneGen(tons, w, h);
        }

        /// <summary>
        /// Converts the text boxes into generator inputs, millimetre values into pixels;
        /// out-of-range entries are clamped instead of rejected.
        /// </summary>
        private void Param(out HalftoneGen.Forma f, out double celPx, out double ang, out double minPx, out double max, out double con, out double bri)
        {
            // Pixels per mm. Example: pxW 400 over bw 100 gives 4, so a 2 mm distance is 8 px and
            // a 0.3 mm minimum is 1.2 px.
            double k = pxW / Math.Max(1e-6, bw);
            f = (HalftoneGen.Forma)forma;
            celPx = Math.Max(0.2, Num("tbCel", 2)) * k;
            ang = Num("tbAng", 45);
            minPx = Math.Max(0, Num("tbMin", 0.3)) * k;
            // Maximum is a fraction with floor 0.1 (10%); contrast is a fraction with floor 0;
            // brightness is a signed fraction with no clamp.
            max = Math.Max(0.1, Num("tbMax", 100) / 100.0);
            con = Math.Max(0, Num("tbCon", 100) / 100.0);
            bri = Num("tbBri", 0) / 100.0;
        }

        private void Previa()
        {
            // Only the invert option forces a reload here, and only if the exported file still
            // exists.
            if (gen != null && tonsInvertidos != Marcado("ckInv") && File.Exists(arqAtual ?? ""))
                gen = Carregar(arqAtual, Marcado("ckInv"), out pxW, out pxH);
            El("txTom").Text = Ui.N(Num("tbCon", 100)) + "% · " + (Marcado("ckInv") ? "invertido" : "normal");
            if (gen == null)
            {
                El("previa").Content = null;
                El("txVazio").Visibility = Visibility.Visible;
                El("txInfo").Text = "";
                return;
            }
            El("txVazio").Visibility = Visibility.Collapsed;

            HalftoneGen.Forma f; double celPx, ang, minPx, max, con, bri;
            Param(out f, out celPx, out ang, out minPx, out max, out con, out bri);

            // Dot colour in the preview, with a contrasting background chosen below.
            string cCor = cor == "branco" ? "#ffffff" : "#1a1a1a";
            var inv = CultureInfo.InvariantCulture;
            // "F1 " sets the nonzero fill rule in the WPF path syntax.
            var sb = new StringBuilder("F1 ");

            int total, nos;
            if (f == HalftoneGen.Forma.Linha)
            {
                List<HalftoneGen.Faixa> fx = gen.Linhas(celPx, ang, minPx, max, con, bri);
                total = fx.Count;
                // Node count is estimated as twice the upper edge's points per band.
                nos = fx.Sum(z => z.Cima.Count * 2);
                foreach (var z in fx)
                {
                    sb.Append("M").Append(z.Cima[0][0].ToString("0.#", inv)).Append(",").Append(z.Cima[0][1].ToString("0.#", inv));
                    foreach (double[] p in z.Cima.Skip(1)) sb.Append(" L").Append(p[0].ToString("0.#", inv)).Append(",").Append(p[1].ToString("0.#", inv));
                    // Each band goes along its upper edge, then back along the lower edge in
                    // reverse, closing into one polygon.
                    for (int j = z.Baixo.Count - 1; j >= 0; j--) sb.Append(" L").Append(z.Baixo[j][0].ToString("0.#", inv)).Append(",").Append(z.Baixo[j][1].ToString("0.#", inv));
                    sb.Append("Z ");
                }
            }
            else
            {
                List<HalftoneGen.Ponto> pontos = gen.Pontos(f, celPx, ang, minPx, max, con, bri);
                total = pontos.Count; nos = total * 4;
                // Only the first 60,000 dots are drawn, but total still reports them all.
                foreach (var p in pontos.Take(60000))     // a prévia tem limite; o desenho vai inteiro
                    sb.Append(Forma(f, p.X, p.Y, p.Tam / 2, ang, inv));
            }

            // The grid is in raster pixels, the same units the generator uses, and the Viewbox
            // scales it uniformly into the preview area.
            El("previa").Content = Ui.Parse(
                "<Viewbox xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Stretch='Uniform'>" +
                "<Grid Width='" + pxW + "' Height='" + pxH + "' Background='" + (cor == "branco" ? "#2d2b28" : "#e9e4dc") + "' ClipToBounds='True'>" +
                "<Path Fill='" + cCor + "' Data='" + sb + "'/></Grid></Viewbox>");
            // Counts use Brazilian grouping; the size shown is the box in whole mm.
            El("txInfo").Text = total.ToString("N0", new CultureInfo("pt-BR")) +
                (f == HalftoneGen.Forma.Linha ? " linhas" : " pontos") + " · " + nos.ToString("N0", new CultureInfo("pt-BR")) + " nós · 1 objeto · " +
                Ui.N(Math.Round(bw)) + " × " + Ui.N(Math.Round(bh)) + " mm";
        }

        /// <summary>
        /// Returns one closed subpath in WPF path syntax; r is half the dot size.
        /// </summary>
        private static string Forma(HalftoneGen.Forma f, double x, double y, double r, double ang, CultureInfo c)
        {
            // Circle as two relative half arcs: from the left edge across +2r and back -2r, each
            // with the large-arc flag set.
            if (f == HalftoneGen.Forma.Circulo)
                return "M" + (x - r).ToString("0.##", c) + "," + y.ToString("0.##", c) +
                    " a" + r.ToString("0.##", c) + "," + r.ToString("0.##", c) + " 0 1 0 " + (2 * r).ToString("0.##", c) + ",0" +
                    " a" + r.ToString("0.##", c) + "," + r.ToString("0.##", c) + " 0 1 0 " + (-2 * r).ToString("0.##", c) + ",0Z ";
            // Quadrado: 4 cantos. Losango: mesmos 4 cantos girados 45°.
            double[] p = Cantos(f, x, y, r, ang);
            return "M" + p[0].ToString("0.##", c) + "," + p[1].ToString("0.##", c) +
                " L" + p[2].ToString("0.##", c) + "," + p[3].ToString("0.##", c) +
                " L" + p[4].ToString("0.##", c) + "," + p[5].ToString("0.##", c) +
                " L" + p[6].ToString("0.##", c) + "," + p[7].ToString("0.##", c) + "Z ";
        }

        // O quadrado e o losango de um ponto, vértice a vértice.
        private static double[] Cantos(HalftoneGen.Forma f, double x, double y, double r, double angGraus)
        {
            // The diamond is the same square turned an extra 45°.
            double rad = angGraus * Math.PI / 180.0 + (f == HalftoneGen.Forma.Losango ? Math.PI / 4 : 0);
            // Both branches give r·√2, the distance from centre to corner of a square of side 2r.
            double rr = f == HalftoneGen.Forma.Losango ? r * Math.Sqrt(2) : r * Math.Sqrt(2);
            // quadrado de lado 2r, rodado
            double[] o = new double[8];
            // Corners sit at rad + 45° + k·90°. Example: square, angle 0, r = 1 gives (1,1),
            // (-1,1), (-1,-1), (1,-1) around the centre.
            for (int k = 0; k < 4; k++)
            {
                double a = rad + Math.PI / 4 + k * Math.PI / 2;
                o[2 * k] = x + rr * Math.Cos(a);
                o[2 * k + 1] = y + rr * Math.Sin(a);
            }
            return o;
        }

        /// <summary>
        /// Reads again, saves the fields, then builds every subpath into one curve and places it on
        /// the active layer inside a single undo step.
        /// </summary>
        private void Gerar()
        {
            Ler(false);
            if (gen == null) throw new AvisoException("Selecione uma imagem ou objeto no CorelDRAW.");

            HalftoneGen.Forma f; double celPx, ang, minPx, max, con, bri;
            // Saves the settings used here so Ligar restores them next time.
            foreach (string id in new[] { "tbCel", "tbAng", "tbMin", "tbMax", "tbCon", "tbBri" })
                Config.Gravar("ht_" + id, (string)El(id).Text);
            Param(out f, out celPx, out ang, out minPx, out max, out con, out bri);
            // mm per pixel, the inverse of the k in Param.
            double k = bw / pxW;                         // volta de pixel para mm
            Func<double, double> px = delegate (double xx) { return bx + xx * k; };
            // Example: bx 10, by 20, bh 50, k 0.25: pixel row 0 maps to y 70 (top of the box) and
            // row 200 to y 20 (bottom).
            Func<double, double> py = delegate (double yy) { return by + bh - yy * k; };   // eixo do Corel é de baixo pra cima

            dynamic app = Painel.Corel.App; dynamic doc = Cdr.ExigirDoc();
            int total = 0;
            using (Progresso pg = Progresso.Abrir("Halftone", "Calculando os pontos…"))
            using (new Cdr.Mm())
            using (new Cdr.Desfazer("BriveVo: halftone"))
            {
                // rapido records whether Optimization was switched on, so the finally block only
                // undoes what was set.
                bool rapido = false;
                try { app.Optimization = true; rapido = true; } catch { }
                try
                {
                    dynamic lay;
                    // Builds on a detached curve; the second call is used if the document does not
                    // accept the first.
                    try { lay = doc.CreateCurve(); } catch { lay = app.CreateCurve(doc); }
                    bool ok = true;
                    if (f == HalftoneGen.Forma.Linha)
                    {
                        List<HalftoneGen.Faixa> fx = gen.Linhas(celPx, ang, minPx, max, con, bri);
                        foreach (var z in fx)
                        {
                            // 0,25 mm de desvio: indistinguível do ponto a ponto.
                            List<double[]> pts = Simplificar(z.Cima.Concat(z.Baixo.AsEnumerable().Reverse()).ToList(),
                                0.25 / k);
                            // Tolerance 0.25 / k is 0.25 mm in pixels; e.g. at 0.25 mm per px it
                            // is 1 px.
                            dynamic sp = lay.CreateSubPath(px(pts[0][0]), py(pts[0][1]));
                            for (int j = 1; j < pts.Count; j++) sp.AppendLineSegment(px(pts[j][0]), py(pts[j][1]));
                            sp.Closed = true;
                            // Progress updates every 20 bands to limit calls.
                            if (++total % 20 == 0) pg.Passo((double)total / fx.Count, "Desenhando " + total + " de " + fx.Count + " linhas…");
                        }
                    }
                    else
                    {
                        List<HalftoneGen.Ponto> pontos = gen.Pontos(f, celPx, ang, minPx, max, con, bri);
                        // Above 150,000 dots the user must confirm; declining returns before
                        // anything is placed, and the enclosing blocks still run their cleanup.
                        if (pontos.Count > 150000 && !Dialogo.Confirmar("Halftone",
                            pontos.Count.ToString("N0") + " pontos é muita coisa para recorte e impressão. Aumente a distância entre pontos ou continue mesmo assim.",
                            "Continuar", "halftone", false)) return;
                        foreach (var p in pontos)
                        {
                            double r = p.Tam / 2 * k;
                            if (f == HalftoneGen.Forma.Circulo)
                            {
                                // After the first failure of the built-in circle, ok stays false
                                // and that dot and every later one use the four-arc version.
                                if (ok)
                                    try { lay.AppendSubpathCircle(px(p.X), py(p.Y), r); } catch { ok = false; }
                                if (!ok) Circulo(lay, px(p.X), py(p.Y), r);   // 4 arcos quando não há suporte
                            }
                            else
                            {
                                // Corners are computed in pixels and each is mapped to mm
                                // separately, so the y flip applies per vertex.
                                double[] q = Cantos(f, p.X, p.Y, p.Tam / 2, ang);
                                dynamic sp = lay.CreateSubPath(px(q[0]), py(q[1]));
                                sp.AppendLineSegment(px(q[2]), py(q[3]));
                                sp.AppendLineSegment(px(q[4]), py(q[5]));
                                sp.AppendLineSegment(px(q[6]), py(q[7]));
                                sp.Closed = true;
                            }
                            if (++total % 250 == 0) pg.Passo((double)total / pontos.Count, "Desenhando " + total.ToString("N0") + " de " + pontos.Count.ToString("N0") + " pontos…");
                        }
                    }
                    // Nothing is placed when every dot or band was filtered out.
                    if (total == 0) throw new AvisoException("Nenhum ponto: a seleção é clara demais ou o ponto mínimo está grande.");
                    pg.Passo(1, "Colocando no CorelDRAW…");
                    dynamic atual = doc.ActiveLayer;
                    // All subpaths become one object on the active layer.
                    dynamic sr = atual.CreateCurve(lay);
                    // White is CMYK 0,0,0,0; black is 100% K only.
                    sr.Fill.ApplyUniformFill(cor == "branco" ? app.CreateCMYKColor(0, 0, 0, 0) : app.CreateCMYKColor(0, 0, 0, 100));
                    sr.Outline.SetNoOutline();
                    try { sr.Name = "Halftone"; } catch { }
                    doc.ClearSelection(); sr.Selected = true;
                }
                finally
                {
                    // Also refreshes the window, since drawing ran with Optimization on.
                    if (rapido)
                    {
                        try { app.Optimization = false; } catch { }
                        try { app.ActiveWindow.Refresh(); } catch { }
                    }
                }
            }
            // Forces the next read to export again instead of reusing the old raster.
            assinatura = null;
            Aviso("Halftone pronto: " + total.ToString("N0") + (f == HalftoneGen.Forma.Linha ? " linhas" : " pontos") + " numa curva só.", true);
        }

        // Círculo em 4 arcos de Bézier, para quando não há AppendSubpathCircle.
        private static void Circulo(dynamic crv, double cx, double cy, double r)
        {
            // 0.5523 is the usual cubic Bézier factor for a quarter circle.
            double k = 0.5523 * r;
            dynamic sp = crv.CreateSubPath(cx + r, cy);
            // Each call passes the end point then two control points; the four quarters go from
            // the right edge through top, left and bottom back to the start.
            sp.AppendCurveSegment2(cx, cy + r, cx + r, cy + k, cx + k, cy + r);
            sp.AppendCurveSegment2(cx - r, cy, cx - k, cy + r, cx - r, cy + k);
            sp.AppendCurveSegment2(cx, cy - r, cx - r, cy - k, cx - k, cy - r);
            sp.AppendCurveSegment2(cx + r, cy, cx + k, cy - r, cx + r, cy - k);
            sp.Closed = true;
        }

        // Douglas–Peucker. Com menos de 4 pontos devolve a lista como veio.
        private static List<double[]> Simplificar(List<double[]> p, double tol)
        {
            // Lists shorter than 4 come back as the same instance; longer ones always keep their
            // first and last points.
            if (p.Count < 4) return p;
            bool[] keep = new bool[p.Count];
            keep[0] = keep[p.Count - 1] = true;
            // Uses an explicit stack of index ranges instead of recursion.
            var pilha = new Stack<int[]>();
            pilha.Push(new[] { 0, p.Count - 1 });
            while (pilha.Count > 0)
            {
                var s = pilha.Pop();
                int a = s[0], b = s[1];
                double m = 0; int idx = -1;
                double ax = p[a][0], ay = p[a][1], bx = p[b][0], by = p[b][1];
                double dx = bx - ax, dy = by - ay, len = Math.Sqrt(dx * dx + dy * dy);
                for (int i = a + 1; i < b; i++)
                {
                    // Perpendicular distance from the chord via the cross product; if both ends
                    // coincide it falls back to plain distance to that end.
                    double d = len < 1e-9
                        ? Math.Sqrt(Math.Pow(p[i][0] - ax, 2) + Math.Pow(p[i][1] - ay, 2))
                        : Math.Abs(dx * (ay - p[i][1]) - dy * (ax - p[i][0])) / len;
                    if (d > m) { m = d; idx = i; }
                }
                // A range is split only when its farthest point is beyond tol. Example: tol 1 on
                // (0,0), (1,0.2), (2,0), (3,0): the farthest point is 0.2 away, so only the two
                // ends are kept.
                if (idx > 0 && m > tol) { keep[idx] = true; pilha.Push(new[] { a, idx }); pilha.Push(new[] { idx, b }); }
            }
            // Kept points are returned in their original order.
            var o = new List<double[]>();
            for (int i = 0; i < p.Count; i++) if (keep[i]) o.Add(p[i]);
            return o;
        }
    }
}
