/*
 * Unit tests for the shell layer: the mirror hook that Painel forwards notices to, motion mode
 * selection, the start screen's column count, parsing of hidden sections, the XAML snippets Xb
 * builds, the match between start-screen tiles and the tool keys in DockerUI.cs, and the JSON
 * record written for a saved nesting. Static hooks such as Painel.Espelho and Movimento.LerWindows
 * are replaced by lambdas and put back in finally blocks, so later tests see the originals.
 * Configuration values are given through Cfg inside using blocks. One test scans the DockerUI.cs
 * source found by Src, and another fills private fields of Otimizar by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace BriveVo.Tests
{
    public class ShellTests
    {
        /// <summary>
        /// Walks up from this source file's directory, which the compiler supplies through
        /// CallerFilePath, and then from the test binary's base directory. It returns the src
        /// folder of the first ancestor holding DockerUI.cs, so the lookup still works when the
        /// build path is not present at run time.
        /// </summary>
        static string Src([CallerFilePath] string aqui = "")
        {
            foreach (var inicio in new[] { Path.GetDirectoryName(aqui), AppDomain.CurrentDomain.BaseDirectory })
                for (var d = new DirectoryInfo(inicio ?? "."); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "src", "DockerUI.cs"))) return Path.Combine(d.FullName, "src");
            // Reached only when neither start point has such an ancestor.
            throw new DirectoryNotFoundException("src/");
        }

        [Fact]
        public void Painel_sem_docker_avisa_so_o_espelho_e_espelho_quebrado_nao_derruba()
        {
            var vistos = new List<string>();
            // Each call is recorded as "color text", so one sequence assertion checks both order
            // and color.
            Painel.Espelho = (t, c) => vistos.Add(c + " " + t);
            try
            {
                using (new Cfg("idioma", "es"))
                {
                    Painel.Aviso("Fechar", true); Painel.Aviso("Fechar", false); Painel.Aviso("Fechar");
                    Painel.Status("Fechar", "#123456");
                }
                // Aviso with true, false and no flag gives Verde, Vermelho and Suave, each with
                // the text translated to Spanish, while Status forwards its own color and leaves
                // the text as given.
                Assert.Equal(new[] { Estilos.Verde + " Cerrar", Estilos.Vermelho + " Cerrar", Estilos.Suave + " Cerrar", "#123456 Fechar" }, vistos);
                // A throwing mirror must not escape from Aviso or Status; the test passes as long
                // as the next calls return normally.
                Painel.Espelho = (t, c) => { throw new InvalidOperationException(); };
                Painel.Aviso("x"); Painel.Status("x", Estilos.Verde);
            }
            finally { Painel.Espelho = null; }
        }

        /// <summary>
        /// Config value 0 forces Desligado whatever Windows reports; with 1 the Windows reading
        /// decides: false gives Reduzido, while true and null both give Normal.
        /// </summary>
        [Theory]
        [InlineData("0", true, "Desligado")]
        [InlineData("1", false, "Reduzido")]
        [InlineData("1", true, "Normal")]
        [InlineData("1", null, "Normal")]
        public void Movimento_segue_a_config_e_depois_o_windows(string animacoes, bool? windows, string modo)
        {
            // LerWindows is a static delegate, so it is saved and restored to leave other tests
            // unaffected.
            var antes = Movimento.LerWindows;
            Movimento.LerWindows = () => windows;
            try { using (new Cfg("animacoes", animacoes)) Assert.Equal(modo, Movimento.Atual.ToString()); }
            finally { Movimento.LerWindows = antes; }
        }

        /// <summary>
        /// 474 is the narrowest tested width that gives five columns; just below it gives four, and
        /// 373.9 gives three.
        /// </summary>
        [Theory]
        [InlineData(474, 5)]
        [InlineData(473.9, 4)]
        [InlineData(373.9, 3)]
        public void TelaInicio_Colunas_pela_largura_util(double largura, int colunas)
        {
            Assert.Equal(colunas, TelaInicio.Colunas(largura));
        }

        // Alternar grava e mexe na tela num só método (Visibility, PresentationCore): aqui só a leitura.
        [Fact]
        public void SecoesFechadas_le_so_indices_validos_da_lista_salva()
        {
            // In the saved list, 3 and 0 read as closed, while the non-number, the empty entry, 9
            // and -1 are skipped, so indices 9 and -1 still read as open.
            using (new Cfg("secoes_ocultas", " 3,x,,0,9,-1 "))
                Assert.Equal(new[] { true, false, false, true, false, false },
                    new[] { 0, 1, 2, 3, 9, -1 }.Select(SecoesFechadas.Fechada).ToArray());
        }

        /// <summary>
        /// Primary buttons get BtPri; a secondary button with the trash icon gets BtPerigo, and any
        /// other secondary button gets plain Bt.
        /// </summary>
        [Theory]
        [InlineData("pri", "lixeira", "BtPri")]
        [InlineData("sec", "lixeira", "BtPerigo")]
        [InlineData("sec", "salvar", "Bt")]
        public void Xb_Bt_estilo_pelo_tipo_e_icone(string tipo, string icone, string estilo)
        {
            // Bt returns XAML text, so parsing it also checks that the output is well-formed.
            Assert.Equal("{DynamicResource " + estilo + "}", (string)XElement.Parse(Xb.Bt("b", "Ok", tipo, icone)).Attribute("Style"));
        }

        // A Tag dos passos é o que Comuns.Ligar lê: direção|Campo|passo|mínimo.
        [Theory]
        [InlineData(0.5, 0, "mm", "10,0,62,0", "0,0,66,0", "menos|Alt|0.5|0 mais|Alt|0.5|0")]
        [InlineData(0.5, double.NaN, null, "10,0,62,0", null, "menos|Alt|0.5| mais|Alt|0.5|")]
        [InlineData(0, double.NaN, "mm", "10,0,34,0", "0,0,11,0", "")]
        [InlineData(0, double.NaN, null, null, null, "")]
        public void Xb_Campo_passos_unidade_e_folga(double passo, double min, string unidade, string folga, string margem, string tags)
        {
            var x = XElement.Parse(Xb.Campo("Alt", "2", unidade, passo, min));
            // DescendantsAndSelf lets the check hold whether the TextBox is the root or nested.
            var caixa = x.DescendantsAndSelf("TextBox").Single();
            Assert.Equal(folga, (string)caixa.Attribute("Padding"));
            // There is at most one TextBlock; without a unit it is absent, so the margin compares
            // as null.
            Assert.Equal(margem, (string)x.Descendants("TextBlock").Select(t => t.Attribute("Margin")).SingleOrDefault());
            Assert.Equal(tags, string.Join(" ", x.Descendants("Button").Select(b => (string)b.Attribute("Tag"))));
        }

        /// <summary>
        /// Index 3 is past the three options, so no RadioButton is checked.
        /// </summary>
        [Theory]
        [InlineData(1, "b")]
        [InlineData(3, null)]
        public void Xb_Seletor_marca_so_o_indice_escolhido(int sel, string marcado)
        {
            var x = XElement.Parse(Xb.Seletor("g", new[] { "a", "b", "c" }, new[] { "A", "B", "C" }, sel));
            Assert.Equal(marcado, x.Descendants("RadioButton").Where(r => (string)r.Attribute("IsChecked") == "True").Select(r => (string)r.Attribute("Name")).SingleOrDefault());
        }

        [Fact]
        public void Cada_quadro_do_inicio_abre_uma_ferramenta_registrada_e_cada_uma_tem_quadro()
        {
            string docker = File.ReadAllText(Path.Combine(Src(), "DockerUI.cs"));
            // Registered tools are taken from the source text by matching assignments of the form
            // ferramentas["key"] = .
            var registradas = Regex.Matches(docker, @"ferramentas\[""(\w+)""\]\s*=").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            // converte_curvas não é fábrica: AbrirQuadro converte direto.
            if (docker.Contains("chave == \"converte_curvas\"")) registradas.Add("converte_curvas");
            var quadros = TelaInicio.Secoes.SelectMany(s => s.Quadros).Select(q => q.Chave).ToList();
            // Tile keys must be unique, every tile key must be registered, and every registered
            // key except converte_curvas must have a tile.
            Assert.Equal(quadros.Count, quadros.Distinct().Count());
            Assert.Empty(quadros.Except(registradas));
            Assert.Empty(registradas.Except(quadros).Except(new[] { "converte_curvas" }));
        }

        [Fact]
        public void Encaixe_salvo_tem_o_que_Encaixes_salvos_e_Custo_fit_listam()
        {
            // The object is created without running its constructor, so only the two private
            // fields set below hold data.
            var o = (Otimizar)FormatterServices.GetUninitializedObject(typeof(Otimizar));
            var pecas = new List<Peca> { new Peca { Nome = "A", W = 100, H = 50, AreaPoly = 5000, Qtd = 2 }, new Peca { Nome = "B", W = 30, H = 30, AreaPoly = 700 } };
            var res = new Resultado { Util = 73.46 };
            res.Cartelas.Add(new Cartela { Rw = 840, Rh = 350, Itens = { new Colocado { Pi = 0, X = 5, Y = 5 } } });
            res.Cartelas.Add(new Cartela { Rw = 400, Rh = 120 });
            res.Fora.Add(1);
            const BindingFlags P = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(Otimizar).GetField("pecas", P).SetValue(o, pecas);
            typeof(Otimizar).GetField("res", P).SetValue(o, res);
            // Serializar is private. Its record is round-tripped through Json.Escrever and
            // Json.Ler, so the assertions see what a saved file reads back.
            var reg = typeof(Otimizar).GetMethod("Serializar", P).Invoke(o, new object[] { new Opcoes { W = 1234 }, "Moto 1" });
            var d = Json.Ler(Json.Escrever(reg));

            // EncaixesSalvos.Desenhar: peças · largura em cm · aproveitamento.
            Assert.Equal(2, ((object[])d["pecas"]).Length);
            // W of 1234 divided by 10 gives 123.4, the width shown in cm.
            Assert.Equal(123.4, Convert.ToDouble(d["w"]) / 10);
            // util 73.46 reads back as 73.5, so it is stored to one decimal.
            Assert.Equal(73.5, Convert.ToDouble(d["util"]));
            // CustoFit.Cartelas: nome e cada cartela rw × rh em cm.
            Assert.Equal("Moto 1", Json.Texto(d, "nome"));
            var cartelas = ((IEnumerable)Json.Pegar(d, "cartelas")).Cast<object>()
                .Select(x => Convert.ToDouble(Json.Pegar(x, "rw")) / 10 + "x" + Convert.ToDouble(Json.Pegar(x, "rh")) / 10);
            // Sizes 840×350 and 400×120 divided by 10 give 84x35 and 40x12; the second cartela has
            // no items and is still listed.
            Assert.Equal(new[] { "84x35", "40x12" }, cartelas);
        }
    }
}
