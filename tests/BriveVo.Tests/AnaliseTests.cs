/*
 * Tests the shape classification in Analise, the guide-style setting in SangriaCorte, and two
 * private helpers reached by reflection, using FakeShape and FakeCor doubles. Shapes get their
 * colors through Cheia and Linha, and Em sets their placement. They run through Rodar inside a
 * ComApp scope, which every color read here also opens. Objs keeps input order, so each test
 * compares its role letters in the order the shapes were passed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace BriveVo.Tests
{
    public class AnaliseTests
    {
        static FakeCor Magenta() { return FakeCor.Cmyk(0, 100, 0, 0); }
        static FakeCor Preto() { return FakeCor.Cmyk(0, 0, 0, 100); }
        static FakeCor Verde() { return FakeCor.Rgb(30, 200, 40); }

        /// <summary>
        /// Converts the params array to the untyped list that Analise.Rodar takes, and returns the
        /// same instance so the caller can assert on its results.
        /// </summary>
        static Analise Rodar(Analise a, params FakeShape[] s)
        {
            using (new ComApp()) a.Rodar(s.Cast<object>().ToList());
            return a;
        }

        [Fact]
        public void Rodar_separa_corte_guia_e_arte()
        {
            // In default mode the RGB red fill becomes "a", the magenta outline "c", and the black
            // outline built with a second argument of 2 becomes "g". The cut line gets NCorte 1,
            // and CutKey, CorteRef and GuiaRef follow the magenta and black colors.
            var a = Rodar(new Analise(),
                new FakeShape().Cheia(FakeCor.Rgb(200, 0, 0)),
                new FakeShape().Linha(Magenta()),
                new FakeShape().Linha(Preto(), 2));
            Assert.Equal(new[] { "a", "c", "g" }, a.Objs.Select(o => o.Papeis));
            Assert.Equal(1, a.Objs[1].NCorte);
            Assert.True(Analise.Magenta(a.CutKey));
            Assert.Equal(100, (int)a.CorteRef.CMYKMagenta);
            Assert.Equal(100, (int)a.GuiaRef.CMYKBlack);
        }

        [Fact]
        public void Modo_logo_guarda_linha_simples_como_arte_e_verde_como_guia()
        {
            // With Logo set, a plain black outline becomes "a" instead of "g", green becomes "g",
            // and magenta stays "c".
            var a = Rodar(new Analise { Logo = true },
                new FakeShape().Linha(Magenta()),
                new FakeShape().Linha(Preto()),
                new FakeShape().Linha(Verde()));
            Assert.Equal(new[] { "c", "a", "g" }, a.Objs.Select(o => o.Papeis));
        }

        [Fact]
        public void Nome_de_corte_vence_a_cor_e_magenta_tracejado_nao_e_corte()
        {
            // A yellow outline whose color name is CutContour still becomes "c", so the name is
            // checked before the color. The magenta outline built with Linha(…, 3) falls to "g".
            var a = Rodar(new Analise(),
                new FakeShape().Linha(FakeCor.Cmyk(0, 0, 100, 0, "CutContour")),
                new FakeShape().Linha(Magenta(), 3));
            Assert.Equal(new[] { "c", "g" }, a.Objs.Select(o => o.Papeis));
        }

        [Fact]
        public void Modo_mini_so_o_corte_mais_externo_e_corte()
        {
            // In Mini mode both outlines are black. The one spanning the larger box becomes "c"
            // and the one inside it becomes "g".
            var a = Rodar(new Analise { Mini = true },
                new FakeShape().Linha(Preto()).Em(0, 0, 100, 100),
                new FakeShape().Linha(Preto()).Em(10, 10, 20, 20));
            Assert.Equal(new[] { "c", "g" }, a.Objs.Select(o => o.Papeis));
        }

        [Fact]
        public void Regras_de_cor_e_nome_de_corte()
        {
            Assert.True(Analise.NomeEhCorte("cutcontour"));
            Assert.True(Analise.NomeEhCorte("Linha de Corte"));
            Assert.False(Analise.NomeEhCorte(null));
            Assert.False(Analise.NomeEhCorte("Sangria"));
            // Magenta tolerates small deviations such as 2,97,0,1. It rejects a key whose yellow
            // is also 100, and it rejects an empty key.
            Assert.True(Analise.Magenta("k2,97,0,1|"));
            Assert.False(Analise.Magenta("k0,100,100,0|"));
            Assert.False(Analise.Magenta(""));
            int[] rgb; string nome;
            using (new ComApp())
            {
                // ChaveCor returns the same key for equal colors and a different key when one
                // channel changes. It fills rgb with the RGB components and returns an empty key
                // for null.
                string k = Analise.ChaveCor(FakeCor.Rgb(255, 0, 255), out rgb, out nome);
                Assert.True(Analise.Magenta(k));
                Assert.Equal(new[] { 255, 0, 255 }, rgb);
                Assert.Equal(k, Analise.ChaveCor(FakeCor.Rgb(255, 0, 255), out rgb, out nome));
                Assert.NotEqual(k, Analise.ChaveCor(FakeCor.Rgb(255, 0, 200), out rgb, out nome));
                Assert.Equal("", Analise.ChaveCor(null, out rgb, out nome));
            }
        }

        [Theory]
        [InlineData(null, 0)]
        [InlineData("1", 1)]
        [InlineData("7", 2)]
        [InlineData("-1", 0)]
        [InlineData("x", 0)]
        public void EstiloGuia_segue_a_chave_salva_dentro_de_0_a_2(string salvo, int esperado)
        {
            // Cfg writes or deletes the saved key around this one call. Here 7 is clamped to 2,
            // and negative or unparsable text gives 0.
            using (new Cfg("guia_estilo", salvo)) Assert.Equal(esperado, SangriaCorte.EstiloGuia());
        }

        [Fact]
        public void Leitor_lista_preenchimento_e_contorno_e_pula_o_corte()
        {
            // Leitor is private and nested, so it is created with nonPublic set to true and driven
            // through its Folha method and its Lista field.
            var tipo = typeof(TrocarCores).GetNestedType("Leitor", BindingFlags.NonPublic);
            object l = System.Activator.CreateInstance(tipo, true);
            var folha = tipo.GetMethod("Folha");
            using (new ComApp())
            {
                // The first and third shapes share the same CMYK fill; the second carries only a
                // CutContour outline.
                folha.Invoke(l, new object[] { new FakeShape().Cheia(FakeCor.Cmyk(10, 20, 30, 0)).Linha(FakeCor.Cmyk(0, 0, 0, 100)) });
                folha.Invoke(l, new object[] { new FakeShape().Linha(FakeCor.Cmyk(0, 100, 0, 0, "CutContour")) });
                folha.Invoke(l, new object[] { new FakeShape().Cheia(FakeCor.Cmyk(10, 20, 30, 0)) });
            }
            // Two entries are expected: the shared fill with Qtd 2, then the black outline. The
            // CutContour color is not listed.
            var lista = ((IEnumerable)tipo.GetField("Lista").GetValue(l)).Cast<object>().ToList();
            System.Func<object, string, object> campo = (o, n) => o.GetType().GetField(n).GetValue(o);
            Assert.Equal(new[] { "10,20,30,0", "0,0,0,100" }, lista.Select(c => campo(c, "C") + "," + campo(c, "M") + "," + campo(c, "Y") + "," + campo(c, "K")));
            Assert.Equal(2, campo(lista[0], "Qtd"));
        }

        [Fact]
        public void ColetarMoldesSelecao_entra_em_grupos_e_pula_bitmap()
        {
            // The private static method appends to the list it receives, so a single list collects
            // the results of both calls.
            var m = typeof(MockupFit).GetMethod("ColetarMoldesSelecao", BindingFlags.NonPublic | BindingFlags.Static);
            var fechada = new FakeShape();
            var aberta = new FakeShape(); aberta.Curve.Closed = false;
            // A Type 7 shape holding a closed curve, an open curve, a Type 5 shape and a Type 1
            // shape. Across both calls the list must end with two entries, the closed curve first.
            var grupo = new FakeShape { Type = 7, Shapes = { fechada, aberta, new FakeShape { Type = 5 }, new FakeShape { Type = 1 } } };
            var col = new List<object>();
            m.Invoke(null, new object[] { grupo, col });
            m.Invoke(null, new object[] { new FakeShape { Type = 5 }, col });
            Assert.Equal(2, col.Count);
            Assert.Same(fechada, col[0]);
        }
    }
}
