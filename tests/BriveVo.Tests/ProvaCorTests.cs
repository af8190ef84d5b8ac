using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace BriveVo.Tests
{
    public class CorProva : FakeCor
    {
        public bool IsSpot;
        public double CMYCyan = 10, CMYMagenta = 20, CMYYellow = 30, Gray = 51;
        public double HSBHue = 200, HSBSaturation = 50, HSBBrightness = 70, HLSHue = 200, HLSLightness = 40, HLSSaturation = 60;
        public double LabLuminance = 55, LabComponentA = -10.4, LabComponentB = 19.5;
    }
    public class MestreProva { public List<string> Passos; public void SetSize(double w, double h) { Passos.Add("mestre " + w + "x" + h); } }
    public class DocProva { public MestreProva MasterPage = new MestreProva(); }
    public class PaginaProva
    {
        /// <summary>
        /// SetSizeFalha makes SetSize throw. Travada makes SetSize and the height setter ignore
        /// their values while still logging them.
        /// </summary>
        public List<string> Passos = new List<string>(); public bool SetSizeFalha, Travada; double h;
        public double SizeWidth { get; set; }
        public double SizeHeight { get { return h; } set { Passos.Add("altura " + value); if (!Travada) h = value; } }
        public void SetSize(double w, double a)
        {
            Passos.Add("SetSize");
            if (SetSizeFalha) throw new InvalidOperationException();
            if (!Travada) { SizeWidth = w; h = a; }
        }
    }

    public class ProvaCorTests
    {
        // No Mono, a 1.ª ligação dinâmica de cada nome dentro de ProvaCor falha (lambdas com tipos do
        // WPF, ausente); as seguintes funcionam. Liga I, Rgb e Cmyk uma vez antes dos testes.
        static ProvaCorTests()
        {
            using (new ComApp()) foreach (var t in new[] { 5, 4 }) Codigo(new CorProva { Type = t });
        }

        static object Chamar(string nome, params object[] a)
        {
            return typeof(ProvaCor).GetMethod(nome, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, a);
        }

        static double[] Escala(double larg, double alt, double altBase)
        {
            // Escala returns its results through its last two by-reference parameters, and
            // reflection copies them back into this array, hence a[3] and a[4].
            var a = new object[] { larg, alt, altBase, 0.0, 0.0 };
            Chamar("Escala", a);
            return new[] { (double)a[3], (double)a[4] };
        }

        static string Codigo(object c) { return (string)Chamar("Codigo", c, Chamar("Tipo", c)); }

        [Fact]
        public void Pagina_automatica_conta_as_fileiras_de_cada_paleta_e_escala_pela_largura()
        {
            double alt = (double)Chamar("AlturaPagina", new List<int> { 18, 18 });
            Assert.Equal(93, alt);
            // A zero height means automatic. The scale is 1000/210 and the page height becomes 93
            // × 1000/210 ≈ 442.9, which rounds to 443.
            var e = Escala(1000, 0, alt);
            Assert.Equal(1000 / 210.0, e[0], 9);
            Assert.Equal(443, e[1]);
        }

        [Fact]
        public void Altura_informada_vira_a_pagina_e_a_menor_escala_vence()
        {
            // A given height keeps the page at that height, and the smaller scale wins. 200/93 ≈
            // 2.15 beats 1000/210 ≈ 4.76, while 2000/93 ≈ 21.5 loses to it.
            var baixa = Escala(1000, 200, 93);
            Assert.Equal(200 / 93.0, baixa[0], 9);
            Assert.Equal(200, baixa[1]);
            var alta = Escala(1000, 2000, 93);
            Assert.Equal(1000 / 210.0, alta[0], 9);
            Assert.Equal(2000, alta[1]);
        }

        /// <summary>
        /// Each row pairs a type with the text its model yields. Values are rounded, so Lab's -10.4
        /// and 19.5 become -10 and 20. Gray 51 shows as K80 because 51/255 = 20%. Approximated
        /// codes, such as those for spot colours, start with ≈.
        /// </summary>
        [Theory]
        [InlineData(4, false, "C10 M20 Y30")]
        [InlineData(2, false, "C10 M20 Y30 K40")]
        [InlineData(5, false, "R255 G128 B0  #FF8000")]
        [InlineData(9, false, "Cinza 51 (K80)")]
        [InlineData(6, false, "H200 S50 B70")]
        [InlineData(7, false, "H200 L40 S60")]
        [InlineData(12, false, "L55 a-10 b20")]
        [InlineData(2, true, "≈ C10 M20 Y30 K40")]
        [InlineData(3, false, "≈ C0 M50 Y100 K0")]
        public void Codigo_segue_o_modelo_da_cor(int tipo, bool spot, string esperado)
        {
            var c = new CorProva { Type = tipo, IsSpot = spot, CMYKCyan = 10, CMYKMagenta = 20, CMYKYellow = 30, CMYKBlack = 40, RGBRed = 255, RGBGreen = 128 };
            using (new ComApp()) Assert.Equal(esperado, Codigo(c));
        }

        [Fact]
        public void Codigo_sem_os_valores_do_modelo_aproxima_em_cmyk_e_sem_conversao_fica_vazio()
        {
            // A plain FakeCor lacks the model fields, so Codigo falls back to approximate CMYK.
            // With an app that offers no conversion, the result is empty.
            var c = FakeCor.Cmyk(0, 100, 0, 0); c.Type = 4;
            using (new ComApp()) Assert.Equal("≈ C0 M100 Y0 K0", Codigo(c));
            c.Type = 3;
            using (new ComApp(new object())) Assert.Equal("", Codigo(c));
        }

        [Theory]
        [InlineData(false, false, "SetSize")]
        [InlineData(true, false, "SetSize|altura 300")]
        [InlineData(true, true, "SetSize|altura 300|mestre 200x300|SetSize")]
        public void TamanhoPagina_tenta_setsize_depois_medidas_e_por_fim_a_pagina_mestre(bool falha, bool travada, string passos)
        {
            // The fallback runs SetSize first. If that throws, it sets the height. If the page
            // still refuses, it sizes the master page and calls SetSize again.
            var pag = new PaginaProva { SetSizeFalha = falha, Travada = travada };
            var doc = new DocProva(); doc.MasterPage.Passos = pag.Passos;
            Chamar("TamanhoPagina", doc, pag, 200.0, 300.0);
            Assert.Equal(passos, string.Join("|", pag.Passos));
            if (!travada) Assert.Equal(new[] { 200.0, 300 }, new[] { pag.SizeWidth, pag.SizeHeight });
        }

        [Fact]
        public void Curto_corta_o_nome_com_reticencias_no_limite()
        {
            // 17 characters plus the ellipsis fill the limit of 18; shorter names come back
            // unchanged.
            Assert.Equal("Pantone 123 C Coa…", Chamar("Curto", "Pantone 123 C Coated", 18));
            Assert.Equal("Pantone 123 C", Chamar("Curto", "Pantone 123 C", 18));
        }
    }
}
