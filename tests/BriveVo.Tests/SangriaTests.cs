/*
 * Tests SangriaCorte's guide outline styling and CutContour colour lookup, Cdr.Escolher with an
 * old-style dialog, and Respiro's Trama strokes and Circulos holes inside a region with a margin.
 * Small classes imitate the host objects: the style collection is 1-based, Width records the
 * document unit in force when it is set, and palettes, spot creation and style creation can be
 * made to throw. The constructor clears three static style fields of SangriaCorte before each
 * test, since xUnit builds a fresh instance per test, so a value left by one test cannot affect
 * the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace BriveVo.Tests
{
    public class DocGuia { public int Unit = 1, ReferencePoint = 1; }
    public class TracoGuia
    {
        /// <summary>
        /// Index 1 holds the values because these arrays are read 1-based; De fills only that slot.
        /// </summary>
        public int DashCount; public double[] DashLength = new double[2], GapLength = new double[2];
        public static TracoGuia De(int n, double d, double g) { return new TracoGuia { DashCount = n, DashLength = { [1] = d }, GapLength = { [1] = g } }; }
    }
    public class ContornoGuia
    {
        readonly DocGuia doc; double w;
        public ContornoGuia(DocGuia d) { doc = d; }
        public int Type, UnidadeDaLargura;
        public FakeCor Color = FakeCor.Cmyk(0, 0, 0, 100);
        public object Style = new TracoGuia();
        /// <summary>
        /// Stamps the unit active at assignment, so a test can tell that the width was set while
        /// the unit was switched.
        /// </summary>
        public double Width { get { return w; } set { w = value; UnidadeDaLargura = doc.Unit; } }
    }
    public class PecaGuia { public ContornoGuia Outline; }
    public class EstilosGuia
    {
        public bool Cria = true; public List<TracoGuia> Lista = new List<TracoGuia>();
        public int Count { get { return Lista.Count; } }
        public TracoGuia this[int i] { get { return Lista[i - 1]; } }
        /// <summary>
        /// Builds a one-dash style from the first two values, or throws when Cria is false.
        /// </summary>
        public TracoGuia AddStyle(int n, object[] v, bool a, bool b)
        { if (!Cria) throw new InvalidOperationException(); return TracoGuia.De(1, (int)v[0], (int)v[1]); }
    }
    public class PaletaCorte
    {
        public int Indice; public bool Falha; public object[] Color = new object[4];
        /// <summary>
        /// Only CutContour is found, at Indice; Falha makes every lookup throw.
        /// </summary>
        public int FindColor(string nome) { if (Falha) throw new InvalidOperationException(); return nome == "CutContour" ? Indice : -1; }
    }
    public class PaletasCorte : List<object> { public PaletaCorte Arquivo; public string Aberto; public object Open(string arq) { Aberto = arq; return Arquivo; } }
    public class AppCorte : FakeApp
    {
        public DocGuia ActiveDocument = new DocGuia();
        public EstilosGuia OutlineStyles;
        public PaletasCorte Palettes = new PaletasCorte();
        public object Spot; public bool SpotFalha; public List<string> Spots = new List<string>();
        public object CreateSpotColorByName(string pal, string nome)
        { Spots.Add(pal + "/" + nome); if (SpotFalha) throw new InvalidOperationException(); return Spot; }
    }

    // Cor sem UserAssignEx: o diálogo antigo (UserAssign) fecha sem mudar nada, como quem cancela.
    public class CorDialogo : FakeCor { public void UserAssign(int p) { } }
    public class AppDialogo : FakeApp
    { public new CorDialogo CreateRGBColor(int r, int g, int b) { return new CorDialogo { Type = 5, RGBRed = r, RGBGreen = g, RGBBlue = b }; } }

    public class SangriaTests
    {
        public SangriaTests()
        {
            foreach (var c in new[] { "estTraco", "estPonto", "estCheio" }) typeof(SangriaCorte).GetField(c, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        static PecaGuia Guia(AppCorte app, string esp, string estilo, FakeCor cor)
        {
            var s = new PecaGuia { Outline = new ContornoGuia(app.ActiveDocument) };
            using (new Cfg("guia_espessura", esp)) using (new Cfg("guia_estilo", estilo)) using (new ComApp(app))
                SangriaCorte.EstiloGuia(s, cor);
            return s;
        }

        static string Traco(PecaGuia s)
        { var e = (TracoGuia)s.Outline.Style; return e.DashCount + ":" + e.DashLength[1] + "/" + e.GapLength[1]; }

        [Fact]
        public void EstiloGuia_poe_espessura_em_mm_cor_cheia_e_traco_salvo()
        {
            // Width "2,5" with a comma decimal is 2.5 points, or 2.5 × 25.4/72 ≈ 0.882 mm. It is
            // set while the unit is 3, and the unit is then restored to 1. The colour is a copy
            // with tint forced to 100, and style 1 with creation available gives dash 1, gap 3.
            var app = new AppCorte { OutlineStyles = new EstilosGuia() };
            var cor = FakeCor.Cmyk(73, 0, 47, 30); cor.Tint = 40;
            var s = Guia(app, "2,5", "1", cor);
            Assert.Equal(1, s.Outline.Type);
            Assert.Equal(2.5 * 25.4 / 72, s.Outline.Width, 9);
            Assert.Equal(3, s.Outline.UnidadeDaLargura);
            Assert.Equal(1, app.ActiveDocument.Unit);
            var c = s.Outline.Color;
            Assert.Equal(new[] { 73, 0, 47, 30, 100 }, new[] { c.CMYKCyan, c.CMYKMagenta, c.CMYKYellow, c.CMYKBlack, c.Tint });
            Assert.NotSame(cor, c);
            Assert.Equal("1:1/3", Traco(s));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("abc")]
        [InlineData("-2")]
        public void EstiloGuia_espessura_ausente_invalida_ou_negativa_vale_1_ponto_e_sem_cor_mantem_a_cor(string esp)
        {
            // The fallback width is one point, 25.4/72 ≈ 0.353 mm, and with no colour given the
            // default black stays.
            var s = Guia(new AppCorte(), esp, null, null);
            Assert.Equal(25.4 / 72, s.Outline.Width, 9);
            Assert.Equal(100, s.Outline.Color.CMYKBlack);
        }

        [Theory]
        [InlineData("0", "cria", "1:10/5")]
        [InlineData("2", "cria", "0:7/7")]
        [InlineData("1", "lista", "1:2/3")]
        [InlineData("1", "nenhum", "1:1/3")]
        public void EstiloGuia_aplica_o_traco_salvo(string estilo, string estilos, string esperado)
        {
            var app = new AppCorte();
            // The rows cover style creation succeeding, creation throwing so that only listed
            // styles can be used, and no style collection at all. Each row expects the
            // count:dash/gap that Traco reads back.
            if (estilos != "nenhum")
                app.OutlineStyles = new EstilosGuia
                {
                    Cria = estilos == "cria",
                    Lista = { TracoGuia.De(1, 10, 5), TracoGuia.De(2, 1, 3), TracoGuia.De(1, 2, 3), TracoGuia.De(1, 1, 4), TracoGuia.De(0, 7, 7) }
                };
            Assert.Equal(esperado, Traco(Guia(app, "1", estilo, null)));
        }

        [Fact]
        public void Escolher_pelo_dialogo_antigo_cancelado_devolve_nulo()
        {
            using (new ComApp(new AppDialogo())) Assert.Null(Cdr.Escolher(FakeCor.Rgb(1, 2, 3)));
        }

        [Fact]
        public void CorCutContour_acha_na_paleta_pulando_as_que_falham_ou_nao_tem()
        {
            var cor = FakeCor.Cmyk(0, 100, 0, 0, "CutContour");
            // The first palette throws and the second reports index 0. Both are passed over, the
            // third palette's colour is returned as is, and no spot colour is created.
            var boa = new PaletaCorte { Indice = 2 }; boa.Color[2] = cor;
            var zero = new PaletaCorte { Indice = 0 }; zero.Color[0] = new FakeCor();
            var app = new AppCorte { Palettes = { new PaletaCorte { Falha = true }, zero, boa } };
            using (new ComApp(app)) Assert.Same(cor, SangriaCorte.CorCutContour());
            Assert.Empty(app.Spots);
        }

        [Theory]
        [InlineData("spot")]
        [InlineData("xml")]
        [InlineData("cmyk")]
        public void CorCutContour_sem_paleta_cria_spot_abre_a_paleta_do_addin_e_por_fim_usa_magenta(string caso)
        {
            var spot = new FakeCor();
            var doArquivo = new PaletaCorte { Indice = 3 }; doArquivo.Color[3] = new FakeCor();
            // In the first case the spot request returns a colour. In the second it returns null,
            // so the add-in's palette file is opened, a second spot request is made, and the
            // file's colour at index 3 is used. In the third the request throws, leaving CMYK
            // magenta 0,100,0,0. Every case first asks for BriveVo/CutContour.
            var app = new AppCorte { Spot = caso == "spot" ? spot : null, SpotFalha = caso == "cmyk", Palettes = { new PaletaCorte() } };
            app.Palettes.Arquivo = doArquivo;
            string xml = Path.Combine(Pastas.Plugin, "BriveVo_CutContour.xml");
            if (caso == "xml") File.WriteAllText(xml, "<palette/>");
            object r;
            // finally removes the palette file even when the call throws.
            try { using (new ComApp(app)) r = SangriaCorte.CorCutContour(); }
            finally { File.Delete(xml); }
            Assert.Equal("BriveVo/CutContour", app.Spots[0]);
            if (caso == "spot") Assert.Same(spot, r);
            if (caso == "xml") { Assert.Same(doArquivo.Color[3], r); Assert.Equal(xml, app.Palettes.Aberto); Assert.Equal(2, app.Spots.Count); }
            if (caso == "cmyk") { var c = (FakeCor)r; Assert.Equal(new[] { 0, 100, 0, 0 }, new[] { c.CMYKCyan, c.CMYKMagenta, c.CMYKYellow, c.CMYKBlack }); }
        }

        // Tanque: retângulo 100×60; com furo (par-ímpar) 40..60×20..40 e área a evitar 10..25×10..25.
        static readonly double[] Fora = Ret(0, 0, 100, 60), Furo = Ret(40, 20, 60, 40), Evitar = Ret(10, 10, 25, 25);
        /// <summary>
        /// Gives the corners of an axis-aligned rectangle as a flat x,y array.
        /// </summary>
        static double[] Ret(double x0, double y0, double x1, double y1) { return new[] { x0, y0, x1, y0, x1, y1, x0, y1 }; }

        static Respiro.Regiao Regiao(bool furos)
        {
            var r = new Respiro.Regiao { Subs = { Fora }, X0 = 0, Y0 = 0, X1 = 100, Y1 = 60 };
            if (furos) { r.Subs.Add(Furo); r.Evitar.Add(Evitar); }
            return r;
        }

        // Distância com sinal à borda do retângulo p: positiva dentro, negativa fora.
        static double Lado(double[] p, double x, double y)
        {
            // dx and dy are how far the point lies beyond the nearer side on each axis. Inside,
            // both are ≤ 0 and the distance is to the nearest edge, so (50,30) in Fora gives 30.
            // Outside, it is Euclidean, so (105,30) gives −5.
            double dx = Math.Max(p[0] - x, x - p[2]), dy = Math.Max(p[1] - y, y - p[5]);
            return dx <= 0 && dy <= 0 ? -Math.Max(dx, dy) : -Math.Sqrt(Math.Pow(Math.Max(dx, 0), 2) + Math.Pow(Math.Max(dy, 0), 2));
        }

        /// <summary>
        /// Clearance is the smallest of three distances: inside the outer rectangle, outside the
        /// hole and outside the avoided area. A negative value marks a forbidden spot.
        /// </summary>
        static double Folga(double x, double y, bool furos)
        { return furos ? Math.Min(Lado(Fora, x, y), Math.Min(-Lado(Furo, x, y), -Lado(Evitar, x, y))) : Lado(Fora, x, y); }

        [Fact]
        public void Trama_cruza_tracos_em_colunas_alternadas_dentro_da_margem()
        {
            // Strokes run at 43.6°, between 2 and 10 long, with both ends at least 3 inside.
            // Full-length strokes are centred on columns 10·cos 43.6° ≈ 7.24 apart and rows 9
            // apart, with odd columns shifted by 4.5 and the slope alternating by column. Strokes
            // clipped by the margin skip that grid check.
            var t = Respiro.Trama(Regiao(false), 10, 9, 3);
            Assert.Equal(84, t.Count);
            double col = 10 * Math.Cos(43.6 * Math.PI / 180);
            foreach (var s in t)
            {
                double dx = s[2] - s[0], dy = s[3] - s[1], L = Math.Sqrt(dx * dx + dy * dy);
                Assert.Equal(43.6, Math.Atan(Math.Abs(dy / dx)) * 180 / Math.PI, 6);
                Assert.InRange(L, 2, 10 + 1e-9);
                Assert.True(Folga(s[0], s[1], false) >= 3 && Folga(s[2], s[3], false) >= 3);
                if (L < 10 - 1e-9) continue;
                double ci = Math.Round((s[0] + dx / 2) / col + 1), fila = ((s[1] + dy / 2) + 9 - (ci % 2 == 0 ? 0 : 4.5)) / 9;
                Assert.Equal(ci, (s[0] + dx / 2) / col + 1, 6);
                Assert.Equal(Math.Round(fila), fila, 6);
                Assert.Equal(ci % 2 == 0, dy > 0);
            }
        }

        [Fact]
        public void Circulos_deixam_o_furo_inteiro_a_margem_da_borda()
        {
            var r = Regiao(false);
            // The pattern yields 17 centres over the 100×60 box. Circulos keeps the 13 whose whole
            // 5.3-wide hole, radius 2.65, stays 3 clear of the border.
            Assert.Equal(17, Respiro.PadraoCirculos(0, 0, 100, 60, 23.3601).Count);
            var f = Respiro.Circulos(r, 5.3, 23.3601, 3);
            Assert.Equal(13, f.Count);
            Assert.All(f, c => { Assert.Equal(2.65, c[2]); Assert.True(Folga(c[0], c[1], false) >= 3 + 2.65); });
        }

        [Fact]
        public void Trama_e_circulos_evitam_furo_par_impar_e_area_evitada()
        {
            var r = Regiao(true);
            var t = Respiro.Trama(r, 10, 9, 3);
            var f = Respiro.Circulos(r, 5.3, 11, 1);
            Assert.NotEmpty(t); Assert.NotEmpty(f);
            foreach (var s in t)
            {
                Assert.True(Math.Sqrt(Math.Pow(s[2] - s[0], 2) + Math.Pow(s[3] - s[1], 2)) >= 2);
                // Each stroke is sampled at 21 points and must keep a clearance of 3, with 0.05
                // slack. Circles must clear the region by the margin plus their radius.
                for (int i = 0; i <= 20; i++)
                    Assert.True(Folga(s[0] + (s[2] - s[0]) * i / 20, s[1] + (s[3] - s[1]) * i / 20, true) >= 3 - 0.05);
            }
            Assert.All(f, c => Assert.True(Folga(c[0], c[1], true) >= 1 + c[2]));
        }

        [Fact]
        public void Passo_ou_medida_nao_positivos_nao_geram_nada()
        {
            var r = Regiao(false);
            // A zero or negative step or size yields empty lists.
            Assert.Empty(Respiro.Trama(r, 0, 9, 3));
            Assert.Empty(Respiro.Trama(r, 10, 0, 3));
            Assert.Empty(Respiro.Circulos(r, 0, 23.3601, 3));
            Assert.Empty(Respiro.Circulos(r, 5.3, -1, 3));
        }
    }
}
