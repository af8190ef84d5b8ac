/*
 * Tests the account session in WixConta and ContaFerramenta, catalog sync in CatalogoSite, the
 * library update notice in BibliotecaSite and the profile picture in FotoPerfil. Private members
 * are reached by reflection through Rodar and the Priv flags. Network requests, downloads and the
 * browser are replaced through static hooks, which Dispose or a finally block resets. Data-folder
 * files are snapshotted by Guarda and restored after each test. Downloads land under a collection
 * folder with a random name, so they never mix with real user folders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BriveVo.Tests
{
    // Guarda arquivos de Pastas.Dados durante o teste e os devolve como estavam.
    sealed class Guarda : IDisposable
    {
        /// <summary>
        /// Maps each full path to its previous bytes, or to null when the file was absent, so
        /// Dispose can tell a restore from a delete.
        /// </summary>
        readonly Dictionary<string, byte[]> antes = new Dictionary<string, byte[]>();
        public Guarda(params string[] nomes)
        {
            foreach (string n in nomes) { string a = Path.Combine(Pastas.Dados, n); antes[a] = File.Exists(a) ? File.ReadAllBytes(a) : null; }
        }
        public void Dispose()
        {
            // Files that were absent are deleted if a test created them. The others are rewritten,
            // and their folder is recreated first in case a test removed it.
            foreach (var kv in antes)
                if (kv.Value == null) { if (File.Exists(kv.Key)) File.Delete(kv.Key); }
                else { Directory.CreateDirectory(Path.GetDirectoryName(kv.Key)); File.WriteAllBytes(kv.Key, kv.Value); }
        }
    }

    public class ContaTests : IDisposable
    {
        const BindingFlags Priv = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// xUnit creates and disposes one instance per test, so each test takes its own snapshot
        /// and starts from the files as they were found.
        /// </summary>
        readonly Guarda guarda = new Guarda("catalogo_site.json", "foto-perfil.png", "foto-perfil.json", "baixados.json",
            "biblioteca_base.json", "biblioteca_avisados.json", "biblioteca.json");
        /// <summary>
        /// Eight hex characters of a new Guid make this collection name unique per test; the fake
        /// catalog maps collection key c1 to it.
        /// </summary>
        readonly string col = "Teste " + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Request paths received by the fake PedirTeste, in arrival order.
        /// </summary>
        readonly List<string> pedidos = new List<string>();

        public void Dispose()
        {
            // Clears the static hooks first so no later test inherits these fakes.
            CatalogoSite.PedirTeste = null; CatalogoSite.BaixarTeste = null; CatalogoSite.MaquinaTeste = null;
            string usu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Brivevo");
            foreach (string d in new[] { Path.Combine(usu, "Logos", col), Path.Combine(usu, "Numeros", col) })
                if (Directory.Exists(d)) Directory.Delete(d, true);
            // A non-recursive Directory.Delete throws IOException on a folder that is not empty,
            // so these parent folders are removed only when nothing else is left in them.
            foreach (string d in new[] { Path.Combine(usu, "Logos"), Path.Combine(usu, "Numeros"), usu })
                try { Directory.Delete(d); } catch (IOException) { }
            guarda.Dispose();
        }

        /// <summary>
        /// A Type target invokes a static member with a null instance; any other target invokes on
        /// the object itself. Exceptions arrive wrapped in TargetInvocationException.
        /// </summary>
        static object Rodar(object alvo, string m, params object[] a) { return (alvo as Type ?? alvo.GetType()).GetMethod(m, Priv).Invoke(alvo is Type ? null : alvo, a); }
        static DateTime Expira(WixConta w) { return (DateTime)typeof(WixConta).GetField("expira", Priv).GetValue(w); }
        /// <summary>
        /// Blocking on Result wraps a failure in AggregateException, which the session test
        /// unwraps.
        /// </summary>
        static string Token(WixConta w) { return ((Task<string>)Rodar(w, "TokenValidoAsync", CancellationToken.None)).Result; }

        // ---- conta ----

        [Theory]
        [InlineData(" https://LOJA-EXEMPLO.example/ ", "https://LOJA-EXEMPLO.example")]
        [InlineData("http://127.0.0.1:8080/", "http://127.0.0.1:8080")]
        [InlineData("https://www.loja-exemplo.example.golpe.com", null)]
        [InlineData("loja-exemplo.example", null)]
        public void Site_manual_so_vale_nos_hosts_do_app(string manual, string site)
        {
            // Accepted values keep their case but lose surrounding spaces and the trailing slash.
            // A host that merely begins like an allowed one, or a value without a scheme, leaves
            // SitePadrao in place. The finally block reconfigures after Cfg has restored the file.
            try
            {
                using (new Cfg("site_manual", manual)) ContaFerramenta.Configurar();
                Assert.Equal(site ?? WixConta.SitePadrao, ContaFerramenta.Wix.Site);
            }
            finally { ContaFerramenta.Configurar(); }
        }

        [Theory]
        [InlineData("{\"access_token\":\"a\",\"expires_in\":3600}", 3480)]
        [InlineData("{\"access_token\":\"a\",\"expires_in\":30}", 60)]
        [InlineData("{\"access_token\":\"a\"}", 3480)]
        public void Token_vale_ate_a_folga_antes_de_vencer(string resposta, int segundos)
        {
            var w = new WixConta();
            Rodar(w, "Guardar", Json.Ler(resposta));
            // Expiry keeps 120 seconds in hand: 3600 gives 3480, and a missing expires_in gives
            // the same. For 30 the result would go below zero, so 60 is used instead. The 5-second
            // range absorbs the time spent running the test.
            Assert.InRange((Expira(w) - DateTime.UtcNow).TotalSeconds, segundos - 5, segundos);
            Assert.Equal("a", Token(w));
        }

        [Fact]
        public void Sessao_incompleta_ou_vencida_pede_login()
        {
            var w = new WixConta();
            Assert.False(w.TemSessaoSalva);
            // A site payload with only accessToken and expiraEm is refused, and the refusal stores
            // no session.
            var e = Assert.Throws<TargetInvocationException>(() => Rodar(w, "GuardarSite", Json.Ler("{\"accessToken\":\"a\",\"expiraEm\":1900000000}")));
            Assert.Equal("O site não devolveu a sessão.", e.InnerException.Message);
            Assert.False(w.TemSessaoSalva);
            // After Renovar, a session stored from a bare access_token no longer yields a token,
            // and the message asks the user to sign in.
            Rodar(w, "Guardar", Json.Ler("{\"access_token\":\"a\"}"));
            w.Renovar();
            Assert.Equal("Entre com sua conta Loja Exemplo.", Assert.Throws<AggregateException>(() => Token(w)).InnerException.Message);
        }

        static string Get(int porta, string alvo)
        {
            // Sends a bare HTTP/1.1 GET and reads until the server closes the connection, so it
            // returns only after the local listener has answered and hung up.
            using (var c = new TcpClient("127.0.0.1", porta))
            using (var s = c.GetStream())
            {
                byte[] b = Encoding.ASCII.GetBytes("GET " + alvo + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                s.Write(b, 0, b.Length);
                return new StreamReader(s).ReadToEnd();
            }
        }

        [Fact]
        public async Task Login_pelo_site_cancelado_volta_ao_site_com_erro()
        {
            // The Site value becomes the prefix of the login URL and of the redirect that the
            // listener sends back. PortaLivre supplies the port the local listener binds.
            var w = new WixConta { Site = "http://127.0.0.1:1/", LoginPeloSite = true, Porta = (int)Rodar(typeof(WixConta), "PortaLivre") };
            string url = null, ponte = null, volta = null;
            Task navegador = null;
            var antes = WixConta.AbrirNavegador;
            // The fake browser records the login URL, then requests /callback and then /fim with
            // error=access_denied, in that order.
            WixConta.AbrirNavegador = u => { url = u; navegador = Task.Run(() => { ponte = Get(w.Porta, "/callback"); volta = Get(w.Porta, "/fim?error=access_denied"); }); };
            try
            {
                // A 20-second token bounds the wait in case the listener never sees the error.
                var e = await Assert.ThrowsAsync<InvalidOperationException>(() => w.EntrarAsync(new CancellationTokenSource(20000).Token));
                Assert.Equal("Login cancelado: access_denied", e.Message);
                // Awaiting the fake browser ensures both responses were fully read before they are
                // checked.
                await navegador;
                Assert.StartsWith("http://127.0.0.1:1/entrar?plugin=1&clientId=", url);
                Assert.Contains("&redirectUri=" + Uri.EscapeDataString(w.RedirectUri) + "&", url);
                // The callback page forwards to /fim by script, and /fim answers the error with a
                // redirect to the site's connected page flagged erro=1.
                Assert.Contains("location.replace('/fim?'", ponte);
                Assert.Contains("Location: http://127.0.0.1:1/rastro/conectado?erro=1\r\n", volta);
            }
            finally { WixConta.AbrirNavegador = antes; }
        }

        [Fact]
        public async Task Login_com_conexao_ociosa_do_navegador_ainda_acaba_no_limite()
        {
            int porta = (int)Rodar(typeof(WixConta), "PortaLivre");
            var tipo = typeof(WixConta).GetNestedType("RetornoLocal", Priv);
            // The listener must not wait forever on a connection that sends nothing. The
            // one-second wait still has to end in TimeoutException, and 10 seconds are allowed
            // before the test treats it as hung.
            using (var retorno = (IDisposable)Activator.CreateInstance(tipo, porta))
            using (new TcpClient("127.0.0.1", porta))   // aberta e nunca usada, como a pré-conexão do navegador
            {
                var espera = (Task)tipo.GetMethod("EsperarAsync").Invoke(retorno, new object[] { TimeSpan.FromSeconds(1), CancellationToken.None, (Func<Dictionary<string, string>, Task>)(q => Task.CompletedTask), null });
                Assert.Same(espera, await Task.WhenAny(espera, Task.Delay(10000)));
                await Assert.ThrowsAsync<TimeoutException>(() => espera);
            }
        }

        [Fact]
        public void Retorno_do_login_le_a_query_como_o_navegador_manda()
        {
            // Parsing rules: %2B decodes to + and + to a space, a repeated key keeps its last
            // value, an empty key is dropped, and a key without = maps to empty text.
            var q = (Dictionary<string, string>)Rodar(typeof(WixConta).GetNestedType("RetornoLocal", Priv), "Query", "/fim?&code=a%2Bb+c&state=s1&state=s2&=x&sem");
            Assert.Equal(new Dictionary<string, string> { { "code", "a+b c" }, { "state", "s2" }, { "sem", "" } }, q);
        }

        [Fact]
        public void Biblioteca_busca_de_arquivos_que_falha_na_hora_nao_fica_carregando()
        {
            // GetUninitializedObject skips the constructor, so the instance has no session and
            // GarantirArquivos fails immediately. Because buscando is static, the check reads it
            // with a null target.
            var b = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(BibliotecaSite));
            var it = new BibliotecaSite.Item { Id = "X1" };
            Rodar(b, "GarantirArquivos", it);   // sem sessão: falha antes do primeiro await
            // Se a busca que falhou ficasse em buscando, a seleção mostraria "Carregando" para sempre.
            Assert.False(((System.Collections.IDictionary)typeof(BibliotecaSite).GetField("buscando", Priv).GetValue(null)).Contains("X1"));
        }

        // ---- catálogo ----

        // Sincroniza com o site simulado; devolve o que baixou (relativo à pasta do usuário).
        List<string> Sinc(string tipo, string itens, Func<string, string> arquivo)
        {
            var feitos = new List<string>();
            bool avisou = false;
            CatalogoSite.MaquinaTeste = "MAQ-1";
            // Fake server: it records every path and throws IOException when itens is null. Paths
            // containing ?p= are answered by arquivo, using the id up to the next &. All other
            // paths get itens closed with a colecoes array mapping c1 to this test's collection,
            // which is why the itens strings below omit their final brace.
            CatalogoSite.PedirTeste = r =>
            {
                pedidos.Add(r);
                if (itens == null) throw new IOException("sem rede");
                string id = r.Contains("?p=") ? r.Split(new[] { "?p=" }, 2, StringSplitOptions.None)[1].Split('&')[0] : null;
                return Task.FromResult(Json.Ler(id == null ? itens + ",\"colecoes\":[{\"chave\":\"c1\",\"nome\":\"" + col + "\"}]}" : arquivo(id)));
            };
            // Writes the URL itself as the file content, so a file's owner can be read back later,
            // and records the path relative to Pastas.Usuario.
            CatalogoSite.BaixarTeste = (u, d) => { feitos.Add(d.Substring(Pastas.Usuario.Length + 1)); File.WriteAllText(d, u); return Task.CompletedTask; };
            CatalogoSite.Sincronizar(tipo, () => avisou = true);
            // The notice callback must run exactly when at least one file was downloaded.
            Assert.Equal(feitos.Count > 0, avisou);
            return feitos;
        }
        /// <summary>
        /// With a single url, the saved file name comes from the item name, as the expected .svg
        /// paths show.
        /// </summary>
        static string Url(string id) { return "{\"url\":\"https://site.example/" + id + "\"}"; }

        [Fact]
        public void Sincronizar_baixa_os_logos_liberados_uma_vez()
        {
            // Accepted here: _id as the id and "Logos" as the type. L2 with its liberada flag, the
            // number item and the item without an id yield no file.
            string itens = "{\"items\":[{\"_id\":\"L1\",\"tipo\":\"Logos\",\"nome\":\"Marca A\",\"colecao\":\"c1\",\"versao\":1,\"liberado\":\"sim\"},"
                + "{\"id\":\"L2\",\"tipo\":\"logo\",\"nome\":\"Marca B\",\"colecao\":\"c1\",\"versao\":1,\"liberada\":\"True\"},"
                + "{\"id\":\"L3\",\"tipo\":\"logo\",\"nome\":\"Marca C\",\"colecao\":\"c1\",\"versao\":1},"
                + "{\"id\":\"N1\",\"tipo\":\"numero\",\"nome\":\"X\",\"colecao\":\"c1\",\"versao\":1},{\"tipo\":\"logo\",\"nome\":\"Sem id\"}]";
            Assert.Equal(new[] { "Logos/" + col + "/Marca A.svg", "Logos/" + col + "/Marca C.svg" }, Sinc("logo", itens, Url));
            // The catalog is fetched first, then one file lookup per new item, each request
            // carrying the machine id.
            Assert.Equal("/api/plugin/catalogo.json?maquina=MAQ-1&v=1.0.23", pedidos[0]);
            Assert.Equal("/api/plugin/catalogo/arquivo?p=L1&maquina=MAQ-1&v=1.0.23", pedidos[1]);
            // With unchanged versions, the second run downloads nothing.
            Assert.Empty(Sinc("logo", itens, Url));
        }

        [Fact]
        public void Sincronizar_baixa_de_novo_so_o_que_mudou_ou_sumiu()
        {
            // versao is a number for L1 and a string for L2, and L2 is still treated as unchanged
            // on later runs.
            Func<int, string> itens = v => "{\"itens\":[{\"id\":\"L1\",\"tipo\":\"logo\",\"nome\":\"A\",\"colecao\":\"c1\",\"versao\":" + v + "},"
                + "{\"id\":\"L2\",\"tipo\":\"logo\",\"nome\":\"B\",\"colecao\":\"c1\",\"versao\":\"1\"}]";
            Assert.Equal(2, Sinc("logo", itens(1), Url).Count);
            File.Delete(Path.Combine(Pastas.Logos, col, "B.svg"));
            // A deleted file is fetched again even though its version is unchanged; raising L1 to
            // version 2 refreshes only A.
            Assert.Equal(new[] { "Logos/" + col + "/B.svg" }, Sinc("logo", itens(1), Url));
            Assert.Equal(new[] { "Logos/" + col + "/A.svg" }, Sinc("logo", itens(2), Url));
            string estado = File.ReadAllText(Path.Combine(Pastas.Dados, "catalogo_site.json"));
            // A failed catalog request downloads nothing and leaves catalogo_site.json unchanged.
            Assert.Empty(Sinc("logo", null, Url));
            Assert.Equal(estado, File.ReadAllText(Path.Combine(Pastas.Dados, "catalogo_site.json")));
        }

        [Fact]
        public void Sincronizar_item_com_um_arquivo_que_falhou_fica_para_a_proxima_sem_perder_o_antigo()
        {
            string itens = "{\"itens\":[{\"id\":\"L1\",\"tipo\":\"logo\",\"nome\":\"A\",\"colecao\":\"c1\",\"versao\":1}]";
            Func<string, string> dois = id => "{\"arquivos\":[{\"nome\":\"a.svg\",\"url\":\"u1\"},{\"nome\":\"b.svg\",\"url\":\"u2\"}]}";
            Sinc("logo", itens, dois);
            File.Delete(Path.Combine(Pastas.Logos, col, "b.svg"));
            var baixar = CatalogoSite.BaixarTeste;
            // Only the second file fails. The item must stay pending, so the next normal sync
            // downloads both of its files again.
            CatalogoSite.BaixarTeste = (u, d) => u == "u2" ? Task.FromException(new IOException("caiu")) : baixar(u, d);
            CatalogoSite.Sincronizar("logo", null);
            Assert.Equal(new[] { "Logos/" + col + "/a.svg", "Logos/" + col + "/b.svg" }, Sinc("logo", itens, dois));
        }

        [Fact]
        public void Sincronizar_nunca_grava_por_cima_de_arquivo_alheio()
        {
            string pasta = Path.Combine(Pastas.Logos, col);
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, "meu.svg"), "meu");
            string itens = "{\"itens\":[{\"id\":\"L1\",\"tipo\":\"logo\",\"nome\":\"A\",\"colecao\":\"c1\"},{\"id\":\"L2\",\"tipo\":\"logo\",\"nome\":\"B\",\"colecao\":\"c1\"},"
                + "{\"id\":\"L3\",\"tipo\":\"logo\",\"nome\":\"C\",\"colecao\":\"c1\"}]";
            // L1 and L2 both ask for a.svg, and L3 asks for the existing meu.svg. L1 keeps a.svg,
            // and L2 falls back to B.svg from its item name. The unrelated meu.svg keeps its text,
            // and L3 gets meu (2).svg.
            var nomes = new Dictionary<string, string> { { "L1", "a.svg" }, { "L2", "a.svg" }, { "L3", "meu.svg" } };
            Sinc("logo", itens, id => "{\"arquivos\":[{\"nome\":\"" + nomes[id] + "\",\"url\":\"" + id + "\"}]}");
            foreach (var (arq, dono) in new[] { ("a.svg", "L1"), ("B.svg", "L2"), ("meu.svg", "meu"), ("meu (2).svg", "L3") })
                Assert.Equal(dono, File.ReadAllText(Path.Combine(pasta, arq)));
        }

        [Fact]
        public void Numeros_vao_para_a_pasta_do_estilo_sem_misturar_itens()
        {
            // A name ending in " - ILUSION" goes to an ILUSION subfolder. An explicit arquivos
            // path keeps its subfolder after the collection key. The first plain-named item goes
            // to Normal, and a second item with the same name gets a folder of its own. "número"
            // with an accent counts as a number type.
            string itens = "{\"itens\":[{\"id\":\"N1\",\"tipo\":\"número\",\"nome\":\"" + col + " - ILUSION\",\"colecao\":\"c1\"},"
                + "{\"id\":\"N2\",\"tipo\":\"numero\",\"nome\":\"Y\",\"colecao\":\"c1\",\"arquivos\":[\"c1/Fogo/1.svg\"]},"
                + "{\"id\":\"N3\",\"tipo\":\"numero\",\"nome\":\"" + col + "\",\"colecao\":\"c1\"},{\"id\":\"N4\",\"tipo\":\"numero\",\"nome\":\"" + col + "\",\"colecao\":\"c1\"}]";
            string n = "Numeros/" + col + "/";
            Assert.Equal(new[] { n + "ILUSION/" + col + " - ILUSION.svg", n + "Fogo/1.svg", n + "Normal/" + col + ".svg", n + col + "/" + col + ".svg" },
                Sinc("numero", itens, Url));
        }

        // ---- biblioteca ----

        [Fact]
        public void Aviso_de_atualizados_so_lista_o_baixado_com_carimbo_novo_ate_dispensar()
        {
            // Feeds a site list in which only item 1's stamp varies, then runs the update check.
            Action<string> site = a1 =>
            {
                Rodar(typeof(BibliotecaSite), "Converter", Json.Ler("{\"itens\":[{\"id\":\"1\",\"atualizado\":\"" + a1 + "\"},{\"id\":\"2\",\"atualizado\":\"2024-03\"},"
                    + "{\"id\":\"3\",\"atualizado\":\"2024-03\"}]}"));
                Rodar(typeof(BibliotecaSite), "ConferirAtualizados");
            };
            // Local downloads: item 1 with an older stamp, item 2 with no stamp, and id 31 instead
            // of 3, so item 3 counts as never downloaded.
            File.WriteAllText(Path.Combine(Pastas.Dados, "baixados.json"), "{\"1|g|cdr\":{\"atualizado\":\"2024-01\"},\"2|g|cdr\":{},\"31|g|cdr\":{\"atualizado\":\"2023\"}}");
            try
            {
                site("2024-03");
                // Only item 1 is listed. Item 2 has no local stamp, so its site stamp is stored as
                // a baseline in biblioteca_base.json instead.
                Assert.Equal(new[] { "1" }, BibliotecaSite.Atualizados.Select(i => i.Id));
                var bse = Json.Ler(File.ReadAllText(Path.Combine(Pastas.Dados, "biblioteca_base.json")));
                Assert.Equal(new[] { "2" }, bse.Keys);
                Assert.Equal("2024-03", bse["2"]);
                // After dismissing, the same stamp lists nothing on the next check, while a newer
                // stamp lists item 1 again.
                BibliotecaSite.DispensarAtualizados();
                site("2024-03");
                Assert.Empty(BibliotecaSite.Atualizados);
                site("2024-05");
                Assert.Equal(new[] { "1" }, BibliotecaSite.Atualizados.Select(i => i.Id));
            }
            finally { BibliotecaSite.Esquecer(); BibliotecaSite.Atualizados = new List<BibliotecaSite.Item>(); }
        }

        // ---- foto do perfil ----

        [Fact]
        public void Avatar_mostra_a_inicial_do_nome_ou_o_capacete()
        {
            // The expected fallback XAML, built with the same size and colors the avatar will use.
            string capacete = Icones.Xaml("capacete", 46, "#f", "#b");
            FotoPerfil.Limpar();
            // A name without letters gives the helmet instead of an initial.
            FotoPerfil.NomeSeVazio(" -- ");
            Assert.Equal(capacete, FotoPerfil.Xaml(48, "#f", "#b", true));
            FotoPerfil.Limpar();
            // Only the first name given is kept. Leading spaces are skipped and the initial keeps
            // its accent in upper case. With false as the last argument, the helmet is shown
            // anyway.
            FotoPerfil.NomeSeVazio("  élida");
            FotoPerfil.NomeSeVazio("Bruno");
            Assert.Contains("Text='É'", FotoPerfil.Xaml(48, "#f", "#b", true));
            Assert.Equal(capacete, FotoPerfil.Xaml(48, "#f", "#b", false));
            FotoPerfil.Limpar();
        }

        [Fact]
        public void Foto_sem_endereco_http_apaga_a_guardada()
        {
            FotoPerfil.Limpar();
            string foto = Path.Combine(Pastas.Dados, "foto-perfil.png");
            File.WriteAllBytes(foto, new byte[] { 1 });
            int avisos = 0;
            Action contar = () => avisos++;
            FotoPerfil.Mudou += contar;
            // An address that is not http deletes the stored PNG and raises Mudou exactly once.
            try { FotoPerfil.Atualizar("Ana", null, "wix:image://v1/ab/x.jpg"); }
            finally { FotoPerfil.Mudou -= contar; }
            Assert.False(File.Exists(foto));
            Assert.Equal(1, avisos);
            FotoPerfil.Limpar();
        }

        [Fact]
        public void Foto_e_recortada_no_centro_em_128()
        {
            var ms = new MemoryStream();
            // A 300×200 red image with a 200×200 lime square centered horizontally. A centered
            // square crop keeps only lime, so every sampled pixel across the middle row must be
            // lime.
            using (var b = new Bitmap(300, 200))
            using (var g = Graphics.FromImage(b)) { g.Clear(Color.Red); g.FillRectangle(Brushes.Lime, 50, 0, 200, 200); b.Save(ms, ImageFormat.Png); }
            using (var r = new Bitmap(new MemoryStream(FotoPerfil.Quadrado128(ms.ToArray()))))
            {
                Assert.Equal(new Size(128, 128), r.Size);
                foreach (int x in new[] { 1, 64, 126 })
                    Assert.True(r.GetPixel(x, 64).R < 16 && r.GetPixel(x, 64).G > 240, "x=" + x);
            }
            // Reduzida rewrites a static media URL to a 128×128 centered fill that keeps the media
            // id, and returns other hosts unchanged.
            Assert.Equal("https://static.wixstatic.com/media/ab.jpg/v1/fill/w_128,h_128,al_c,q_85/foto.jpg",
                FotoPerfil.Reduzida("https://static.wixstatic.com/media/ab.jpg/v1/fill/w_900,h_600/x.jpg"));
            Assert.Equal("https://outro.example/a.jpg", FotoPerfil.Reduzida("https://outro.example/a.jpg"));
        }
    }
}
