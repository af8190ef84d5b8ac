/*
 * Tests the halftone generator and the image adjustment routines. Carregar writes a temporary PNG,
 * passes it to Halftone's private loader through reflection, and reads back the per-pixel tone
 * array; Uniforme and Rgba build synthetic inputs directly. Tones run from 0 for white to 1 for
 * dark, and Pontos and Linhas turn them into dots or variable-width bands on a cell grid.
 * ImagemAjustes works on RGBA byte buffers with four bytes per pixel in row order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace BriveVo.Tests
{
    public class ImagemTests
    {
        /// <summary>
        /// The private static helpers of Halftone are looked up with these flags.
        /// </summary>
        const BindingFlags Priv = BindingFlags.NonPublic | BindingFlags.Static;

        // PNG w × h, cada pixel pela cor que f dá a (x, y), lido pelo Carregar do Halftone
        static HalftoneGen Carregar(int w, int h, Func<int, int, Color> f, bool inverter, out float[] tons)
        {
            // A unique file name per call keeps runs from colliding, and the finally block deletes
            // the file even when an assertion fails.
            string arq = Path.Combine(Path.GetTempPath(), "brivevo_teste_ht_" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                using (var bmp = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++) bmp.SetPixel(x, y, f(x, y));
                    bmp.Save(arq, System.Drawing.Imaging.ImageFormat.Png);
                }
                var ht = new Halftone();
                // Slots 2 and 3 are out parameters; after Invoke, reflection writes the loaded
                // width and height back into args.
                var args = new object[] { arq, inverter, 0, 0 };
                var gen = (HalftoneGen)typeof(Halftone).GetMethod("Carregar", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ht, args);
                Assert.Equal(new object[] { w, h }, new[] { args[2], args[3] });
                // tons is a private field that Carregar fills with one tone per pixel.
                tons = (float[])typeof(Halftone).GetField("tons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ht);
                return gen;
            }
            finally { File.Delete(arq); }
        }

        /// <summary>
        /// w·h cells that all have tone d.
        /// </summary>
        static HalftoneGen Uniforme(float d, int w, int h) { return new HalftoneGen(Enumerable.Repeat(d, w * h).ToArray(), w, h); }

        static byte[] Rgba(int w, int h, Func<int, int, byte[]> f)
        {
            var r = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) Array.Copy(f(x, y), 0, r, (y * w + x) * 4, 4);
            return r;
        }

        [Fact]
        public void Halftone_de_imagem_meio_branca_meio_preta_da_pontos_so_no_preto()
        {
            float[] tons;
            // A 40×20 image with the left half white and the right half black.
            var gen = Carregar(40, 20, (x, y) => x < 20 ? Color.White : Color.Black, false, out tons);
            // Cell size 4, angle 0, minimum 0, maximum 1.
            var p = gen.Pontos(HalftoneGen.Forma.Quadrado, 4, 0, 0, 1);
            Assert.Equal(30, p.Count);
            Assert.All(p, q => Assert.True(q.X >= 20));
            // borda meio preta: lado 4·√0,5; dentro do preto: a célula inteira
            Assert.Equal(4 * Math.Sqrt(0.5), p.Single(q => q.X == 20 && q.Y == 10).Tam, 6);
            // A fully black cell gives a square with the whole side of 4.
            Assert.Equal(4, p.Single(q => q.X == 28 && q.Y == 10).Tam, 6);
        }

        [Fact]
        public void Carregar_tom_pela_luma_709_vezes_alfa()
        {
            // White, pure red, pure green, and black at alpha 128.
            Color[] cor = { Color.White, Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0), Color.FromArgb(128, 0, 0, 0) };
            float[] tons;
            Carregar(4, 1, (x, y) => cor[x], false, out tons);
            // The tone is (1 − luma)·alpha with Rec. 709 weights: red 1 − 0.2126 = 0.7874, green 1
            // − 0.7152 = 0.2848, and black 1·128/255 ≈ 0.502.
            Assert.Equal(new[] { 0, 0.7874, 0.2848, 0.502 }, tons.Select(t => Math.Round(t, 4)));
            Carregar(4, 1, (x, y) => cor[x], true, out tons);
            // Inverted, the tone is luma·alpha: white 1, red 0.2126, green 0.7152, and black 0
            // whatever its alpha.
            Assert.Equal(new[] { 1, 0.2126, 0.7152, 0 }, tons.Select(t => Math.Round(t, 4)));
        }

        [Fact]
        public void Media_conta_fora_da_imagem_como_branco()
        {
            var g = Uniforme(1, 10, 10);
            // A window of radius 2 around (5,5) lies fully inside the image, so its mean is 1.
            Assert.Equal(1, g.Media(5, 5, 2), 9);
            // At the corner only a quarter of the window overlaps the image, and the rest counts
            // as white: 0.25.
            Assert.Equal(0.25, g.Media(0, 0, 2), 9);
            // A window wholly outside the image averages 0.
            Assert.Equal(0, g.Media(-10, -10, 2));
        }

        [Theory]
        [InlineData(HalftoneGen.Forma.Quadrado, 1, 0, 1, 0, 2)]
        [InlineData(HalftoneGen.Forma.Circulo, 1, 0, 1, 0, 2.256758)]   // diâmetro 2·4·√(0,25/π)
        [InlineData(HalftoneGen.Forma.Quadrado, 0.3, 0, 1, 0, 1.2)]    // teto: 30% da célula
        [InlineData(HalftoneGen.Forma.Quadrado, 1, 2.1, 1, 0, -1)]     // abaixo do mínimo some
        [InlineData(HalftoneGen.Forma.Quadrado, 1, 0, 0.5, 0.1, 2.097618)] // (0,25−0,5)·0,5+0,5−0,1 = 0,275
        public void Pontos_tamanho_pelo_escuro_com_teto_minimo_e_tom(HalftoneGen.Forma f, double max, double min, double con, double bri, double tam)
        {
            // Tone 0.25 everywhere with cell 4: a square's side is 4·√0.25 = 2; a circle of the
            // same area has diameter ≈ 2.2568; a cap of 0.3 gives 1.2; a minimum of 2.1 is above
            // 2, so no dots appear.
            var p = Uniforme(0.25f, 40, 40).Pontos(f, 4, 0, min, max, con, bri);
            var c = p.SingleOrDefault(q => q.X == 20 && q.Y == 20);
            // A negative size in the data means no dots are expected.
            if (tam < 0) Assert.Empty(p);
            else Assert.Equal(tam, c.Tam, 5);
        }

        [Fact]
        public void Pontos_seguem_a_malha_girada_no_centro()
        {
            var p = Uniforme(0.5f, 40, 40).Pontos(HalftoneGen.Forma.Circulo, 4, 30, 0, 1);
            // With the grid turned 30 degrees, the neighbour of the centre dot lies one cell along
            // the rotated axis, at (20 + 4·cos30°, 20 + 4·sin30°) = (…, 22).
            Assert.Contains(p, q => Math.Abs(q.X - (20 + 4 * Math.Cos(Math.PI / 6))) < 1e-9 && Math.Abs(q.Y - 22) < 1e-9);
        }

        [Fact]
        public void Linhas_quebram_no_branco_e_param_na_borda()
        {
            float[] d = new float[40 * 20];
            // Columns 18 to 21 are white (0) and every other column is dark (1).
            for (int i = 0; i < d.Length; i++) d[i] = i % 40 >= 18 && i % 40 < 22 ? 0 : 1;
            var fx = new HalftoneGen(d, 40, 20).Linhas(4, 0, 1, 1);
            // Five rows of height 4, each split in two by the white strip, give 10 bands.
            Assert.Equal(10, fx.Count);
            foreach (var z in fx)
            {
                Assert.Equal(z.Cima.Count, z.Baixo.Count);
                var xs = z.Cima.Select(c => c[0]).ToList();
                // Each band runs either from the image edge 0 to 18 or from 22 to the edge 40.
                Assert.Contains(new[] { xs.Min(), xs.Max() }, new[] { new double[] { 0, 18 }, new double[] { 22, 40 } });
            }
            // grossura linear no escuro: 4 no preto, 2 na beira da faixa branca
            var f0 = fx.First(z => z.Cima[0][0] == 0 && z.Cima[0][1] > 10 && z.Cima[0][1] < 13);
            // This band is centred on y = 10, so a thickness of 4 puts Cima at 12 and Baixo at 8.
            Assert.Equal(new[] { 12.0, 8.0 }, new[] { f0.Cima[4][1], f0.Baixo[4][1] });
            Assert.Equal(new[] { 11.0, 9.0 }, new[] { f0.Cima[9][1], f0.Baixo[9][1] });
            // branco quebra a faixa mesmo com mínimo 0
            Assert.Empty(Uniforme(0, 10, 10).Linhas(4, 0, 0, 1));
        }

        [Fact]
        public void Cantos_e_forma_do_ponto_na_previa()
        {
            var cantos = typeof(Halftone).GetMethod("Cantos", Priv);
            Func<HalftoneGen.Forma, double, double[]> c = (f, ang) =>
                ((double[])cantos.Invoke(null, new object[] { f, 10.0, 10.0, 1.0, ang })).Select(v => Math.Round(v, 9)).ToArray();
            double r2 = Math.Round(Math.Sqrt(2), 9);
            Assert.Equal(new double[] { 11, 11, 9, 11, 9, 9, 11, 9 }, c(HalftoneGen.Forma.Quadrado, 0));
            // The diamond's corners sit on the axes at distance √2, so they match the square
            // turned 45 degrees.
            Assert.Equal(new double[] { 10, 10 + r2, 10 - r2, 10, 10, 10 - r2, 10 + r2, 10 }, c(HalftoneGen.Forma.Losango, 0));
            Assert.Equal(c(HalftoneGen.Forma.Losango, 0), c(HalftoneGen.Forma.Quadrado, 45));
            var forma = typeof(Halftone).GetMethod("Forma", Priv);
            // The circle is written as two relative arcs of radius 1.5 starting at x − r = 8.5;
            // the invariant culture keeps the decimal point.
            Assert.Equal("M8.5,20 a1.5,1.5 0 1 0 3,0 a1.5,1.5 0 1 0 -3,0Z ",
                forma.Invoke(null, new object[] { HalftoneGen.Forma.Circulo, 10.0, 20.0, 1.5, 0.0, CultureInfo.InvariantCulture }));
            Assert.Equal("M11,11 L9,11 L9,9 L11,9Z ",
                forma.Invoke(null, new object[] { HalftoneGen.Forma.Quadrado, 10.0, 10.0, 1.0, 0.0, CultureInfo.InvariantCulture }));
        }

        [Fact]
        public void Simplificar_tira_pontos_alinhados_e_aguenta_anel_fechado()
        {
            Func<List<double[]>, double, List<double[]>> s = (p, tol) =>
                (List<double[]>)typeof(Halftone).GetMethod("Simplificar", Priv).Invoke(null, new object[] { p, tol });
            // Splits a flat array into a list of two-element points.
            Func<double[], List<double[]>> pts = v => Enumerable.Range(0, v.Length / 2).Select(i => new[] { v[2 * i], v[2 * i + 1] }).ToList();
            // faixa reta: Cima e Baixo de volta, sobram os 4 cantos
            var faixa = pts(new double[] { 0, 1, 1, 1, 2, 1.2, 3, 1, 4, 1, 4, -1, 3, -1, 2, -1, 1, -1, 0, -1 });
            // The bump at y 1.2 is 0.2 off the line, so tolerance 0.25 removes it and leaves the
            // four corners.
            Assert.Equal(new[] { 0, 1, 4, 1, 4, -1, 0, -1.0 }, s(faixa, 0.25).SelectMany(p => p));
            // Tolerance 0.15 keeps the bump, giving 5 points.
            Assert.Equal(5, s(faixa, 0.15).Count);
            var anel = pts(new double[] { 0, 0, 2, 0, 2, 2, 0, 2, 0, 0 });
            // A closed ring whose first and last points coincide keeps all 5 points instead of
            // collapsing.
            Assert.Equal(5, s(anel, 0.1).Count);
            var curta = pts(new double[] { 0, 0, 1, 0, 2, 0 });
            // Three points come back as the same list instance.
            Assert.Same(curta, s(curta, 1));
        }

        [Fact]
        public void Aplicar_e_Ampliar_preparam_copia_clareada_e_maior()
        {
            // A 3×3 grey image at 100 with alpha 200.
            var img = Rgba(3, 3, (x, y) => new byte[] { 100, 100, 100, 200 });
            var a = ImagemAjustes.Aplicar(img, 3, 3, 50, 0, 0, 0, 0);
            // The input buffer keeps its 100s, so Aplicar writes to a new buffer.
            Assert.All(img.Where((b, i) => i % 4 < 3), b => Assert.Equal(100, b));
            int nw, nh;
            // Factor 2 turns 3×3 into 6×6.
            var g = ImagemAjustes.Ampliar(a, 3, 3, 2, out nw, out nh);
            Assert.Equal(new[] { 6, 6 }, new[] { nw, nh });
            // All 36 pixels are 132 with alpha 200 kept; a uniform image stays uniform when
            // enlarged.
            Assert.Equal(Enumerable.Repeat(new byte[] { 132, 132, 132, 200 }, 36).SelectMany(p => p), g);
        }

        [Fact]
        public void Aplicar_saturacao_contraste_e_brilho_nessa_ordem()
        {
            var px = new byte[] { 100, 150, 200, 77 };
            Assert.Equal(new byte[] { 48, 248, 255, 77 }, ImagemAjustes.Aplicar(px, 1, 1, 50, 100, 0, 0, 0));
            // −100 in the third slot alone collapses the channels to one grey, matching 0.299·100
            // + 0.587·150 + 0.114·200 = 140.75 rounded to 141.
            Assert.Equal(new byte[] { 141, 141, 141, 77 }, ImagemAjustes.Aplicar(px, 1, 1, 0, 0, -100, 0, 0));
            // All three together give 211 on every channel, and alpha 77 is never changed.
            Assert.Equal(new byte[] { 211, 211, 211, 77 }, ImagemAjustes.Aplicar(px, 1, 1, 50, 100, -100, 0, 0));
        }

        [Fact]
        public void Ruido_e_nitidez_mexem_so_no_miolo()
        {
            // The centre is 120 and the rest is 100; byte 0, the red of the top-left corner, is
            // set to 250.
            var img = Rgba(3, 3, (x, y) => x == 1 && y == 1 ? new byte[] { 120, 120, 120, 255 } : new byte[] { 100, 100, 100, 255 });
            img[0] = 250;
            // Picks the centre pixel's red, byte 16 = 4·4, and the corner's red, byte 0.
            Func<byte[], int[]> r = b => new int[] { b[16], b[0] };
            // At strength 100 the centre drops to its neighbours' 100 despite the 250 outlier, and
            // the border pixel is left as it was.
            Assert.Equal(new[] { 100, 250 }, r(ImagemAjustes.Aplicar(img, 3, 3, 0, 0, 0, 0, 100)));
            // At strength 50 the centre moves halfway, to 110.
            Assert.Equal(new[] { 110, 250 }, r(ImagemAjustes.Aplicar(img, 3, 3, 0, 0, 0, 0, 50)));
            // The corner is reset so the blur case sees a uniform border.
            img[0] = 100;
            // desfoque 1-2-1: (120·4 + 100·12)/16 = 105; 120 + 15·0,75
            Assert.Equal(new[] { 131, 100 }, r(ImagemAjustes.Aplicar(img, 3, 3, 0, 0, 0, 50, 0)));
        }

        [Fact]
        public void Ampliar_bicubico_pelo_centro_do_pixel_repetindo_a_borda()
        {
            // vermelho sobe em x, verde em y
            var img = Rgba(2, 2, (x, y) => new byte[] { (byte)(255 * x), (byte)(255 * y), 0, 255 });
            int nw, nh;
            // Factor 2 turns 2×2 into 4×4.
            var g = ImagemAjustes.Ampliar(img, 2, 2, 2, out nw, out nh);
            Assert.Equal(new[] { 4, 4 }, new[] { nw, nh });
            // Output pixel centres map to source positions −0.25, 0.25, 0.75 and 1.25; with the
            // border repeated, the outer two clamp to 0 and 255, and a Catmull-Rom cubic gives 52
            // and 203 inside.
            var degrau = new byte[] { 0, 52, 203, 255 };
            // Pixel index 4 + x is row 1, read on its red channel.
            Assert.Equal(degrau, Enumerable.Range(0, 4).Select(x => g[(4 + x) * 4]));
            // Column 1 read down its green channel shows the same steps.
            Assert.Equal(degrau, Enumerable.Range(0, 4).Select(y => g[(y * 4 + 1) * 4 + 1]));
            // Alpha stays 255 everywhere.
            Assert.All(Enumerable.Range(0, 16), i => Assert.Equal(255, g[i * 4 + 3]));
            // A factor of 0.1 would give 0.2 pixels, and the size never drops below 1×1.
            ImagemAjustes.Ampliar(img, 2, 2, 0.1, out nw, out nh);
            Assert.Equal(new[] { 1, 1 }, new[] { nw, nh });
        }
    }
}
