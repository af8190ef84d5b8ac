// Atualização automática do plugin (v1.0.23): o próprio acoplado consulta a
// versão publicada, baixa o pacote ASSINADO e SEMPRE confere antes de
// instalar — sha256 do pacote + assinatura RSA. A instalação acontece ao
// FECHAR o CorelDRAW (uma .cdrplugin em execução não pode ser substituída
// e um add-in carregado não é atualizável): o acoplado avisa, espera o
// processo fechar e troca a pasta.
namespace BriveVo {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    /// <summary>
    /// Static coordinator for the update cycle: it schedules checks, stages verified packages and
    /// launches the install script. All state lives in static fields, so Iniciar must run once on
    /// the UI thread before anything else.
    /// </summary>
    internal static class Atualizacao {
        static bool iniciado;
        static Task verificando;
        static Dispatcher disp;

        // Testes: como consultar o manifesto e que versão de fato roda.
        internal static Func<string> Manifesto =
            () => Licenca.SiteLicenca.TrimEnd('/') + "/api/plugin/versao";
        /// <summary>
        /// LerResultado only reports an install as done when the script's version equals this
        /// value, so it must match the version actually shipped in this build.
        /// </summary>
        internal static Func<string> VersaoAtual = () => "1.0.23";
        /// <summary>
        /// Public key modulus pinned in the DLL. Only packages signed with the matching private key
        /// pass, and changing it rejects every package signed with the old key.
        /// </summary>
        const string ModuloAtualizacao = "0v7w+GIuXboB4D04qPRr0K4hUQ+PDOzhWHWYrDNXwbQEQToM+5QThsB+uqDPW3fO+yiF7h33sYI7LAMkf105autQx58S/5lW+AjlgpWMTPo0SDfk7NUmKQCHCJf6VUKOslpc6TVfKC3GC3w7nmQZfoRJywkHZF5G3JmcxT1AhmTE3pZEsviLJ6LW9kq0HIFYgdcMBM+TN0icXUR6qP/Hkp6O85OPlB6hQPLRLK8Ryyz8zbTgsNfJbN/w0hyJmtb4vl9gHnsFELd+8M9edL6ItBbZz5j75i9lmoKcmr4AwRBuFUkSVc9oDsOraj9R7N41Hh54oRfwwfRDZ1pE8EmNItmo+ZiHwn6N/4tCRb6bnkX91n6scpCuY8yC6yqAk4F8kGy/0GanXlJ8uVGP8Y7BKFzT9+QVSzN9BpgsVczu+tatD2Y2dUXFfstJlKV/thIJpzkMPKcT1dt8p9DmZdE4mGA28CCj/GvxUahjZNodhlMtqmvQVOrSdcWkL3eEamrB";
        const string ExpoenteAtualizacao = "AQAB";

        internal sealed class Pacote {
            public string Versao;
            public List<string> Novidades = new List<string>();
        }
        // Nova versão pronta: o CorelDRAW entrega ao fechar. Instalada:
        // recado "acabou de atualizar" (na barra). Falhou: motivo do fim.
        public static Pacote Pronta { get; private set; }
        public static Pacote Instalada { get; private set; }
        public static string Falhou { get; private set; }
        public static event Action Mudou;

        static string Pasta {
            // The folder is created on every access, so callers never find it missing.
            get { string p = Path.Combine(Pastas.Dados, "atualizacao"); Directory.CreateDirectory(p); return p; }
        }
        static string ArqPronta { get { return Path.Combine(Pasta, "pronta.json"); } }
        static string ArqResultado { get { return Path.Combine(Pasta, "resultado.json"); } }

        // Cada versão num diretório próprio (vX): o script roda a partir
        // do seu próprio diretório (que é apagado).
        static string DirPronta(string v) {
            return Path.Combine(Pasta, "v" + Limpo(v));
        }
        // Versão tal como veio do manifesto, usada só em nomes/parâmetros
        // de arquivo: só letras, números, "." e "-".
        static string Limpo(string v) {
            // Path separators are dropped, so a manifest version cannot reach outside Pasta. For
            // example, "1.2/../3" becomes "1.2..3", and null becomes "".
            return new string((v ?? "").Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '-').ToArray());
        }

        public static void Iniciar() {
            if (iniciado) return;
            iniciado = true;
            // Captures the dispatcher so that work finishing on the thread pool can raise Mudou
            // and launch the script on this thread.
            disp = Dispatcher.CurrentDispatcher;
            // Recado da instalação feita ao fechar o CorelDRAw (feita
            // pelo script, depois de o acoplado se encerrar). Tem que
            // ser lido ANTES de qualquer entrega pendente, que também é
            // avisada ao fechar.
            try { LerResultado(); } catch (Exception e) { Log.Erro("atualizacao: resultado", e); }
            // Each read is isolated, so a corrupt file cannot block the other read or the timer.
            try { LerPronta(); } catch (Exception e) { Log.Erro("atualizacao: pronta", e); }
            // A package staged in an earlier session that is still newer gets a fresh waiting
            // script in this session.
            if (Pronta != null) EsperarFechar();
            // A barra só passa a exibir o recado na primeira medida
            // DEPOIS de iniciar: dispara o aviso de "instalada" agora.
            if (Mudou != null) Mudou();
            // Primeira conferência cedo, depois de 6 horas em 6 horas.
            DispatcherTimer t = new DispatcherTimer {
                Interval = TimeSpan.FromSeconds(25)
            };
            // The first tick comes 25 s after start, then every 6 h. The task is not awaited,
            // because VerificarAsync logs its own errors.
            t.Tick += (o, e) => { t.Interval = TimeSpan.FromHours(6); VerificarAsync(); };
            t.Start();
        }

        // Dispensa os recados "instalada"/"atualizado"/erro do
        // atualizador (por X da barra). Só mexe na exibição — os leitores
        // continuam intactos e o resultado do .ps1 já foi consumido no
        // Iniciar.
        public static void Dispensar() {
            // Pronta is left untouched, so a staged install still happens on close.
            Instalada = null;
            Falhou = null;
            if (Mudou != null) Mudou();
        }

        // Testes: número da versão em ordem.
        internal static int[] Partes(string v) {
            // The suffix after "-" and trailing non-digits are dropped, and missing parts become
            // 0. For example, "1.0.23-beta" gives [1,0,23,0], "2.x" gives [2,0,0,0], and null
            // gives [0,0,0,0].
            string[] p = (v ?? "").Split('-')[0].Split('.');
            int[] r = new int[4];
            for (int i = 0; i < r.Length && i < p.Length; i++) {
                int n; int.TryParse(new string(p[i].TakeWhile(char.IsDigit).ToArray()), out n); r[i] = n;
            }
            return r;
        }
        internal static bool MaisNova(string a, string b) {
            int[] x = Partes(a), y = Partes(b);
            // Compares numerically and strictly, so "1.0.23" is newer than "1.0.3", while equal
            // versions, or ones differing only in suffix, give false.
            for (int i = 0; i < x.Length; i++) { if (x[i] != y[i]) return x[i] > y[i]; }
            return false;
        }
        // Comparação das partes numéricas (x.y.z.w), não do texto.
        internal static bool Igual(string a, string b) {
            return !MaisNova(a, b) && !MaisNova(b, a);
        }
        // Testes: o rito de conferência de um pacote recebido — sha256 =
        // impressão do manifesto + assinatura do pacote conferida dentro
        // do acoplado (chave pública presa na DLL).
        internal static bool PacoteValido(byte[] zip, string sha256Hex, string assinaturaB64u) {
            // Any exception, such as bad Base64 or a corrupt key, counts as invalid instead of
            // propagating.
            try {
                using (SHA256 sha = SHA256.Create()) {
                    string got = BitConverter.ToString(sha.ComputeHash(zip)).Replace("-", "").ToLowerInvariant();
                    // The manifest hash is trimmed and lowercased, so case and surrounding spaces
                    // don't matter. Both the hash and the signature must pass.
                    if (!string.Equals(got, (sha256Hex ?? "").Trim().ToLowerInvariant(), StringComparison.Ordinal)) {
                        Log.Info("atualizacao: sha256 não confere");
                        return false;
                    }
                }
                if (!AssinaturaValida(zip, assinaturaB64u)) { Log.Info("atualizacao: assinatura inválida"); return false; }
                return true;
            } catch (Exception e) { Log.Erro("atualizacao: conferir", e); return false; }
        }
        internal static bool AssinaturaValida(byte[] dados, string assinaturaB64u) {
            if (string.IsNullOrEmpty(assinaturaB64u)) return false;
            // Converts Base64url to standard Base64 and restores padding. For example, a length of
            // 342 (remainder 2) gets "==". A remainder of 1 throws, which the caller treats as
            // invalid.
            string b64 = assinaturaB64u.Trim().Replace('-', '+').Replace('_', '/');
            switch (b64.Length % 4) { case 2: b64 += "=="; break; case 3: b64 += "="; break; }
            // Chave pública (módulo e expoente em Base64):
            using (RSACryptoServiceProvider rs = new RSACryptoServiceProvider()) {
                rs.ImportParameters(new RSAParameters { Modulus = Convert.FromBase64String(ModuloAtualizacao), Exponent = Convert.FromBase64String(ExpoenteAtualizacao) });
                // The signature covers the raw package bytes, hashed with SHA-256 and using PKCS#1
                // v1.5 padding.
                return rs.VerifyData(dados, CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(b64));
            }
        }

        public static Task VerificarAsync() {
            // Concurrent callers share the running check instead of starting a second download.
            if (verificando != null && !verificando.IsCompleted) return verificando;
            return verificando = Task.Run(() => {
                try { Verificar(); } catch (Exception e) { Log.Erro("atualizacao", e); }
            });
        }

        static void Verificar() {
            // Adds TLS 1.2 without removing protocols already enabled. This setting is
            // process-wide.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            string texto;
            using (WebClient wc = new WebClient()) {
                wc.Encoding = System.Text.Encoding.UTF8;
                wc.Headers[HttpRequestHeader.CacheControl] = "no-cache";
                texto = wc.DownloadString(Manifesto());
            }
            Dictionary<string, object> m = Json.Ler(texto);
            string versao = Json.Texto(m, "versao"), url = Json.Texto(m, "url");
            // A manifest without a version or URL means no update, silently.
            if (string.IsNullOrEmpty(versao) || string.IsNullOrEmpty(url)) return;
            if (!MaisNova(versao, VersaoAtual())) { Log.Info("atualizacao: em dia (" + VersaoAtual() + ")"); return; }
            // Já baixada e pronta: nada a fazer.
            if (Pronta != null && Igual(Pronta.Versao, versao)) return;
            if (!url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) { Log.Info("atualizacao: endereço sem https recusado"); return; }

            Log.Info("atualizacao: baixando " + versao);
            byte[] zip;
            using (WebClient wc = new WebClient()) zip = wc.DownloadData(url);
            // A rejected package leaves everything already staged as it was.
            if (!PacoteValido(zip, Json.Texto(m, "sha256"), Json.Texto(m, "assinatura"))) return;
            List<string> nov = new List<string>();
            foreach (object o in Json.Lista(m, "novidades")) if (o != null) nov.Add(Convert.ToString(o));
            Preparar(zip, versao, nov);
            // Avisa o CorelDRAw na hora e guarda o processo até ele fechar.
            if (disp != null) disp.BeginInvoke((Action)(() => { if (Mudou != null) Mudou(); EsperarFechar(); }));
        }

        // Extrai o pacote (com conferência contra caminho maligno) e
        // confere que está completo; os diretórios de outras versões são
        // apagados.
        internal static void Preparar(byte[] zip, string versao, List<string> novidades) {
            string pasta = DirPronta(versao);
            // Clears leftovers of an earlier partial extraction of the same version.
            if (Directory.Exists(pasta)) Directory.Delete(pasta, true);
            Directory.CreateDirectory(pasta);
            using (MemoryStream ms = new MemoryStream(zip))
            using (ZipArchive zr = new ZipArchive(ms, ZipArchiveMode.Read)) {
                foreach (ZipArchiveEntry e in zr.Entries) {
                    // Entries with an empty Name are folders. Folders are created from file paths
                    // instead.
                    if (string.IsNullOrEmpty(e.Name)) continue;
                    string dest = Path.GetFullPath(Path.Combine(pasta, e.FullName));
                    // Every entry must resolve strictly inside pasta. The trailing separator stops
                    // a sibling such as "v1.2x" from matching "v1.2". A violation throws and
                    // leaves Pronta unchanged.
                    if (!dest.StartsWith(Path.GetFullPath(pasta) + Path.DirectorySeparatorChar)) throw new InvalidDataException("caminho inválido no pacote");
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    using (Stream es = e.Open(), fs = File.Create(dest)) es.CopyTo(fs);
                }
            }
            // The script needs both files. Without them the package is never recorded as ready.
            if (!File.Exists(Path.Combine(pasta, "BriveVo.dll")) || !File.Exists(Path.Combine(pasta, "atualizar.ps1"))) {
                throw new InvalidDataException("pacote incompleto");
            }
            // Faxina: qualquer outro diretório de versão fica de fora.
            foreach (string d in Directory.GetDirectories(Pasta, "v*")) {
                if (!string.Equals(d, pasta, StringComparison.OrdinalIgnoreCase)) {
                    // A locked or undeletable folder is skipped. The next cleanup tries again.
                    try { Directory.Delete(d, true); } catch { }
                }
            }
            // pronta.json is written only after extraction and checks succeed, so it always names
            // a complete folder.
            File.WriteAllText(ArqPronta, Json.Escrever(new Dictionary<string, object> {
                { "versao", versao }, { "pasta", pasta }, { "novidades", novidades } }), System.Text.Encoding.UTF8);
            Pronta = new Pacote { Versao = versao, Novidades = novidades };
            Log.Info("atualizacao: " + versao + " pronta para instalar ao fechar o CorelDRAW");
        }

        // Entrega pendente de uma execução anterior (sobreviveu ao
        // reinício do Corel).
        static void LerPronta() {
            Pronta = null;
            if (!File.Exists(ArqPronta)) return;
            Dictionary<string, object> m = Json.Ler(File.ReadAllText(ArqPronta, System.Text.Encoding.UTF8));
            string v = Json.Texto(m, "versao"), pasta = Json.Texto(m, "pasta");
            // Velha (já chegou outra pelo editor) ou sumida: descarta.
            if (string.IsNullOrEmpty(v) || !MaisNova(v, VersaoAtual()) || string.IsNullOrEmpty(pasta) || !Directory.Exists(pasta)) {
                try { File.Delete(ArqPronta); } catch { }
                return;
            }
            Pacote p = new Pacote { Versao = v };
            foreach (object o in Json.Lista(m, "novidades")) if (o != null) p.Novidades.Add(Convert.ToString(o));
            Pronta = p;
        }

        // Recado do script de instalação: deu certo (versão nova no
        // disco) ou falhou. Sempre apagada ao ser lida.
        static void LerResultado() {
            if (!File.Exists(ArqResultado)) return;
            Dictionary<string, object> m = Json.Ler(File.ReadAllText(ArqResultado, System.Text.Encoding.UTF8));
            // The result is deleted once parsed, so it is reported at most once.
            try { File.Delete(ArqResultado); } catch { }
            // Accepts either capitalization of the boolean.
            bool ok = Json.Texto(m, "ok") == "True" || Json.Texto(m, "ok") == "true";
            string v = Json.Texto(m, "versao");
            // Success counts only if the script installed the version now running. A success for
            // any other version sets neither Instalada nor Falhou.
            if (ok && Igual(v, VersaoAtual())) {
                // O recado de "instalada" mostra as novidades da atualização.
                Pacote p = new Pacote { Versao = v };
                // The release notes come from pronta.json, which must be read before it is deleted
                // below. A failed read leaves the list empty.
                try { foreach (object o in Json.Lista(Json.Ler(File.ReadAllText(ArqPronta, System.Text.Encoding.UTF8)), "novidades")) if (o != null) p.Novidades.Add(Convert.ToString(o)); } catch { }
                Instalada = p;
                try { File.Delete(ArqPronta); } catch { }
                foreach (string d in Directory.GetDirectories(Pasta, "v*")) { try { Directory.Delete(d, true); } catch { } }
                Log.Info("atualizacao: instalada " + v);
            } else if (!ok) { Falhou = Json.Texto(m, "motivo") ?? "erro"; Log.Info("atualizacao: falhou (" + Falhou + ")"); }
        }

        // Lança o PowerShell desanexado: ele espera o CorelDRAW (pai) fechar
        // e troca a pasta do plugin.
        static void EsperarFechar() {
            try {
                if (Pronta == null) return;
                string pasta = DirPronta(Pronta.Versao), ps = Path.Combine(pasta, "atualizar.ps1");
                if (!File.Exists(ps)) return;
                string addon = Ui.PastaAddon;
                // The version is passed cleaned by Limpo, so it cannot break the quoting.
                string args = "-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -File \"" + ps + "\"" +
                              " -Origem \"" + pasta + "\"" +
                              " -Addon \"" + addon + "\"" +
                              " -Resultado \"" + ArqResultado + "\"" +
                              " -Versao \"" + Limpo(Pronta.Versao) + "\"";
                // The process is not waited on, so the script outlives the host application.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("powershell.exe", args) {
                    UseShellExecute = false, CreateNoWindow = true, WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                });
                Log.Info("atualizacao: esperando o CorelDRAW fechar para instalar " + Pronta.Versao);
            } catch (Exception e) { Log.Erro("atualizacao: esperar", e); }
        }
    }
}
