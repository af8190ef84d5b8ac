/*
 * Tests the license gate and the update installer. License state is held in private static fields
 * of Licenca, which Zerar overwrites through reflection; Agora is pinned to one instant so expiry
 * depends only on the day offsets in the data. Tokens are a base64url body and signature joined by
 * a dot, and Forjado signs one for this machine with bytes the site never issued, so each path has
 * to end locked. The update tests build zip packages in memory and check signature rejection, path
 * containment and cleanup of the update folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace BriveVo.Tests
{
    public class LicencaTests
    {
        /// <summary>
        /// A fixed UTC instant; the day offsets in the data are counted from it.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2030, 1, 10, 12, 0, 0, DateTimeKind.Utc);

        // Sem Info, a licença volta a ler o token salvo; com Info, fica como se o site a tivesse mandado.
        static void Zerar(Licenca.Info i = null)
        {
            // atual, lido and ultimaFalha are set together so the three stay consistent.
            foreach (var (k, v) in new (string, object)[] { ("atual", i), ("lido", i != null), ("ultimaFalha", null) })
                typeof(Licenca).GetField(k, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, v);
        }
        /// <summary>
        /// Base64url: standard base64 without padding, with '+' turned into '-' and '/' into '_'.
        /// </summary>
        static string B64u(byte[] b) { return Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }
        /// <summary>
        /// null stays null so the optional dates in the data can be left absent.
        /// </summary>
        static DateTime? Dia(int? d) { return d == null ? (DateTime?)null : T0.AddDays(d.Value); }

        // Token no formato do site, para esta máquina, com uma assinatura que não é a do site.
        static string Forjado()
        {
            // The body claims an active lifetime plan for this machine; the signature is 256 'A'
            // bytes.
            return B64u(Encoding.UTF8.GetBytes("{\"maquina\":\"" + Licenca.Maquina + "\",\"estado\":\"ativa\",\"plano\":\"vitalicio\",\"validoAte\":\"2099-01-01T00:00:00Z\"}"))
                + "." + B64u(Encoding.ASCII.GetBytes(new string('A', 256)));
        }

        [Fact]
        public void Sem_token_as_ferramentas_ficam_travadas()
        {
            using (new Cfg("licenca_token", null))
            {
                Zerar();
                Assert.False(Licenca.Liberado);
                Assert.Equal("Conecte-se à internet para ativar o BriveVo", Licenca.Resumo());
            }
            // Resetting after the scope makes later cases read the token again.
            Zerar();
        }

        [Fact]
        public void Token_adulterado_ou_malformado_e_recusado()
        {
            string t = Forjado(), corpo = t.Split('.')[0];
            // Null, empty, a body alone, an extra segment, a junk signature and the full forged
            // token are all rejected.
            foreach (string ruim in new[] { null, "", corpo, t + ".x", corpo + ".a", t })
                Assert.Null(Licenca.Conferir(ruim));
            using (new Cfg("licenca_token", t))
            {
                Zerar();
                Assert.False(Licenca.Liberado);
                // A saved forged token loads as Desconhecido and stays locked.
                Assert.Equal(Licenca.Estado.Desconhecido, Licenca.Atual.Estado);
            }
            Zerar();
        }

        [Theory]
        [InlineData("Ativa", "mensal", -1, null, 2, true, "Seu plano venceu")]
        [InlineData("Ativa", "mensal", 30, null, -1, true, "Seu plano venceu")]
        [InlineData("Tolerancia", "mensal", -10, -1, 2, true, "Seu plano venceu")]
        [InlineData("Teste", "teste", -1, null, 2, true, "Seu teste grátis acabou")]
        [InlineData("Ativa", "anual", 30, null, 2, false, "Este arquivo do plugin foi alterado. Reinstale a versão oficial pelo site.")]
        [InlineData("Expirada", "mensal", null, null, 2, true, "Seu plano venceu")]
        [InlineData("Expirada", null, null, null, 2, true, "Seu teste grátis acabou")]
        [InlineData("OutraMaquina", "mensal", 30, null, 2, true, "Sua licença está em uso em outro computador (PC-LOJA)")]
        [InlineData("SemLicenca", null, null, null, 2, true, "Ative uma licença para usar as ferramentas")]
        public void Licenca_vencida_alterada_ou_de_outro_pc_trava_e_diz_o_motivo(string estado, string plano, int? expira, int? tolerancia, int valido, bool integra, string resumo)
        {
            var antes = Licenca.Agora;
            // The clock is swapped, and finally restores it even when an assertion fails.
            Licenca.Agora = () => T0;
            try
            {
                // Each row fails one condition (expiry passed, ValidoAte a day behind, grace over,
                // trial ended, integrity lost, expired, another machine, or no license), and
                // Resumo names that reason.
                Zerar(new Licenca.Info
                {
                    Estado = (Licenca.Estado)Enum.Parse(typeof(Licenca.Estado), estado), Plano = plano, MaquinaAtiva = "PC-LOJA",
                    ExpiraEm = Dia(expira), ToleranciaAte = Dia(tolerancia), ValidoAte = T0.AddDays(valido), Integra = integra,
                });
                Assert.False(Licenca.Liberado);
                Assert.Equal(resumo, Licenca.Resumo());
            }
            finally { Licenca.Agora = antes; Zerar(); }
        }

        [Fact]
        public async Task Verificacao_sem_resposta_do_site_guarda_o_token_e_a_trava()
        {
            // Com login salvo a verificação passaria pelo Wix: o teste só roda sem ele.
            Assert.False(ContaFerramenta.Wix.TemSessaoSalva);
            string t = Forjado();
            int avisos = 0;
            Action contar = () => avisos++;
            // Points the site at a local port with nothing listening, so the request fails.
            Licenca.SiteLicencaTeste = "http://127.0.0.1:1";
            // Counts Mudou events to show that a failed check raises none.
            Licenca.Mudou += contar;
            try
            {
                using (new Cfg("licenca_token", t))
                {
                    Zerar();
                    Licenca.Info i = await Licenca.VerificarAsync();
                    Assert.Equal(Licenca.Estado.Desconhecido, i.Estado);
                    Assert.Equal("Não foi possível verificar a licença. Confira a internet.", i.Mensagem);
                    Assert.False(Licenca.Liberado);
                    // The token stays saved after the failed check.
                    Assert.Equal(t, Config.Ler("licenca_token"));
                    // AtivarAsync throws an AvisoException carrying the same message.
                    Assert.Equal(i.Mensagem, (await Assert.ThrowsAsync<AvisoException>(() => Licenca.AtivarAsync())).Message);
                    Assert.Equal(0, avisos);
                    // The plans link uses the test site with the origin, the escaped machine id
                    // and a version parameter.
                    Assert.StartsWith("http://127.0.0.1:1/brivevo/planos?origem=plugin&maquina=" + Uri.EscapeDataString(Licenca.Maquina) + "&v=", Licenca.UrlPlanos);
                }
            }
            finally { Licenca.Mudou -= contar; Licenca.SiteLicencaTeste = null; Zerar(); }
        }

        // ---- atualização ----

        [Theory]
        [InlineData("1.0.23", "1.0.3", true, false)]
        [InlineData("1.0.23-beta", "1.0.23", false, true)]
        [InlineData("2.x", "1.9.9", true, false)]
        [InlineData(null, "0.0.0.1", false, false)]
        public void Versao_compara_numeros_e_nao_texto(string a, string b, bool maisNova, bool igual)
        {
            // Versions compare segment by segment as numbers: 23 beats 3, a "-beta" suffix still
            // counts as equal, "2.x" is newer than 1.9.9, and null is neither.
            Assert.Equal(maisNova, Atualizacao.MaisNova(a, b));
            Assert.Equal(igual, Atualizacao.Igual(a, b));
        }

        // ZipArchive por reflexão: o projeto de testes não referencia System.IO.Compression.
        static byte[] Zip(params string[] nomes)
        {
            // Loads ZipArchive by its assembly-qualified name; mode 1 is Create, and leaveOpen
            // true keeps ms usable.
            Type tipo = Type.GetType("System.IO.Compression.ZipArchive, System.IO.Compression, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
            using (var ms = new MemoryStream())
            {
                using (dynamic z = Activator.CreateInstance(tipo, ms, Enum.ToObject(tipo.Assembly.GetType("System.IO.Compression.ZipArchiveMode"), 1), true))
                    foreach (string n in nomes)
                        using (Stream s = z.CreateEntry(n).Open()) { byte[] b = Encoding.UTF8.GetBytes(n); s.Write(b, 0, b.Length); }
                // The archive is disposed first, which writes its central directory into ms.
                return ms.ToArray();
            }
        }

        [Fact]
        public void Pacote_sem_a_assinatura_do_site_e_recusado()
        {
            byte[] zip = Zip("BriveVo.dll", "atualizar.ps1");
            string sha;
            // The uppercase hex SHA-256 matches the zip, so only the signature can fail.
            using (var h = SHA256.Create()) sha = BitConverter.ToString(h.ComputeHash(zip)).Replace("-", "");
            // 384 'A' bytes as the signature are rejected, and so is the too-short "a".
            Assert.False(Atualizacao.PacoteValido(zip, sha, B64u(Encoding.ASCII.GetBytes(new string('A', 384)))));
            Assert.False(Atualizacao.PacoteValido(zip, sha, "a"));
        }

        static string PastaAtual { get { return Path.Combine(Pastas.Dados, "atualizacao"); } }
        static void Limpar(params string[] nomes)
        {
            // Pronta is cleared before the files.
            typeof(Atualizacao).GetProperty("Pronta").SetValue(null, null);
            foreach (string n in nomes.Concat(new[] { "pronta.json", "" }).Select(n => Path.Combine(PastaAtual, n)))
                if (File.Exists(n)) File.Delete(n); else if (Directory.Exists(n)) try { Directory.Delete(n, n != PastaAtual); } catch (IOException) { }
        }

        [Theory]
        [InlineData("../fora.txt", "fora.txt")]
        [InlineData("../v9.9.9-tx/BriveVo.dll", "v9.9.9-tx/BriveVo.dll")]
        public void Pacote_com_caminho_para_fora_da_pasta_e_recusado(string entrada, string fora)
        {
            using (new Guarda("atualizacao/pronta.json"))
            {
                try
                {
                    // An entry that climbs out with ../ throws InvalidDataException; the second
                    // row aims at v9.9.9-tx, whose name begins with the real folder v9.9.9-t, so a
                    // check on the text prefix alone would accept it.
                    Assert.Throws<InvalidDataException>(() => Atualizacao.Preparar(Zip("BriveVo.dll", "atualizar.ps1", entrada), "9.9.9-t", new List<string>()));
                    Assert.False(File.Exists(Path.Combine(PastaAtual, fora)));
                    Assert.False(File.Exists(Path.Combine(PastaAtual, "pronta.json")));
                    // No file escaped, no marker was written, and no update is pending.
                    Assert.Null(Atualizacao.Pronta);
                }
                finally { Limpar("v9.9.9-t", "v9.9.9-tx", "fora.txt"); }
            }
        }

        [Fact]
        public void Pacote_completo_fica_pronto_e_as_outras_versoes_saem()
        {
            using (new Guarda("atualizacao/pronta.json"))
            {
                try
                {
                    // A package without atualizar.ps1 is rejected.
                    Assert.Throws<InvalidDataException>(() => Atualizacao.Preparar(Zip("BriveVo.dll"), "9.9.8", new List<string>()));
                    Assert.False(File.Exists(Path.Combine(PastaAtual, "pronta.json")));

                    Atualizacao.Preparar(Zip("BriveVo.dll", "atualizar.ps1", "fontes/a.ttf"), "/../9.9.9", new List<string> { "novo" });
                    // The version "/../9.9.9" becomes the folder "v..9.9.9": its slashes are
                    // dropped, so the version cannot leave the update folder.
                    string v = Path.Combine(PastaAtual, "v..9.9.9");
                    Assert.True(File.Exists(Path.Combine(v, "fontes", "a.ttf")));
                    // No v9.9.8 folder remains from the failed attempt.
                    Assert.False(Directory.Exists(Path.Combine(PastaAtual, "v9.9.8")));
                    var pronta = Json.Ler(File.ReadAllText(Path.Combine(PastaAtual, "pronta.json")));
                    Assert.Equal(v, Json.Texto(pronta, "pasta"));
                    // pronta.json records the folder, while Pronta keeps the version string
                    // exactly as given.
                    Assert.Equal("/../9.9.9", Atualizacao.Pronta.Versao);
                }
                finally { Limpar("v9.9.8", "v..9.9.9"); }
            }
        }
    }
}
