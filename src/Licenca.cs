/*
 * Keeps the account's licence state, which is a token "payload.signature" issued by the site and
 * checked here against an embedded RSA public key and this machine's identifier. Atual lazily
 * checks the token stored in Config on its first read. VerificarAsync and AtivarAsync post the
 * machine details to the site, check the returned token with Conferir, store it with its issue
 * time and pass Mudou to Ui.NaTela. Liberado and Resumo turn the current Info into an
 * allow-or-deny answer and a status text. Agora, LerMaquina and SiteLicencaTeste can be replaced
 * to control the clock, the machine and the site.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace BriveVo
{
    // Licença da conta. O site assina; esta máquina só confere a assinatura e mostra o recado.
    internal static class Licenca
    {
        // Parte pública da chave com que o site assina a licença.
        const string Modulo = "9CbIvugFVE0NqebWshxmbcdS5FUuh0Su2bBxmnpsa5zH/v4mjwexZHIqB2+samxqlIqCHYnq7kfRokR+Kd2kfVNLxYQok0zgPw9xKde4tq2CcyGuJgHxXWlY2NnskyEaCdv7hwWV93dHHCsvE2xDfzgamSneH3gU90EyTeh3WBLBztCnp0MY+XMKMTF+8KlShyEsKfvgcylbSFaRs91TLb8Ic3sxkEjklrLqZrMaxs6VBJzfKDJKnMZ0ePEY9eBWmThG/K48PkAlheUtcAMu+jhtlWZWJyXiRGGjSJmIUUtXk0ixiyHByP9OP7HNz9UQ5QNiE72o3/L8WEzRcSoyqw==";
        /// <summary>
        /// Public exponent in base64; Conferir imports it together with Modulo.
        /// </summary>
        const string Expoente = "AQAB";

        // Endereço do site da licença; o teste pode trocá-lo.
        internal static string SiteLicencaTeste;
        internal static string SiteLicenca
        {
            // A null test value falls back to the default site.
            get { return SiteLicencaTeste ?? WixConta.SitePadrao; }
            set { SiteLicencaTeste = value; }
        }
        /// <summary>
        /// Every time check here goes through this delegate, so replacing it moves the clock for
        /// Liberado, Resumo and Conferir.
        /// </summary>
        internal static Func<DateTime> Agora = () => DateTime.UtcNow;

        public sealed class Info
        {
            public Estado Estado;
            public string Plano;
            public DateTime? ExpiraEm, ToleranciaAte;
            public DateTime ValidoAte, EmitidoEm;
            public string Maquina, MaquinaAtiva, Mensagem;
            public List<Dictionary<string, object>> Planos = new List<Dictionary<string, object>>();
            /// <summary>
            /// Starts true; Conferir clears it only when the payload says "false".
            /// </summary>
            public bool Integra = true;

            /// <summary>
            /// Only these three states can grant access; Liberado adds the date checks on top of
            /// them.
            /// </summary>
            public bool Libera { get { return Estado == Estado.Teste || Estado == Estado.Ativa || Estado == Estado.Tolerancia; } }

            public int? DiasRestantes(DateTime agoraUtc)
            {
                // The grace end takes precedence over the expiry. Example: an end 2.3 days away
                // gives 3, an end already past gives 0 and no end date gives null.
                DateTime? fim = ToleranciaAte ?? ExpiraEm;
                return fim == null ? (int?)null : Math.Max(0, (int)Math.Ceiling((fim.Value - agoraUtc).TotalDays));
            }
        }

        public enum Estado { Desconhecido, Teste, Ativa, Tolerancia, Expirada, SemLicenca, OutraMaquina }

        // Calcula a identificação da máquina uma vez por processo. O teste pode trocar a leitura.
        static string maquina;
        internal static Func<string> LerMaquina = CalcularMaquina;
        public static string Maquina
        {
            // Computed on first read and cached; replacing LerMaquina after that does not change
            // the cached value.
            get { return maquina ?? (maquina = LerMaquina()); }
        }
        public static string NomeMaquina
        {
            get { try { return Environment.MachineName; } catch { return "PC"; } }
        }
        // MachineGuid e série do disco do sistema, resumidos num código de 16 caracteres.
        static string CalcularMaquina()
        {
            // Each source is read in its own try, so one failure still leaves the other source;
            // failures are only logged.
            string guid = "", serie = "";
            try
            {
                using (var baseReg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = baseReg.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    guid = key?.GetValue("MachineGuid") as string ?? "";
            }
            catch (Exception e) { Log.Info("licença: MachineGuid: " + e.Message); }
            try
            {
                string raiz = System.IO.Path.GetPathRoot(Environment.SystemDirectory);
                uint s, c, f; var nome = new StringBuilder(261); var fs = new StringBuilder(261);
                // The volume serial of the system drive's root is kept as eight uppercase hex
                // digits.
                if (GetVolumeInformation(raiz, nome, 261, out s, out c, out f, fs, 261))
                    serie = s.ToString("X8");
            }
            catch (Exception e) { Log.Info("licença: série do disco: " + e.Message); }
            // When neither source is available, the machine and user names are hashed instead.
            if (guid.Length == 0 && serie.Length == 0) guid = Environment.MachineName + "|" + Environment.UserName;
            using (SHA256 h = SHA256.Create())
            {
                // The GUID is lowercased so its letter case does not change the hash.
                byte[] d = h.ComputeHash(Encoding.UTF8.GetBytes("brivevo|" + guid.ToLowerInvariant() + "|" + serie));
                const string alfabeto = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
                var sb = new StringBuilder();
                for (int i = 0; i < 16; i++)
                {
                    // The alphabet has 32 symbols, so byte % 32 picks evenly. The result is 16
                    // symbols in groups of four, such as ABCD-EFGH-JKLM-NPQR, which is 19
                    // characters with the hyphens.
                    sb.Append(alfabeto[d[i] % alfabeto.Length]);
                    if (i % 4 == 3 && i < 15) sb.Append('-');
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Win32 call used only for the volume serial; the name and file-system buffers are filled
        /// but not read.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        static extern bool GetVolumeInformation(string raiz, StringBuilder nome, int tamNome,
            out uint serie, out uint maxComp, out uint flags, StringBuilder fs, int tamFs);

        static Info atual;
        /// <summary>
        /// Set once the stored token has been checked, so Atual does not re-read Config; Chamar and
        /// Esquecer set it too.
        /// </summary>
        static bool lido;
        /// <summary>
        /// Text of the last failed check or clock problem, shown by Atual when there is no valid
        /// Info.
        /// </summary>
        static string ultimaFalha;

        public static event Action Mudou;

        // Último valor conferido.
        public static Info Atual
        {
            get
            {
                // The first read checks the token saved by an earlier run; a missing or invalid
                // token leaves atual null.
                if (!lido) { lido = true; atual = Conferir(Config.Ler("licenca_token", "")); }
                // The placeholder is built on each read and never stored.
                return atual ?? new Info { Estado = Estado.Desconhecido, Mensagem = ultimaFalha };
            }
        }

        // O que decide o que a ferramenta libera. Integra false (o arquivo dela foi alterado)
        // fecha mesmo o token válido.
        public static bool Liberado
        {
            get
            {
                Info i = Atual;
                if (!i.Libera || !i.Integra) return false;
                DateTime agora = Agora();
                // ValidoAte caps offline use. Once it has passed, access stops even if the plan
                // ends later, until a new token arrives.
                if (agora > i.ValidoAte) return false; // token velho demais para confiar
                DateTime? fim = i.ToleranciaAte ?? i.ExpiraEm;
                // With no end date, ValidoAte is the only time limit.
                return fim == null || agora <= fim.Value;
            }
        }

        public static string Resumo()
        {
            Info i = Atual;
            DateTime agora = Agora();
            int? dias = i.DiasRestantes(agora);
            // Integrity is checked before the state, so an altered file overrides every other
            // message.
            if (!i.Integra) return "Este arquivo do plugin foi alterado. Reinstale a versão oficial pelo site.";
            switch (i.Estado)
            {
                case Estado.Teste:
                    return Liberado ? "Teste grátis · " + Dias(dias) : "Seu teste grátis acabou";
                case Estado.Ativa:
                    if (i.Plano == "vitalicio") return "Licença Vitalícia";
                    return !Liberado ? "Seu plano venceu" : "Plano " + NomePlano(i.Plano) + " · renova em " + Data(i.ExpiraEm);
                case Estado.Tolerancia:
                    return !Liberado ? "Seu plano venceu" : "Pagamento pendente · acesso até " + Data(i.ToleranciaAte);
                case Estado.Expirada:
                    // A null plan counts as a trial.
                    return i.Plano == "teste" || i.Plano == null ? "Seu teste grátis acabou" : "Seu plano venceu";
                case Estado.OutraMaquina:
                    return "Sua licença está em uso em outro computador" + (string.IsNullOrEmpty(i.MaquinaAtiva) ? "" : " (" + i.MaquinaAtiva + ")");
                case Estado.SemLicenca:
                    return "Ative uma licença para usar as ferramentas";
                default:
                    // Desconhecido and any other state show the last failure text when there is
                    // one.
                    return i.Mensagem ?? "Conecte-se à internet para ativar o BriveVo";
            }
        }

        public static string NomePlano(string p)
        {
            switch (p) { case "mensal": return "Mensal"; case "anual": return "Anual"; case "vitalicio": return "Vitalício"; case "teste": return "Teste grátis"; }
            // Unknown codes are shown as they are, and null gives an empty string.
            return p ?? "";
        }

        static string Dias(int? d) { return d == null ? "" : d == 1 ? "1 dia restante" : d + " dias restantes"; }
        /// <summary>
        /// Dates are held in UTC and shown in local time as dd/MM/yyyy.
        /// </summary>
        static string Data(DateTime? d) { return d == null ? "" : d.Value.ToLocalTime().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture); }
        public static string UrlPlanos
        {
            // Trailing slashes are trimmed so the path joins with a single slash, and the machine
            // code is escaped for the query string.
            get { return SiteLicenca.TrimEnd('/') + "/brivevo/planos?origem=plugin&maquina=" + Uri.EscapeDataString(Maquina) + "&v=" + Uri.EscapeDataString("1.0.23"); }
        }

        // Uma verificação por vez.
        static Task<Info> emAndamento;

        /// <summary>
        /// Concurrent callers share the verification already running; the finally in Chamar clears
        /// it so the next call starts a fresh one. Activation is never shared.
        /// </summary>
        public static Task<Info> VerificarAsync() { return emAndamento ?? (emAndamento = Chamar("/api/plugin/licenca", false)); }
        public static Task<Info> AtivarAsync() { return Chamar("/api/plugin/licenca/ativar", true); }

        static async Task<Info> Chamar(string rota, bool ativar)
        {
            try
            {
                ContaFerramenta.Configurar();
                string corpo = Json.Escrever(new Dictionary<string, object>
                {
                    { "maquina", Maquina }, { "nomeMaquina", NomeMaquina }, { "versao", "1.0.23" },
                    { "integridade", Integridade.Hash },
                });
                // Se o site recusar o acesso da conta (401) ou a chamada não puder usá-lo, a
                // verificação repete sem ele; a ativação não.
                Dictionary<string, object> r;
                string token;
                try { r = await ContaFerramenta.Wix.SitePostAsync(rota, corpo, System.Threading.CancellationToken.None, SiteLicenca, true); }
                catch (ErroHttp e) when (e.Status == 401 && !ativar)
                {
                    r = await ContaFerramenta.Wix.SitePostAsync(rota, corpo, System.Threading.CancellationToken.None, SiteLicenca, false);
                }
                catch (InvalidOperationException) when (!ativar)
                {
                    r = await ContaFerramenta.Wix.SitePostAsync(rota, corpo, System.Threading.CancellationToken.None, SiteLicenca, false);
                }
                // A missing "licenca" field gives null, which Conferir rejects, so the call fails
                // through the catch below.
                token = Json.Texto(r, "licenca");
                Info info = Conferir(token);
                if (info == null) throw new InvalidOperationException("O site respondeu uma licença inválida.");

                // The token is stored only after it passes Conferir. Its issue time becomes the
                // reference for the clock-rollback check.
                Config.Gravar("licenca_token", token);
                Config.Gravar("licenca_relogio", info.EmitidoEm.ToString("o"));
                string msg = Json.Texto(r, "mensagem");
                if (!string.IsNullOrEmpty(msg)) info.Mensagem = msg;

                // Setting lido keeps Atual from replacing this Info with the stored token.
                atual = info; lido = true; ultimaFalha = null;
                Log.Info("licença: " + info.Estado + " · " + (info.Plano ?? "-") + " · válida offline até " + info.ValidoAte.ToString("u"));
                Avisar();
                return info;
            }
            catch (Exception e)
            {
                // A server message carried by ErroHttp is preferred; otherwise a generic text is
                // used.
                ultimaFalha = e is ErroHttp && !string.IsNullOrEmpty(((ErroHttp)e).Mensagem)
                    ? ((ErroHttp)e).Mensagem : "Não foi possível verificar a licença. Confira a internet.";
                Log.Erro("licença " + rota, e);
                if (ativar) throw new AvisoException(ultimaFalha); // a ativação repassa o texto do erro
                // Returns the previous Info, or the placeholder carrying ultimaFalha.
                return Atual; // seguimos com o que já foi conferido antes
            }
            finally { if (!ativar) emAndamento = null; }
        }

        /// <summary>
        /// The handler is copied into a local before the null check, and then run through
        /// Ui.NaTela.
        /// </summary>
        static void Avisar() { var m = Mudou; if (m != null) Ui.NaTela("licença", m); }

        /// <summary>
        /// Clears the stored token and marks it as read, so Atual shows the Desconhecido
        /// placeholder. The stored clock value is kept.
        /// </summary>
        public static void Esquecer()
        {
            Config.Gravar("licenca_token", "");
            atual = null;
            lido = true;
            Avisar();
        }

        // Confere a assinatura do que veio do site, a máquina e a sanidade das datas. Qualquer
        // token inválido volta null.
        internal static Info Conferir(string token)
        {
            if (string.IsNullOrEmpty(token)) return null;
            string[] partes = token.Split('.');
            // A token needs exactly one dot, with the base64url payload before it and the
            // base64url signature after it.
            if (partes.Length != 2) return null;
            try
            {
                using (var assinador = new RSACryptoServiceProvider())
                {
                    assinador.ImportParameters(new RSAParameters
                    {
                        Modulus = Convert.FromBase64String(Modulo),
                        Exponent = Convert.FromBase64String(Expoente),
                    });
                    // The signature covers the ASCII text of the payload part as it stands, before
                    // decoding, and is checked with SHA-256 against the embedded public key.
                    if (!assinador.VerifyData(Encoding.ASCII.GetBytes(partes[0]), CryptoConfig.MapNameToOID("SHA256"), B64u(partes[1])))
                    {
                        Log.Info("licença: assinatura inválida");
                        return null;
                    }
                }
                Dictionary<string, object> d = Json.Ler(Encoding.UTF8.GetString(B64u(partes[0])));
                // A missing or unparseable ValidoAte becomes DateTime.MinValue, which Liberado
                // treats as already past.
                var info = new Info
                {
                    Maquina = Json.Texto(d, "maquina"),
                    Plano = Json.Texto(d, "plano"),
                    MaquinaAtiva = Json.Texto(d, "maquinaAtiva"),
                    ExpiraEm = DataJson(Json.Texto(d, "expiraEm")),
                    ToleranciaAte = DataJson(Json.Texto(d, "toleranciaAte")),
                    ValidoAte = DataJson(Json.Texto(d, "validoAte")) ?? DateTime.MinValue,
                    EmitidoEm = DataJson(Json.Texto(d, "emitidoEm")) ?? DateTime.MinValue,
                };
                string integra = Json.Texto(d, "integra");
                // Only the text "false", in any case, marks the file as altered; a missing field
                // leaves it intact.
                info.Integra = !string.Equals(integra, "false", StringComparison.OrdinalIgnoreCase);
                switch (Json.Texto(d, "estado"))
                {
                    case "teste": info.Estado = Estado.Teste; break;
                    case "ativa": info.Estado = Estado.Ativa; break;
                    case "tolerancia": info.Estado = Estado.Tolerancia; break;
                    case "expirada": info.Estado = Estado.Expirada; break;
                    case "sem-licenca": info.Estado = Estado.SemLicenca; break;
                    case "outra-maquina": info.Estado = Estado.OutraMaquina; break;
                    // Any unknown state text becomes Desconhecido.
                    default: info.Estado = Estado.Desconhecido; break;
                }
                foreach (object p in Json.Lista(d, "planos"))
                    if (p is Dictionary<string, object>) info.Planos.Add((Dictionary<string, object>)p);

                // A token issued for another machine identifier, compared ignoring case, is
                // rejected.
                if (!string.Equals(info.Maquina, Maquina, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Info("licença: emitida para outro computador");
                    return null;
                }
                DateTime relogio;
                // Rollback check. Example: with a stored clock of 12:00 and a PC time of 11:40,
                // which is before 11:50, a token issued at or before 12:00, such as the stored
                // one, is refused. A fresh token from the site with a later EmitidoEm still
                // passes.
                if (DateTime.TryParse(Config.Ler("licenca_relogio", ""), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out relogio)
                    && Agora() < relogio.AddMinutes(-10) && info.EmitidoEm <= relogio)
                {
                    ultimaFalha = "A data do computador está atrasada. Acerte o relógio e conecte-se à internet.";
                    Log.Info("licença: relógio do PC voltou");
                    return null;
                }
                // When no stored clock parsed, relogio is DateTime.MinValue, so only the 10-minute
                // test matters. This case is only logged, and the token is kept.
                if (info.EmitidoEm > Agora().AddMinutes(10) && info.EmitidoEm > relogio)
                    Log.Info("licença: relógio do PC atrás do site");
                return info;
            }
            catch (Exception e) { Log.Erro("licença: conferir", e); return null; }
        }

        static DateTime? DataJson(string s)
        {
            DateTime v;
            // Text without an offset is taken as UTC and the result is given in UTC; empty or
            // unparseable text gives null.
            return string.IsNullOrEmpty(s) ? (DateTime?)null
                : DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out v) ? v : (DateTime?)null;
        }

        static byte[] B64u(string s)
        {
            // Converts base64url to standard base64 and restores the padding, so a length of 6
            // gets "==" to reach 8. A length with remainder 1 is left as it is and fails to
            // decode, and Conferir's catch turns that into null.
            s = s.Replace('-', '+').Replace('_', '/');
            switch (s.Length % 4) { case 2: s += "=="; break; case 3: s += "="; break; }
            return Convert.FromBase64String(s);
        }
    }
}
