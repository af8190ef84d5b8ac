/*
 * Checks the theme resource dictionary from Ui.Recursos against the source code and the saved
 * settings, and also tests Tema.ContrasteEntre and Icones.Xaml. Recursos parses a freshly rebuilt
 * dictionary and PorChave indexes its top-level elements by x:Key. ComConfig writes Config keys,
 * runs an action, then restores the files and clears the resources so the next read is rebuilt.
 * The first test scans the .cs files in src for DynamicResource keys and requires each one to
 * exist in the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using BriveVo;
using Xunit;

namespace BriveVo.Tests
{
    public class EstilosTests
    {
        /// <summary>
        /// This is the XAML language namespace, used to read x:Key attributes.
        /// </summary>
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        // O tema como o painel o recebe (Ui.Recursos: Estilos.Xaml com as fontes), remontado agora.
        static XElement Recursos()
        {
            Ui.LimparRecursos();
            return XElement.Parse(Ui.Recursos);
        }

        static Dictionary<string, XElement> PorChave(XElement raiz)
        {
            // Only top-level elements that have x:Key are indexed. ToDictionary throws on a
            // repeated key, so a duplicate x:Key fails every test that uses this helper.
            return raiz.Elements().Where(e => e.Attribute(X + "Key") != null).ToDictionary(e => (string)e.Attribute(X + "Key"));
        }

        // Pasta src/ subindo a partir deste arquivo de teste ou da saída do build.
        static string Src([CallerFilePath] string aqui = "")
        {
            // The search starts from the test source folder (CallerFilePath, filled in at compile
            // time) and then from the build output. It walks up the parents until a folder
            // contains src/Ui.cs, and a null folder is treated as ".".
            foreach (var inicio in new[] { Path.GetDirectoryName(aqui), AppDomain.CurrentDomain.BaseDirectory })
                for (var d = new DirectoryInfo(inicio ?? "."); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "src", "Ui.cs"))) return Path.Combine(d.FullName, "src");
            throw new DirectoryNotFoundException("src/");
        }

        // Grava chaves de Config só durante a ação e devolve os arquivos como estavam.
        static void ComConfig(Action a, params string[] kv)
        {
            // The arguments are key,value pairs. For each file, antes keeps its content before the
            // write, or null when the file did not exist.
            var antes = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2)
            {
                // Config keys are taken to live in Pastas.Dados as <key>.txt, which is what makes
                // restoring the files possible.
                string arq = Path.Combine(Pastas.Dados, kv[i] + ".txt");
                antes[arq] = File.Exists(arq) ? File.ReadAllText(arq) : null;
                Config.Gravar(kv[i], kv[i + 1]);
            }
            try { a(); }
            finally
            {
                // Files that did not exist before are deleted and the others are rewritten. The
                // resources are then cleared so later tests rebuild from the restored settings.
                foreach (var p in antes) if (p.Value == null) File.Delete(p.Key); else File.WriteAllText(p.Key, p.Value);
                Ui.LimparRecursos();
            }
        }

        [Fact]
        public void TemaDefineTodaChaveQueOCodigoProcura()
        {
            var usadas = new SortedSet<string>();
            // GetFiles reads only the top level of src and does not recurse.
            foreach (var f in Directory.GetFiles(Src(), "*.cs"))
            {
                string t = File.ReadAllText(f);
                foreach (Match m in Regex.Matches(t, @"\{DynamicResource (\w+)\}")) usadas.Add(m.Groups[1].Value);
                // Chave montada no código: Style='{DynamicResource " + (sel ? "BtIcSel" : "BtIc") + "}'
                foreach (Match m in Regex.Matches(t, "\\{DynamicResource \"(.*?)\\}'", RegexOptions.Singleline))
                    foreach (Match k in Regex.Matches(m.Groups[1].Value, "[?:]\\s*\"(\\w+)\"")) usadas.Add(k.Groups[1].Value);
            }
            // Both forms must have been found, so an empty scan cannot pass the check below
            // vacuously.
            Assert.Contains("BtIcSel", usadas);
            Assert.Contains("BtPerigo", usadas);

            XElement raiz = Recursos();
            Assert.Equal(XName.Get("ResourceDictionary", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"), raiz.Name);
            var chaves = PorChave(raiz);
            // Missing keys are joined into a string so their names show in the failure message.
            Assert.Equal("", string.Join(" ", usadas.Where(k => !chaves.ContainsKey(k))));
            // The font placeholders must have been replaced in the final XAML.
            Assert.DoesNotContain("[OSWALD]", raiz.ToString());
            Assert.DoesNotContain("[INTER]", raiz.ToString());
            Assert.Equal("FontFamily", chaves["Titulo"].Name.LocalName);
        }

        [Theory]
        // Tema pronto: o fundo vem do tema e não de tema_fundo.
        [InlineData("claro", "#000000", "#123456", "#f3f1ee", "#123456")]
        // Personalizado com destaque ilegível: fundo salvo, destaque padrão (XAML continua válido).
        [InlineData("personalizado", "#0A0B0C", "laranja", "#0a0b0c", "#ff9933")]
        public void TemaSegueAsCoresSalvas(string tema, string fundo, string destaque, string fundoEsperado, string laranjaEsperado)
        {
            // In the "claro" row, the saved tema_fundo is ignored and the background comes from
            // the theme. In the "personalizado" row, the background is saved and lowercased, and
            // the unreadable highlight falls back to #ff9933.
            ComConfig(() =>
            {
                var chaves = PorChave(Recursos());
                Func<string, string> cor = k => (string)chaves[k].Attribute("Color");
                Assert.Equal(fundoEsperado, cor("CorFundo"));
                Assert.Equal(laranjaEsperado, cor("CorLaranja"));
                // O texto muda de lado com o fundo e fica legível nele.
                Assert.True(Tema.ContrasteEntre(cor("CorTexto"), cor("CorFundo")) >= 7);
            }, "tema", tema, "tema_fundo", fundo, "tema_destaque", destaque);
        }

        [Fact]
        public void ContrasteEntre()
        {
            // Black on white gives 21 and identical colors give 1. The leading # is optional.
            Assert.Equal(21, Tema.ContrasteEntre("#000000", "#FFFFFF"), 6);
            Assert.Equal(21, Tema.ContrasteEntre("ffffff", "#000000"), 6);
            Assert.Equal(1, Tema.ContrasteEntre("#ff9933", "#ff9933"), 6);
            // Texto pela metade no campo: não lança e conta como contraste baixo.
            Assert.True(Tema.ContrasteEntre("#ff99", "#242220") < 2.2);
            Assert.True(Tema.ContrasteEntre(null, "#242220") < 2.2);
        }

        [Fact]
        public void IconeSaiComOTamanhoPedido()
        {
            // The icon XAML has no namespace declarations, so the test adds them before parsing.
            const string ns = "<Viewbox xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ";
            string cor = "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}";
            // One call passes a binding plus a second color and the other passes a single color.
            // Both must write 12.5 with a dot for Width and Height.
            foreach (string xaml in new[] { Icones.Xaml("engrenagem", 12.5, cor, "#2d2b28"), Icones.Xaml("lixeira", 12.5, "#ff9933") })
            {
                Assert.StartsWith("<Viewbox ", xaml);
                XElement v = XElement.Parse(xaml.Replace("<Viewbox ", ns));
                Assert.Equal("12.5", (string)v.Attribute("Width"));
                Assert.Equal("12.5", (string)v.Attribute("Height"));
            }
        }
    }
}
