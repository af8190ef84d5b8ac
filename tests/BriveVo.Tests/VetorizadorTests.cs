/*
 * Tests for Vetorizador, which turns an RGBA byte image into color layers of outlined paths.
 * Imagem paints synthetic images by sampling a color function at pixel centers. Vetorizar wraps
 * construction, the optional progress hook and the call. Pontos and Caixa sample each path's
 * straight and cubic segments so that shapes can be checked by bounding box and distance. The
 * cases cover layers per color, holes, dropping small specks by ManchaMin, white background,
 * transparency, a fixed color count, and how Tolerancia affects the node count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BriveVo.Tests
{
    public class VetorizadorTests
    {
        /// <summary>
        /// Colors are R, G, B, A bytes; Nada has alpha 0, the fully transparent pixel.
        /// </summary>
        static readonly byte[] Branco = { 255, 255, 255, 255 }, Vermelho = { 220, 30, 30, 255 }, Azul = { 20, 40, 200, 255 }, Nada = { 0, 0, 0, 0 };

        // RGBA de w × h, cada pixel pela cor que f dá ao seu centro
        static byte[] Imagem(int w, int h, Func<double, double, byte[]> f)
        {
            // Four bytes per pixel, row by row, so pixel (x, y) starts at (y·w + x)·4; for
            // example, (2, 1) in a 120-wide image starts at byte 488.
            var r = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    Array.Copy(f(x + 0.5, y + 0.5), 0, r, (y * w + x) * 4, 4);
            return r;
        }

        /// <summary>
        /// The inequalities are strict and the samples sit at k+0.5, so Quadrado(…, 10, 10, 40, 40)
        /// paints pixels 10 through 39: a 30-pixel square with edges at 10 and 40.
        /// </summary>
        static bool Quadrado(double x, double y, double x0, double y0, double x1, double y1) => x > x0 && x < x1 && y > y0 && y < y1;

        // pontos ao longo de um caminho, curvas amostradas
        static List<double[]> Pontos(Vetorizador.Caminho c)
        {
            var r = new List<double[]>();
            foreach (var s in c.Segs)
                for (int i = 0; i <= 10; i++)
                {
                    // Takes eleven samples per segment, t from 0 to 1 in steps of 0.1: linear
                    // interpolation for straight segments, otherwise a cubic Bézier from X0,Y0
                    // through C1 and C2 to X1,Y1.
                    double t = i / 10.0, u = 1 - t;
                    r.Add(s.Reta ? new[] { s.X0 + (s.X1 - s.X0) * t, s.Y0 + (s.Y1 - s.Y0) * t }
                        : new[] { u * u * u * s.X0 + 3 * u * u * t * s.C1X + 3 * u * t * t * s.C2X + t * t * t * s.X1,
                                  u * u * u * s.Y0 + 3 * u * u * t * s.C1Y + 3 * u * t * t * s.C2Y + t * t * t * s.Y1 });
                }
            return r;
        }

        // x0, y0, x1, y1 do caminho, arredondados em 1e-6
        static double[] Caixa(Vetorizador.Caminho c)
        {
            var p = Pontos(c);
            // Rounding to 6 decimals lets exact Assert.Equal comparisons ignore floating-point
            // noise.
            return new[] { p.Min(k => k[0]), p.Min(k => k[1]), p.Max(k => k[0]), p.Max(k => k[1]) }.Select(v => Math.Round(v, 6)).ToArray();
        }

        static List<Vetorizador.Camada> Vetorizar(byte[] img, int w, int h, Vetorizador.Opcoes op, List<double> prog = null)
        {
            var v = new Vetorizador(img, w, h);
            // Only the fraction f of each progress report is kept.
            if (prog != null) v.Progresso = (f, s) => prog.Add(f);
            return v.Vetorizar(op);
        }

        [Fact]
        public void QuadradoEDisco_ViramDuasCamadasQueContornamAsFormas()
        {
            // A red square from 10 to 40 and a blue disc of radius 20 centered at (85, 30), both
            // on white.
            var img = Imagem(120, 60, (x, y) => Quadrado(x, y, 10, 10, 40, 40) ? Vermelho
                : (x - 85) * (x - 85) + (y - 30) * (y - 30) < 20 * 20 ? Azul : Branco);
            var prog = new List<double>();
            var cs = Vetorizar(img, 120, 60, new Vetorizador.Opcoes { IgnorarFundoBranco = true }, prog);

            Assert.Equal(2, cs.Count);
            // The layers are found by their exact RGB, so the source colors come through
            // unchanged.
            var q = cs.Single(c => c.R == 220 && c.G == 30 && c.B == 30);
            var d = cs.Single(c => c.R == 20 && c.G == 40 && c.B == 200);
            // o quadrado: um caminho, na borda do quadrado
            Assert.Equal(new[] { 10.0, 10, 40, 40 }, Caixa(Assert.Single(q.Caminhos)));
            // o disco: um caminho, a menos de 1,5 px do círculo, e curvo
            Assert.Single(d.Caminhos);
            var pd = Pontos(d.Caminhos[0]);
            Assert.All(pd, p => Assert.InRange(Math.Sqrt((p[0] - 85) * (p[0] - 85) + (p[1] - 30) * (p[1] - 30)), 18.5, 21.5));
            // An x span of 38 to 42 also rules out a path that covers only part of the circle.
            Assert.InRange(pd.Max(p => p[0]) - pd.Min(p => p[0]), 38, 42);
            Assert.Contains(d.Caminhos[0].Segs, s => !s.Reta);
            // A layer's Nos equals the total segment count over its paths.
            Assert.Equal(q.Caminhos.Sum(c => c.Segs.Count), q.Nos);
            // The last progress report is exactly 1.0.
            Assert.Equal(1.0, prog.Last());
        }

        [Fact]
        public void QuadradoComFuro_DaUmCaminhoParaOFuro()
        {
            // A 40×40 red square with a 16×12 white hole in it.
            var img = Imagem(60, 60, (x, y) => Quadrado(x, y, 10, 10, 50, 50) && !Quadrado(x, y, 22, 24, 38, 36) ? Vermelho : Branco);
            var c = Assert.Single(Vetorizar(img, 60, 60, new Vetorizador.Opcoes { IgnorarFundoBranco = true }));
            Assert.Equal(2, c.Caminhos.Count);
            // Sorting the boxes by right edge puts the hole (38) before the outer square (50).
            Assert.Equal(new[] { 22.0, 24, 38, 36 }, c.Caminhos.Select(Caixa).OrderBy(k => k[2]).First());
        }

        [Fact]
        public void ManchaMenorQueManchaMin_Some()
        {
            // The second square covers pixels 50 to 52, which is 9 pixels. ManchaMin 12 drops it
            // and 8 keeps it.
            var img = Imagem(60, 60, (x, y) => Quadrado(x, y, 10, 10, 40, 40) || Quadrado(x, y, 50, 50, 53, 53) ? Vermelho : Branco);
            var c = Assert.Single(Vetorizar(img, 60, 60, new Vetorizador.Opcoes { IgnorarFundoBranco = true, ManchaMin = 12 }));
            Assert.Single(c.Caminhos);
            Assert.Equal(2, Vetorizar(img, 60, 60, new Vetorizador.Opcoes { IgnorarFundoBranco = true, ManchaMin = 8 })[0].Caminhos.Count);
        }

        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, 1)]
        public void ImagemToda_Branca_SoViraCamadaSemIgnorarFundo(bool ignorar, int camadas)
        {
            // An all-white image gives no layer when white is ignored, and one white layer
            // otherwise.
            var cs = Vetorizar(Imagem(30, 20, (x, y) => Branco), 30, 20, new Vetorizador.Opcoes { IgnorarFundoBranco = ignorar });
            Assert.Equal(camadas, cs.Count);
            Assert.All(cs, c => Assert.Equal(new[] { 255, 255, 255 }, new[] { c.R, c.G, c.B }));
        }

        [Fact]
        public void FundoBrancoNaoIgnorado_ViraCamadaDeBaixo()
        {
            var img = Imagem(60, 60, (x, y) => Quadrado(x, y, 10, 10, 40, 40) ? Vermelho : Branco);
            var cs = Vetorizar(img, 60, 60, new Vetorizador.Opcoes());
            Assert.Equal(2, cs.Count);
            // The white layer comes first in the list.
            Assert.Equal(new[] { 255, 255, 255 }, new[] { cs[0].R, cs[0].G, cs[0].B });
            // a branca fica embaixo, cobre a imagem toda e entra por baixo da vermelha
            var c = cs[0].Caminhos.Select(Caixa).OrderBy(k => k[0]).ToList();
            // Sorted by left edge, the first path is the full 0 to 60 frame, and the second starts
            // after 10 and ends before 40, strictly inside the red square's edges.
            Assert.Equal(new[] { 0.0, 0, 60, 60 }, c[0]);
            Assert.True(c[1][0] > 10 && c[1][2] < 40);
        }

        [Fact]
        public void Transparente_FicaDeFora()
        {
            var img = Imagem(60, 60, (x, y) => Quadrado(x, y, 10, 10, 40, 40) ? Vermelho : Nada);
            // Alpha-0 pixels give no layer even when white is not ignored, which leaves only red.
            var c = Assert.Single(Vetorizar(img, 60, 60, new Vetorizador.Opcoes()));
            Assert.Equal(220, c.R);
        }

        [Fact]
        public void CoresFixas_ReduzAEssaQuantidade()
        {
            var img = Imagem(90, 60, (x, y) => Quadrado(x, y, 5, 5, 40, 55) ? Vermelho : Quadrado(x, y, 50, 5, 85, 55) ? Azul : Branco);
            // Three colors give three layers by default; Cores = 2 brings this down to two.
            Assert.Equal(3, Vetorizar(img, 90, 60, new Vetorizador.Opcoes()).Count);
            Assert.Equal(2, Vetorizar(img, 90, 60, new Vetorizador.Opcoes { Cores = 2 }).Count);
        }

        [Fact]
        public void ToleranciaMaior_DaMenosNos()
        {
            var img = Imagem(100, 100, (x, y) => (x - 50) * (x - 50) + (y - 50) * (y - 50) < 40 * 40 ? Azul : Branco);
            // Sums the node counts over all layers for a given tolerance.
            int Nos(double tol) => Vetorizar(img, 100, 100, new Vetorizador.Opcoes { IgnorarFundoBranco = true, Tolerancia = tol }).Sum(c => c.Nos);
            // A tolerance of 2.0 on the radius-40 disc must give strictly fewer nodes than 0.4.
            Assert.True(Nos(2.0) < Nos(0.4));
        }
    }
}
