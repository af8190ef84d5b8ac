/*
 * Reads the current CorelDRAW selection by exporting it to a temporary PNG and loads it as packed
 * RGBA bytes into orig, together with its page box in bx, by, bw and bh. From there it can place
 * an adjusted and optionally enlarged copy of the image, or vectorize it and draw one filled curve
 * per color. Ler sets that shared state, and Previa, Final, Colocar and Desenhar read it. Colocar
 * and Vetorizar call Ler first when nothing has been read yet. Both place their result 5 mm to the
 * right of the source box.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    // ====================================================================
    // VETORIZE - ARTE EM IMAGEM -> VETOR: prepara a imagem (ajustes,
    // ampliar) e vetoriza em caminhos coloridos que se colocam ao lado
    // do objeto de origem.
    // ====================================================================
    internal sealed class Vetorize : Ferramenta
    {
        /// <summary>
        /// The index chosen in cbAmp maps to an enlargement factor in Final: 0 gives 1, 1 gives 2
        /// and 2 gives 4.
        /// </summary>
        private static readonly string[] Amplia = { "1×", "2×", "4×" };
        /// <summary>
        /// The index chosen in cbDet is used in Vetorizar. 0 (Liso) gives tolerance 1.0 and
        /// smoothness 2, 1 (Normal) gives 0.6 and 1, and 2 (Fiel) gives 0.4 and 0.
        /// </summary>
        private static readonly string[] Detalhes = { "Liso", "Normal", "Fiel" };

        // a selecao lida: os pixels RGBA da imagem original
        private byte[] orig;
        /// <summary>
        /// Pixel size of orig; orig holds ow*oh*4 bytes, row by row, in R, G, B, A order.
        /// </summary>
        private int ow, oh;
        // caixa, na pagina (mm), do objeto de origem
        private double bx, by, bw, bh;

        public override string Titulo => "Vetorize";

        /// <summary>
        /// The element names in this markup are the ones El looks up. cbCores has "Automático" at
        /// index 0, then the counts 2 to 16, because Enumerable.Range(2, 15) yields 15 values
        /// starting at 2.
        /// </summary>
        protected override string Corpo =>
            "<Border Background='{DynamicResource CorPrevia}' CornerRadius='10' Height='180' Margin='0,0,0,6'>"
          + "<Grid><Image Name='imgPrevia' Stretch='Uniform' Margin='8'/>"
          + Xb.Vazio("txVazio", "Selecione uma imagem no CorelDRAW", "info") + "</Grid></Border>"
          + "<Grid Margin='0,0,0,4'><ContentControl Name='verChips' Focusable='False' "
          + "HorizontalAlignment='Left'/><TextBlock Name='txInfo' FontSize='11' "
          + "Foreground='{DynamicResource CorSuave}' HorizontalAlignment='Right' "
          + "VerticalAlignment='Center'/></Grid>"

          + Xb.Secao("Melhorar imagem")
          + Xb.Par(Xb.Rot("Brilho"), Xb.Campo("tbBri", "0", "%", 0, double.NaN), Xb.Rot("Contraste"), Xb.Campo("tbCon", "0", "%", 0, double.NaN), 0)
          + Xb.Par(Xb.Rot("Saturação"), Xb.Campo("tbSat", "0", "%", 0, double.NaN), Xb.Rot("Nitidez"), Xb.Campo("tbNit", "0", "%", 0, double.NaN), 10)
          + Xb.Par(Xb.Rot("Reduzir ruído"), Xb.Campo("tbRui", "0", "%", 0, double.NaN), Xb.Rot("Ampliar"), "<ComboBox Name='cbAmp' SelectedIndex='0'>" + string.Join("", Amplia.Select(a => "<ComboBoxItem Content='" + a + "'/>")) + "</ComboBox>", 10)
          + Xb.Linha(12, Xb.Bt("btColocar", "Colocar imagem melhorada", "sec", "importar"))

          + Xb.Secao("Vetorizar")
          + Xb.Par(Xb.Rot("Cores"), "<ComboBox Name='cbCores' SelectedIndex='0'><ComboBoxItem Content='Automático'/>" + string.Join("", Enumerable.Range(2, 15).Select(n => "<ComboBoxItem Content='" + n + "'/>")) + "</ComboBox>",
                 Xb.Rot("Detalhe"), "<ComboBox Name='cbDet' SelectedIndex='1'>" + string.Join("", Detalhes.Select(a => "<ComboBoxItem Content='" + a + "'/>")) + "</ComboBox>", 0)
          + "<Grid Margin='0,10,0,0'><TextBlock Text='Ignorar fundo branco' VerticalAlignment='Center'/>"
          + Xb.Chave("ckFundo", true).Replace("VerticalAlignment='Center'", "HorizontalAlignment='Right' VerticalAlignment='Center'") + "</Grid>"
          + Xb.Linha(14, Xb.Bt("btVetorizar", "Vetorizar", "pri", "vetorize"))

          + Xb.Linha(8, Xb.Bt("btLer", "Ler seleção", "sec", "atualizar"));

        protected override void Ligar()
        {
            // Ler(true) shows a warning when nothing is selected; AoAbrir calls it with false so
            // opening the panel stays silent.
            Clique("btLer", () => Ler(true));
            Clique("btColocar", Colocar);
            Clique("btVetorizar", Vetorizar);
            // Each edit to an adjustment field redraws the preview at once, wrapped in Ui.Seguro.
            foreach (var nome in new[] { "tbBri", "tbCon", "tbSat", "tbNit", "tbRui" })
            {
                var c = El(nome);
                c.TextChanged += new TextChangedEventHandler((_, __) => Ui.Seguro("previa", Previa));
            }
            // chips: ver a imagem original ou a ajustada
            var ver = Ui.Parse("<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" + Xb.Chips("vzVer", "v", new[] { "Original", "Ajustada" }, 1) + "</ContentControl>");
            // Chip v0 shows the original and v1 the adjusted image; verAjustada starts true to
            // match the initial index 1.
            for (int i = 0; i < 2; i++)
            {
                // The for loop variable is shared by all iterations, so without this copy both
                // handlers would see i after the loop ends, which is 2.
                int idx = i;
                var rb = Ui.Achar(ver, "v" + i);
                rb.Checked += new RoutedEventHandler((_, __) => Ui.Seguro("ver", () => { verAjustada = idx == 1; Previa(); }));
            }
            // The combo indices saved by Vetorizar are restored here; a missing or unparsable
            // value is swallowed and the markup defaults stay.
            El("verChips").Content = ver;
            // cores e detalhe gravados na ultima vetorizacao
            try { ((ComboBox)El("cbCores")).SelectedIndex = int.Parse(Config.Ler("vz_cores", "0")); ((ComboBox)El("cbDet")).SelectedIndex = int.Parse(Config.Ler("vz_det", "1")); }
            catch { }
        }

        public override void AoAbrir() => Ler(false);

        // --------------------------------------------------------------
        // PNG <-> pixels (via GDI)

        private static byte[] LerPng(string arq, out int w, out int h)
        {
            // The bitmap is locked as 32bpp ARGB, whose bytes in memory run B, G, R, A. The whole
            // stride-padded buffer is copied out, then repacked into tight RGBA.
            using (var bmp = new System.Drawing.Bitmap(arq))
            {
                w = bmp.Width; h = bmp.Height;
                var d = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                var raw = new byte[d.Stride * h];
                System.Runtime.InteropServices.Marshal.Copy(d.Scan0, raw, 0, raw.Length);
                bmp.UnlockBits(d);
                var rgba = new byte[w * h * 4];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        // s indexes the stride buffer and o the packed array. For example, with w
                        // = 3 and a stride of 12, pixel (1, 2) gives s = 28 and o = 28.
                        int s = y * d.Stride + x * 4, o = (y * w + x) * 4;
                        rgba[o] = raw[s + 2]; rgba[o + 1] = raw[s + 1]; rgba[o + 2] = raw[s + 0]; rgba[o + 3] = raw[s + 3];
                    }
                return rgba;
            }
        }

        /// <summary>
        /// This is the reverse of LerPng: RGBA is swapped back to B, G, R, A and written row by row
        /// into the locked stride buffer before saving as PNG.
        /// </summary>
        private static void SalvarPng(string arq, byte[] rgba, int w, int h)
        {
            using (var bmp = new System.Drawing.Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                var d = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h),
                    System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                var raw = new byte[d.Stride * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int s = y * d.Stride + x * 4, o = (y * w + x) * 4;
                        raw[s] = rgba[o + 2]; raw[s + 1] = rgba[o + 1]; raw[s + 2] = rgba[o + 0]; raw[s + 3] = rgba[o + 3];
                    }
                System.Runtime.InteropServices.Marshal.Copy(raw, 0, d.Scan0, raw.Length);
                bmp.UnlockBits(d);
                bmp.Save(arq, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        // --------------------------------------------------------------
        // PREPARAR

        private void Ler(bool avisar)
        {
            // orig is cleared first, so every early return leaves the preview empty and makes
            // Colocar and Vetorizar stop.
            orig = null;
            if (!Painel.Corel.Ok || !Cdr.TemDoc) { Previa(); return; }
            var sel = Cdr.Selecao();
            if (sel.Count == 0)
            {
                if (avisar) { Aviso("Selecione uma imagem (ou objeto) no CorelDRAW.", false); }
                Previa(); return;
            }
            // o objeto de origem, num ShapeRange
            dynamic app = Painel.Corel.App;
            // The selection is gathered into one ShapeRange, so several objects are measured and
            // exported together as one image.
            dynamic os = app.CreateShapeRange();
            foreach (var s in sel) os.Add(s);
            double cx, cy, cw, ch;
            using (new Cdr.Mm())
            {
                os.GetBoundingBox(out cx, out cy, out cw, out ch, false);
                // The box is read inside the Cdr.Mm scope and kept in millimetres; Colocar and
                // Desenhar place their results from it.
                bx = cx; by = cy; bw = cw; bh = ch;
                // tamanho em pixels: 8 px/mm, ou o bitmap na resolucao nativa
                double pw = cw * 8.0, ph = ch * 8.0;
                // A single bitmap shape is exported at its own pixel size instead of 8 px per mm;
                // any error reading it keeps the 8 px/mm size.
                if (sel.Count == 1)
                {
                    try
                    {
                        if ((int)sel[0].Type == 5)   // cdrBitmapShape
                        {
                            pw = (int)sel[0].Bitmap.SizeWidth;
                            ph = (int)sel[0].Bitmap.SizeHeight;
                        }
                    }
                    catch { }
                }
                // The longer side is capped at 2500 px and never enlarged. For example, 400 × 100
                // mm gives 3200 × 800 px, f = 0.78125 and a 2500 × 625 export; each side is at
                // least 8 px.
                double f = Math.Min(1.0, 2500.0 / Math.Max(pw, ph));
                int w = Math.Max(8, (int)Math.Round(pw * f));
                int h = Math.Max(8, (int)Math.Round(ph * f));
                string tmp = Path.Combine(Path.GetTempPath(), "brivevo_vetorize.png");
                if (!Cdr.ExportarPng(os, tmp, w, h)) { Aviso("Não consegui ler a seleção.", false); Previa(); return; }
                // reselecionar o objeto de origem
                try { os.CreateSelection(); } catch { }
                orig = LerPng(tmp, out ow, out oh);
            }
            Previa();
        }

        private void Ajustes(out double bri, out double con, out double sat, out double nit, out double rui)
        {
            // Brightness, contrast and saturation are clamped to -100..100, sharpness and noise
            // reduction to 0..100.
            bri = Clamp(Num("tbBri"), -100, 100); con = Clamp(Num("tbCon"), -100, 100); sat = Clamp(Num("tbSat"), -100, 100);
            nit = Clamp(Num("tbNit"), 0, 100); rui = Clamp(Num("tbRui"), 0, 100);
        }

        private static double Clamp(double v, double a, double b) => Math.Max(a, Math.Min(b, v));

        private byte[] Ajustada(byte[] img, int w, int h)
        {
            Ajustes(out double bri, out double con, out double sat, out double nit, out double rui);
            return ImagemAjustes.Aplicar(img, w, h, bri, con, sat, nit, rui);
        }

        /// <summary>
        /// These are preview-only state fields: verAjustada follows the chips, and previaN rotates
        /// the preview file name.
        /// </summary>
        private bool verAjustada = true;
        private int previaN;

        private void Previa()
        {
            if (orig == null) { El("imgPrevia").Source = null; El("txVazio").Visibility = Visibility.Visible; El("txInfo").Text = ""; return; }
            El("txVazio").Visibility = Visibility.Collapsed;
            int w = ow, h = oh;
            byte[] img = orig;
            // a previa so precisa de ~500 px
            if (Math.Max(ow, oh) > 520)
            {
                double f = 520.0 / Math.Max(ow, oh);
                img = Reduzir(orig, ow, oh, f, out w, out h);
            }
            if (verAjustada) img = Ajustada(img, w, h);
            // caminho VARIANTE: o WPF guarda a URI no cache e nao
            // recarregaria o PNG do mesmo caminho
            string arq = Path.Combine(Path.GetTempPath(), "brivevo_vz_previa" + (previaN++ % 4) + ".png");
            SalvarPng(arq, img, w, h);
            // OnLoad reads the whole file when the image is created, and IgnoreImageCache skips
            // any cached copy. Together they keep the newly written pixels showing.
            var bi = Ui.Parse("<BitmapImage xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' CacheOption='OnLoad' CreateOptions='IgnoreImageCache' UriSource='" + Ui.Esc(new Uri(arq).AbsoluteUri) + "'/>");
            El("imgPrevia").Source = bi;
            // The pixel size shown is that of orig, not of the reduced preview.
            El("txInfo").Text = ow + " × " + oh + " px · " + Ui.N(Math.Round(bw)) + " × " + Ui.N(Math.Round(bh)) + " mm";
        }

        /// <summary>
        /// Each output pixel averages a block of source pixels from floor(x/f) to floor((x+1)/f)+1,
        /// clamped to the image. For example, with f = 0.5 and x = 3, the block covers source
        /// columns 6 to 8. Math.Max(1, n) keeps an empty block from dividing by zero.
        /// </summary>
        private static byte[] Reduzir(byte[] s, int w, int h, double f, out int nw, out int nh)
        {
            nw = Math.Max(1, (int)(w * f)); nh = Math.Max(1, (int)(h * f));
            var o = new byte[nw * nh * 4];
            for (int y = 0; y < nh; y++)
                for (int x = 0; x < nw; x++)
                {
                    int x0 = (int)(x / f), y0 = (int)(y / f), x1 = Math.Min(w, (int)((x + 1) / f) + 1), y1 = Math.Min(h, (int)((y + 1) / f) + 1);
                    var m = new double[4]; int n = 0;
                    for (int yy = y0; yy < y1; yy++) for (int xx = x0; xx < x1; xx++) { for (int k = 0; k < 4; k++) m[k] += s[(yy * w + xx) * 4 + k]; n++; }
                    for (int k = 0; k < 4; k++) o[(y * nw + x) * 4 + k] = (byte)(m[k] / Math.Max(1, n));
                }
            return o;
        }

        // a imagem ja ajustada e ampliada
        private byte[] Final(out int w, out int h, out double fator)
        {
            // The adjustments run on the full-size orig, not on the reduced preview copy.
            var img = Ajustada(orig, ow, oh);
            int amp = 0;
            try { amp = (int)((dynamic)El("cbAmp")).SelectedIndex; } catch { }
            fator = amp == 2 ? 4 : amp == 1 ? 2 : 1;
            if (fator > 1)
                img = ImagemAjustes.Ampliar(img, ow, oh, fator, out w, out h);
            else { w = ow; h = oh; }
            return img;
        }

        private void Colocar()
        {
            // If nothing is loaded, the selection is read with a warning; the second check stops
            // when it is still empty.
            if (orig == null) { Ler(true); }
            if (orig == null) { return; }
            byte[] img;
            int w, h;
            using (Progresso.Abrir("Melhorar imagem", "Aplicando os ajustes…"))
            {
                img = Final(out w, out h, out _);
            }
            // The time in the name gives a different file each second.
            string sai = Path.Combine(Path.GetTempPath(), "BriveVo_melhorada_" + DateTime.Now.ToString("HHmmss") + ".png");
            SalvarPng(sai, img, w, h);
            dynamic c = Cdr.ExigirDoc();
            using (new Cdr.Mm())
            using (new Cdr.Desfazer("BriveVo: imagem melhorada"))
            {
                c.ActiveLayer.Import(sai);
                // The shape that is active after Import is taken to be the imported image.
                dynamic nova = c.ActiveShape;
                // o tamanho da imagem original, ao lado dela
                try { nova.SetSize(bw, bh); nova.SetPosition(bx + bw + 5, by + bh); } catch (Exception e) { Log.Info("posição imagem: " + e.Message); }
                try { nova.Name = "Imagem melhorada"; } catch { }
            }
            Aviso("Imagem melhorada ao lado da original (" + w + " × " + h + " px).", true);
        }

        // --------------------------------------------------------------
        // VETORIZAR E COLOCAR

        private void Vetorizar()
        {
            if (orig == null) { Ler(true); }
            if (orig == null) { return; }
            // The indices are saved before running, so Ligar restores them on the next open even
            // if the run later fails.
            Config.Gravar("vz_cores", ((int)((dynamic)El("cbCores")).SelectedIndex).ToString());
            Config.Gravar("vz_det", ((int)((dynamic)El("cbDet")).SelectedIndex).ToString());
            int cores = 0;
            // Index 0 leaves cores at 0 (automatic); index n > 0 means n + 1 colors, so index 1
            // asks for 2.
            try { cores = (int)((dynamic)El("cbCores")).SelectedIndex; if (cores > 0) { cores += 1; } } catch { }
            int det = 1;
            try { det = (int)((dynamic)El("cbDet")).SelectedIndex; } catch { }
            bool semFundo = Marcado("ckFundo");
            List<Vetorizador.Camada> camadas = null;
            int iw = 0, ih = 0;
            using (var prog = Progresso.Abrir("Vetorizar", "Preparando a imagem…"))
            {
                double fracao = 0; string msg = "Preparando a imagem…";
                Exception erro = null;
                int w, h; byte[] img = Final(out w, out h, out double fAmp);
                // a detecao de arestas em resolucao quase 1:1 com o original
                double fInt = Math.Min(4.0 / fAmp, Math.Max(1.0, 1400.0 / Math.Max(w, h)));
                var t = Task.Run(() =>
                {
                    try
                    {
                        int w2 = w, h2 = h; var img2 = img;
                        // An enlargement under 1.15 is skipped, and fInt is reset to 1 so that fa
                        // matches the scale actually used.
                        if (fInt > 1.15) img2 = ImagemAjustes.Ampliar(img, w, h, fInt, out w2, out h2);
                        else fInt = 1;
                        // fa is the total scale from orig to the traced image. Tolerance grows
                        // with it linearly, and ManchaMin grows with its square because it is an
                        // area. For example, Normal with fa = 2.8 gives tolerance 1.68 and
                        // ManchaMin 94.08.
                        double fa = fAmp * fInt;
                        var v = new Vetorizador(img2, w2, h2);
                        // The callback runs on the worker thread and only stores the fraction and
                        // message; the UI loop below reads them.
                        v.Progresso = (f, s) => { fracao = f; msg = s; };
                        var op = new Vetorizador.Opcoes
                        {
                            Cores = cores,
                            IgnorarFundoBranco = semFundo,
                            Tolerancia = (det == 0 ? 1.0 : det == 2 ? 0.4 : 0.6) * fa,
                            Suavidade = det == 0 ? 2 : det == 2 ? 0 : 1,
                            ManchaMin = 12 * fa * fa
                        };
                        camadas = v.Vetorizar(op); iw = w2; ih = h2;
                    }
                    catch (Exception e) { erro = e; }
                });
                // The UI thread polls every 40 ms, maps the vectorizer's fraction into 0 to 0.85
                // and pumps messages so the dialog keeps updating.
                while (!t.IsCompleted) { prog.Passo(fracao * 0.85, msg); System.Threading.Thread.Sleep(40); Progresso.Bombear(); }
                // An exception caught on the worker is raised here, on the UI thread.
                if (erro != null) { throw erro; }
                if (camadas == null || camadas.Count == 0) { throw new AvisoException("Nada para vetorizar (imagem vazia ou só fundo branco)."); }
                prog.Passo(0.88, "Desenhando no CorelDRAW…");
                // Drawing fills the remaining progress from 0.88 to 1.
                Desenhar(camadas, iw, ih, prog);
            }
            // The total node count is summed over all layers for the final message.
            int n = camadas.Sum(cm => cm.Nos);
            Aviso("Vetor pronto: " + camadas.Count + (camadas.Count == 1 ? " cor" : " cores") + ", " + n.ToString("N0", new System.Globalization.CultureInfo("pt-BR")) + " nós.", true);
        }

        // uma curva por cor, com preenchimento uniforme e sem contorno;
        // no fim o vetor (agrupado se tiver mais de uma cor) fica selecionado
        private void Desenhar(List<Vetorizador.Camada> camadas, int iw, int ih, Progresso prog)
        {
            dynamic app = Painel.Corel.App;
            dynamic c = Cdr.ExigirDoc();
            // s is mm per image pixel across and sy is mm per image pixel down. With bw = 100 mm
            // and iw = 2000 px, s is 0.05 mm.
            double s = bw / iw, sy = bh / ih;
            // The drawing goes 5 mm to the right of the source box, like the image placed by
            // Colocar.
            double dx = bw + 5;   // o desenho nasce ao lado da imagem de origem
            // Y flips the axis, because image rows go down while page y goes up. For example, with
            // by = 50, bh = 80 and sy = 0.05, py = 400 maps to 110 mm.
            Func<double, double> X = px => bx + dx + px * s, Y = py => by + bh - py * sy;
            // Optimization ligado enquanto desenha
            bool opt = false;
            // opt records whether enabling succeeded, so finally only turns off what was turned
            // on.
            try { app.Optimization = true; opt = true; } catch { }
            try
            {
                using (new Cdr.Mm())
                using (new Cdr.Desfazer("BriveVo: vetorizar"))
                {
                    dynamic layer = c.ActiveLayer;
                    // top collects one shape per color for grouping at the end.
                    dynamic top = app.CreateShapeRange();
                    int i = 0;
                    foreach (var cor in camadas)
                    {
                        dynamic curva;
                        // sem CreateCurve no documento, a curva vem do Application
                        try { curva = c.CreateCurve(); }
                        catch { curva = app.CreateCurve(c); }
                        // Every path of one color becomes a closed subpath of the same curve, so
                        // all regions of that color share a single fill.
                        foreach (var cam in cor.Caminhos)
                        {
                            // Empty paths are skipped because a subpath needs a start point taken
                            // from its first segment.
                            if (cam.Segs.Count == 0) continue;
                            var p1 = cam.Segs[0];
                            dynamic sp = curva.CreateSubPath(X(p1.X0), Y(p1.Y0));
                            foreach (var sg in cam.Segs)
                            {
                                // Each segment appends up to its end point (X1, Y1); a curve
                                // segment passes its two control points after the end point.
                                if (sg.Reta) sp.AppendLineSegment(X(sg.X1), Y(sg.Y1));
                                else sp.AppendCurveSegment2(X(sg.X1), Y(sg.Y1), X(sg.C1X), Y(sg.C1Y), X(sg.C2X), Y(sg.C2Y));
                            }
                            sp.Closed = true;
                        }
                        dynamic sh = layer.CreateCurve(curva);
                        sh.Fill.ApplyUniformFill(app.CreateRGBColor(cor.R, cor.G, cor.B));
                        sh.Outline.SetNoOutline();
                        // The name holds the color as hex, for example "Cor #FF8800".
                        try { sh.Name = "Cor #" + cor.R.ToString("X2") + cor.G.ToString("X2") + cor.B.ToString("X2"); } catch { }
                        top.Add(sh);
                        // i is incremented before dividing, so the last color reports exactly 1.0.
                        prog.Passo(0.88 + 0.12 * (++i) / camadas.Count, "Desenhando a cor " + i + " de " + camadas.Count + "…");
                    }
                    // More than one color is grouped; a single color leaves its only shape, item
                    // 1, as the result.
                    dynamic sel = (int)top.Count > 1 ? top.Group() : Cdr.Item(top, 1);
                    try { sel.Name = "Vetor BriveVo"; } catch { }
                    c.ClearSelection();
                    sel.Selected = true;
                }
            }
            finally
            {
                // o Optimization nao pode ficar ligado
                if (opt)
                {
                    // Turning Optimization off and refreshing the window runs even when drawing
                    // throws.
                    try { app.Optimization = false; } catch { }
                    try { app.ActiveWindow.Refresh(); } catch { }
                }
            }
        }
    }
}
