/*
 * Covers small infrastructure helpers: the JSON reader and writer with dotted-path lookups, the
 * order in which configuration values are looked up, decimal parsing and Portuguese formatting in
 * Ui, and Spanish translation in Idioma. Configuration keys are set with Cfg inside using blocks
 * around each case.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace BriveVo.Tests
{
    public class InfraTests
    {
        [Fact]
        public void Json_le_e_escreve_a_mesma_arvore()
        {
            // A nested object, an array mixing a number and an escaped-quote string, a boolean and
            // a null.
            var d = Json.Ler("{ \"a\": {\"b\": [1, 2.5, \"x\\\"y\"]}, \"ok\": true, \"n\": null }");
            // Lista follows the dotted path, and numbers come back as double.
            Assert.Equal(2.5, Json.Lista(d, "a.b").Cast<object>().ElementAt(1));
            Assert.Equal("x\"y", (string)((object[])Json.Pegar(d, "a.b"))[2]);
            // Texto turns the boolean true into "True".
            Assert.Equal("True", Json.Texto(d, "ok"));
            Assert.Null(Json.Pegar(d, "a.c.d"));
            Assert.Empty(Json.Lista(d, "falta"));
            var volta = Json.Ler(Json.Escrever(d));
            // The text is compared after writing twice, so the round trip is stable.
            Assert.Equal(Json.Escrever(d), Json.Escrever(volta));
        }

        [Theory]
        [InlineData("{\"a\" 1}")]
        [InlineData("[1,2")]
        [InlineData("{\"a\": x}")]
        public void Json_malformado_lanca(string t)
        {
            // A missing colon, an unclosed array and a bare word each throw.
            Assert.ThrowsAny<System.Exception>(() => Json.Valor(t));
        }

        [Fact]
        public void Config_appdata_vence_a_copia_do_plugin_e_padrao_no_fim()
        {
            const string k = "teste_infra_ordem";
            string doPlugin = Path.Combine(Pastas.Plugin, k + ".txt");
            try
            {
                using (new Cfg(k, null))
                {
                    // Lookup order: the default, then the plugin folder's file (trimmed), then the
                    // saved value.
                    Assert.Equal("padrao", Config.Ler(k, "padrao"));
                    File.WriteAllText(doPlugin, " plugin \n");
                    Assert.Equal("plugin", Config.Ler(k, "padrao"));
                    Config.Gravar(k, "dados");
                    Assert.Equal("dados", Config.Ler(k, "padrao"));
                }
            }
            finally { File.Delete(doPlugin); }
            // "0" turns animations off, while an empty string leaves them on.
            using (new Cfg("animacoes", "0")) Assert.False(Config.Animar);
            using (new Cfg("animacoes", "")) Assert.True(Config.Animar);
        }

        [Theory]
        [InlineData("12,5", 12.5)]
        [InlineData(" 3.25 ", 3.25)]
        [InlineData("-", 7)]
        [InlineData("1.234,5", 7)]
        [InlineData(null, 7)]
        public void Ui_Num_aceita_virgula_e_cai_no_padrao(string t, double v)
        {
            // Either decimal separator works after trimming; "-", "1.234,5" and null fall back to
            // 7.
            Assert.Equal(v, Ui.Num(t, 7));
        }

        [Fact]
        public void Ui_Br_formata_em_portugues()
        {
            // The dot groups thousands and the comma marks decimals.
            Assert.Equal("1.234,50", Ui.Br(1234.5, "N2"));
            Assert.Equal("0,5", Ui.Br(0.5, "0.####"));
        }

        [Fact]
        public void Idioma_traduz_so_em_espanhol()
        {
            using (new Cfg("idioma", "pt")) Assert.Equal("Fechar", Idioma.T("Fechar"));
            using (new Cfg("idioma", "es"))
            {
                // The key is trimmed, unknown text comes back unchanged, and Traduzir replaces
                // inside attribute values and element text.
                Assert.Equal("Cerrar", Idioma.T("  Fechar "));
                Assert.Equal("sem tradução", Idioma.T("sem tradução"));
                Assert.Equal("<Button Content='Cerrar'/><TextBlock>Cerrar</TextBlock>",
                    Idioma.Traduzir("<Button Content='Fechar'/><TextBlock>Fechar</TextBlock>"));
            }
        }
    }
}
