/*
 * Tests the SVG reader and the logo helpers. Svg.Ler turns markup into a Desenho whose Formas
 * carry absolute path data, resolved paint, stroke width and bounds. Later tests cover recoloring,
 * per-path file caching, the colour-suffix name rules and MiniPlate outlines. The helpers wrap
 * fragments in an svg root, round path numbers and reach private LogoMx methods by reflection.
 * Dentro is an even-odd point-in-polygon test over a flat x,y array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace BriveVo.Tests
{
    public class LogoMxTests
    {
        static Svg.Desenho Ler(string corpo) { return Svg.Ler("<svg>" + corpo + "</svg>"); }
        static string Dados(string d) { return Ler("<path d=\"" + d + "\"/>").Formas[0].Dados; }
        /// <summary>
        /// Rounding to three places absorbs the floating error that transforms leave, so whole
        /// arrays can be compared exactly.
        /// </summary>
        static double[] Pontos(Svg.Forma f) { return Svg.Nums(f.Dados).Select(v => Math.Round(v, 3)).ToArray(); }
        static T Priv<T>(string m, params object[] a) { return (T)typeof(LogoMx).GetMethod(m, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, a); }

        // par/ímpar no polígono de x,y corridos
        static bool Dentro(double[] p, double x, double y)
        {
            bool d = false;
            // j trails i and starts at the last vertex, so the closing edge from last to first is
            // tested too; each edge that a ray running right from (x,y) crosses flips the result.
            for (int n = p.Length / 2, i = 0, j = n - 1; i < n; j = i++)
                if ((p[2 * i + 1] > y) != (p[2 * j + 1] > y) && x < p[2 * j] + (y - p[2 * j + 1]) / (p[2 * i + 1] - p[2 * j + 1]) * (p[2 * i] - p[2 * j])) d = !d;
            return d;
        }

        [Fact]
        public void Ler_formas_basicas_viram_caminhos_absolutos_com_caixa()
        {
            // The circle starts at (cx+r, cy) and uses four cubics. The rounded rect is only 4
            // high, so its rx 3 is held to 2 vertically. Its first corner has controls at 7 +
            // 3·0.5523 ≈ 8.657 and 2 − 2·0.5523 ≈ 0.895, and the side between the corners shrinks
            // to a zero-length L10,2.
            var d = Ler("<rect width=\"10\" height=\"5\" fill=\"#abc\"/><circle cx=\"5\" cy=\"5\" r=\"5\" fill=\"none\" stroke=\"#000\"/>"
                + "<polygon points=\"0,0 4,0 4,4\" fill=\"#fff\"/><polyline points=\"0 0 4 0 4 4\" fill=\"none\" stroke=\"#fff\"/>"
                + "<line x1=\"1\" y1=\"2\" x2=\"3\" y2=\"4\" stroke=\"#fff\"/><rect width=\"10\" height=\"4\" rx=\"3\"/>");
            Assert.Equal("M0,0 L10,0 L10,5 L0,5 Z", d.Formas[0].Dados);
            Assert.Equal("#abc", d.Formas[0].Fill);
            Assert.StartsWith("M10,5 C", d.Formas[1].Dados);
            Assert.Equal(4, d.Formas[1].Dados.Count(c => c == 'C'));
            Assert.Null(d.Formas[1].Fill);
            Assert.Equal("M0,0 L4,0 L4,4 Z", d.Formas[2].Dados);
            Assert.Equal("M0,0 L4,0 L4,4", d.Formas[3].Dados);
            Assert.Equal("M1,2 L3,4", d.Formas[4].Dados);
            Assert.StartsWith("M3,0 L7,0 C8.657,0 10,0.895 10,2 L10,2 C", d.Formas[5].Dados);
            Assert.Equal(new double[] { 0, 0, 10, 10 }, new[] { d.X0, d.Y0, d.X1, d.Y1 }.Select(v => Math.Round(v, 9)));
            // Colours are uppercased to six digits and merged, so #000 from the circle stroke and
            // the default black of the unpainted last rect count once.
            Assert.Equal(new[] { "#AABBCC", "#000000", "#FFFFFF" }, d.Cores());
        }

        /// <summary>
        /// The shape's transform applies before the group's: (1,0) becomes (2,0), then (4,0), then
        /// (14,0). Stroke width grows by the square root of the determinant, so matrix(2 0 0 3)
        /// gives √6 ≈ 2.449 and scale(2,8) gives 4. A matrix with only five numbers leaves the
        /// points unchanged.
        /// </summary>
        [Theory]
        [InlineData("translate(10,0)", "scale(2) translate(1,0)", new double[] { 12, 0, 14, 0 }, 2)]
        [InlineData("rotate(90,1,1)", "", new double[] { 2, 0, 2, 1 }, 1)]
        [InlineData("skewY(45)", "", new double[] { 0, 0, 1, 1 }, 1)]
        [InlineData("matrix(1,0,0,1,5)", "", new double[] { 0, 0, 1, 0 }, 1)]
        [InlineData("", "matrix(2 0 0 3 1 1)", new double[] { 1, 1, 3, 1 }, 2.449)]
        [InlineData("scale(2,8)", "", new double[] { 0, 0, 2, 0 }, 4)]
        public void Ler_compoe_transformacoes_e_escala_o_traco(string grupo, string forma, double[] inicio, double traco)
        {
            var f = Ler("<g transform=\"" + grupo + "\"><rect transform=\"" + forma + "\" width=\"1\" height=\"1\" stroke=\"#000\"/></g>").Formas[0];
            Assert.Equal(inicio, Pontos(f).Take(4));
            Assert.Equal(traco, f.Traco, 3);
        }

        [Fact]
        public void Ler_forma_com_tag_de_fechamento_nao_tira_o_grupo_dos_irmaos_seguintes()
        {
            // The explicit end tag on the first rect must not end the group for the sibling that
            // follows it.
            var d = Ler("<g transform=\"translate(10,0)\" fill=\"#111111\"><rect width=\"1\" height=\"1\"></rect><rect width=\"1\" height=\"1\"/></g>");
            Assert.Equal(new double[] { 10, 0 }, Pontos(d.Formas[1]).Take(2));
            Assert.Equal("#111111", d.Formas[1].Fill);
        }

        [Fact]
        public void Ler_curvas_relativas_quadraticas_e_arcos_viram_cubicas()
        {
            // The quadratic control (3,3) yields cubic controls two thirds of the way from each
            // end, (2,2) and (4,2). T reflects (3,3) through (6,0) to (9,-3).
            Assert.Equal("M0,0 C2,2 4,2 6,0 C8,-2 10,-2 12,0", Dados("M0 0 Q3 3 6 0 T12 0"));
            Assert.Equal("M0,0 C1,1 2,1 3,0 C4,-1 5,-1 6,0", Dados("M0 0 C1 1 2 1 3 0 S5 -1 6 0"));
            Assert.Equal("M0,0 L1,0 C1,0 2,1 3,0", Dados("M0 0 L1 0 S2 1 3 0"));
            // z returns to (1,1), so the relative m1 0 starts at (2,1), and its extra pair is an
            // implicit relative line to (3,2).
            Assert.Equal("M1,1 L3,1 L3,3 L1,3 Z M2,1 L3,2", Dados("m1 1 h2 v2 l-2 0 z m1 0 1 1"));
            // A half circle gives two cubics, a quarter arc one, and the large-arc flag on the
            // same endpoints three. The sweep flag decides which side the midpoint lands on. A
            // radius too small for the endpoints is scaled up to fit, and a zero radius gives a
            // straight line.
            var meia = Dados("M0 0 A5 5 0 0 1 10 0");
            Assert.Equal(2, meia.Count(c => c == 'C'));
            Assert.Contains(" 5,-5 C", meia);
            Assert.Contains(" 5,5 C", Dados("M0 0 A5 5 0 0 0 10 0"));
            Assert.Equal(meia, Dados("M0 0 A1 1 0 0 1 10 0"));
            Assert.Equal(1, Dados("M0 0 A5 5 0 0 1 5 5").Count(c => c == 'C'));
            Assert.Equal(3, Dados("M0 0 A5 5 0 1 0 5 5").Count(c => c == 'C'));
            Assert.Equal("M0,0 L10,0", Dados("M0 0 A0 5 0 0 1 10 0"));
        }

        [Fact]
        public void Ler_classe_atributo_e_estilo_em_ordem_com_heranca()
        {
            // The precedence shown is style over the fill attribute over class rules, and with two
            // classes the one listed last wins. An invalid fill inherits the group's #333333,
            // rgb() with 20% gives 51 = 0x33, and named colours become hex. The rect with neither
            // fill nor stroke and the rect inside defs are both dropped, which leaves seven shapes
            // and X1 at 1.
            var d = Ler("<style>.a{fill:#111111;stroke:#222222}.b{fill:#999999}</style>"
                + "<g fill=\"#333333\" stroke-width=\"3\" fill-rule=\"evenodd\">"
                + "<rect class=\"a\" fill=\"#444444\" style=\"fill:#555555\" width=\"1\" height=\"1\"/>"
                + "<rect class=\"a b\" fill=\"#444444\" width=\"1\" height=\"1\"/>"
                + "<rect class=\"b a\" width=\"1\" height=\"1\"/>"
                + "<rect fill=\"bogus\" width=\"1\" height=\"1\"/>"
                + "<rect fill=\"rgb(255, 0, 20%)\" width=\"1\" height=\"1\"/>"
                + "<rect fill=\"none\" width=\"1\" height=\"1\"/>"
                + "<rect style=\"fill:white;stroke:red\" width=\"1\" height=\"1\"/></g>"
                + "<defs><rect width=\"99\" height=\"99\"/></defs><rect width=\"1\" height=\"1\"/>");
            Assert.Equal(new[] { "#555555", "#444444", "#111111", "#333333", "#FF0033", "#FFFFFF", "#000000" }, d.Formas.Select(f => f.Fill));
            Assert.Equal("#222222", d.Formas[0].Stroke);
            Assert.Equal("#FF0000", d.Formas[5].Stroke);
            Assert.Equal(3, d.Formas[5].Traco);
            Assert.True(d.Formas[0].EvenOdd);
            Assert.False(d.Formas[6].EvenOdd);
            Assert.Equal(1, d.X1);
        }

        [Fact]
        public void Ler_degrade_herdado_e_recorte()
        {
            var d = Ler("<defs><linearGradient id=\"g0\"><stop offset=\"100%\" stop-color=\"#00f\"/><stop offset=\"0\" style=\"stop-color:#f00\"/></linearGradient>"
                + "<linearGradient id=\"g\" xlink:href=\"#g0\" x1=\"0\" y1=\"0\" x2=\"0\" y2=\"1\"/>"
                + "<linearGradient id=\"u\" xlink:href=\"#g0\" gradientUnits=\"userSpaceOnUse\" x1=\"0\" y1=\"0\" x2=\"10\" y2=\"0\" gradientTransform=\"scale(2)\"/>"
                + "<clipPath id=\"c\"><rect width=\"5\" height=\"5\"/></clipPath></defs>"
                + "<rect transform=\"translate(1,2)\" x=\"10\" y=\"20\" width=\"100\" height=\"50\" fill=\"url(#g)\"/>"
                + "<rect width=\"10\" height=\"10\" fill=\"url(#u)\"/>"
                + "<g clip-path=\"url(#c)\"><rect x=\"-50\" width=\"100\" height=\"100\" fill=\"#000\"/></g>");
            var g = d.Formas[0];
            Assert.Equal(new double[] { 11, 22, 11, 72 }, g.G);
            Assert.Equal(new[] { "#f00", "#00f" }, g.Paradas.Select(p => p.Value));
            Assert.Equal(new double[] { 0, 1 }, g.Paradas.Select(p => p.Key));
            Assert.Equal("#f00", g.Fill);
            Assert.Equal(new double[] { 0, 0, 20, 0 }, d.Formas[1].G);
            Assert.Equal("M0,0 L5,0 L5,5 L0,5 Z", d.Formas[2].Recorte);
            Assert.Equal(new double[] { 0, 0, 111, 72 }, new[] { d.X0, d.Y0, d.X1, d.Y1 });
        }

        [Fact]
        public void Desenho_recolore_copia_acha_nucleo_e_normaliza()
        {
            var d = Ler("<linearGradient id=\"g\"><stop offset=\"0\" stop-color=\"#f00\"/><stop offset=\"1\" stop-color=\"#00f\"/></linearGradient>"
                + "<rect width=\"10\" height=\"10\" fill=\"#abc\" stroke=\"#123456\"/><rect x=\"20\" width=\"6\" height=\"7\" fill=\"url(#g)\"/>"
                + "<rect x=\"40\" width=\"1\" height=\"1\" fill=\"#abc\"/>");
            Assert.Equal(new[] { "#AABBCC", "#123456" }, d.Cores());
            Assert.Equal(new double[] { 20, 0, 26, 7 }, d.Nucleo());
            // The callback receives normalized colours and returns a new hex with an optional CMYK
            // string, or null to keep the colour. A stop it leaves alone keeps its original text
            // #00f, and Fill follows the new first stop. The checks on d show the original drawing
            // is unchanged.
            var r = d.Recolorido(c => c == "#AABBCC" ? new KeyValuePair<string, string>("#000000", "0,0,0,100")
                : c == "#FF0000" ? new KeyValuePair<string, string>("#00FF00", null) : (KeyValuePair<string, string>?)null);
            Assert.Equal(new[] { "#000000", "0,0,0,100", "#123456" }, new[] { r.Formas[0].Fill, r.Formas[0].CmykFill, r.Formas[0].Stroke });
            Assert.Equal(new[] { "#00FF00", "#00f" }, r.Formas[1].Paradas.Select(p => p.Value));
            Assert.Equal("#00FF00", r.Formas[1].Fill);
            Assert.Equal("#abc", d.Formas[0].Fill);
            Assert.Equal("#f00", d.Formas[1].Paradas[0].Value);
            Assert.Equal("#AABBCC", Svg.Desenho.Norm("#aBc"));
            Assert.Equal("#AABBCC", Svg.Desenho.Norm("#aabbcc"));
            Assert.Null(Svg.Desenho.Norm("#abcd"));
            Assert.Null(Svg.Desenho.Norm("red"));
        }

        [Fact]
        public void Arquivo_rele_quando_muda_e_falha_vira_vazio()
        {
            string pasta = Path.Combine(Path.GetTempPath(), "brivevo_logo_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            try
            {
                string a = Path.Combine(pasta, "a.svg");
                File.WriteAllText(a, "<svg><rect width=\"10\" height=\"5\"/></svg>");
                var d = Svg.Arquivo(a);
                Assert.Equal(10, d.X1);
                // The same instance comes back while the file is unchanged. Moving the write time
                // forward makes the rewrite visible even if both writes fall within the file
                // system's timestamp resolution.
                Assert.Same(d, Svg.Arquivo(a));
                File.WriteAllText(a, "<svg><rect width=\"20\" height=\"5\"/></svg>");
                File.SetLastWriteTimeUtc(a, DateTime.UtcNow.AddHours(1));
                Assert.Equal(20, Svg.Arquivo(a).X1);
                // Malformed path data and a missing file both give an empty drawing instead of an
                // exception.
                File.WriteAllText(a, "<svg><path d=\"M0 0 L5\"/></svg>");
                File.SetLastWriteTimeUtc(a, DateTime.UtcNow.AddHours(2));
                Assert.True(Svg.Arquivo(a).Vazio);
                Assert.True(Svg.Arquivo(Path.Combine(pasta, "falta.svg")).Vazio);
            }
            finally { Directory.Delete(pasta, true); }
        }

        /// <summary>
        /// cor is matched case-insensitively after a space-dash, an underscore or a camel-case
        /// boundary, and is removed along with its separator. A bare cor counts as coloured but
        /// keeps its text, and cor inside Tricor does not count.
        /// </summary>
        [Theory]
        [InlineData("Banco - Cor", true, "Banco")]
        [InlineData("banco_COR", true, "banco")]
        [InlineData("bancoCor", true, "banco")]
        [InlineData("cor", true, "cor")]
        [InlineData("Tricor", false, "Tricor")]
        public void Nome_com_sufixo_cor_e_colorido_e_some_do_nome(string nome, bool colorido, string visivel)
        {
            Assert.Equal(colorido, Priv<bool>("Colorido", nome));
            Assert.Equal(visivel, Priv<string>("NomeVisivel", nome));
        }

        [Fact]
        public void MiniPlate_Gerar_fecha_fendas_e_soma_a_sangria()
        {
            // quadrado 10×10 com fenda de 0,4 vinda de cima até y=8
            var p = new double[] { 0, 0, 4.8, 0, 4.8, 8, 5.2, 8, 5.2, 0, 10, 0, 10, 10, 0, 10 };
            double[] s, b;
            // With 0.5 the 0.4-wide slit is filled, so (5,2) lies inside s within the same 10×10
            // box, and b is s grown by 1 on every side. With zeros the slit stays open and b is
            // the very same array as s. Two points give null for both.
            MiniPlate.Gerar(p, 0.5, 1, out s, out b);
            Assert.True(Dentro(s, 5, 2));
            Assert.Equal(new double[] { 0, 0, 10, 10 }, Geo.Caixa(s).Select(v => Math.Round(v, 1)));
            Assert.Equal(new double[] { -1, -1, 11, 11 }, Geo.Caixa(b).Select(v => Math.Round(v, 1)));
            MiniPlate.Gerar(p, 0, 0, out s, out b);
            Assert.False(Dentro(s, 5, 2));
            Assert.Same(s, b);
            MiniPlate.Gerar(new double[] { 0, 0, 1, 1 }, 0.5, 1, out s, out b);
            Assert.Null(s);
            Assert.Null(b);
        }

        [Fact]
        public void MiniPlate_Uniao_junta_contornos_proximos_num_so()
        {
            var dois = new List<double[]> { new double[] { 0, 0, 10, 0, 10, 10, 0, 10 }, new double[] { 11, 0, 21, 0, 21, 10, 11, 10 } };
            // The squares sit 1 apart and merge with 3, so the gap point falls inside one outline
            // spanning 0..21. With 0 the result is under 11 wide, a single square. An empty list
            // gives null.
            var u = MiniPlate.Uniao(dois, 3);
            Assert.True(Dentro(u, 10.5, 5));
            Assert.Equal(new double[] { 0, 0, 21, 10 }, Geo.Caixa(u).Select(v => Math.Round(v)));
            var so = Geo.Caixa(MiniPlate.Uniao(dois, 0));
            Assert.True(so[2] - so[0] < 11);
            Assert.Null(MiniPlate.Uniao(new List<double[]>(), 3));
        }
    }
}
