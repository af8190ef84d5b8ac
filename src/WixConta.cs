using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BriveVo
{
    /// <summary>
    /// Login da conta do site pelo CorelDRAW. Por padrão usa o site oficial;
    /// ClientId/Site continuam editáveis para outro ambiente.
    /// </summary>
    internal sealed class WixConta
    {
        private const string Api = "https://www.wixapis.com";

        string accessToken;
        string refreshToken;
        DateTime expira = DateTime.MinValue;

        public string ClientId { get; set; } = ClientIdPadrao;
        public string Site { get; set; } = SitePadrao;
        public int Porta { get; set; } = 53682;

        /// <summary>
        /// True = o login abre no SITE (/entrar?plugin=1) e volta ao localhost com ?code= e ?state=.
        /// </summary>
        public bool LoginPeloSite { get; set; }

        /// <summary>
        /// True = login novo: o navegador abre <c>/plugin/entrar?redirect_uri=...&amp;state=...</c> e o retorno
        /// traz <c>?code=</c> pelo GET, que o plugin troca em <c>POST /api/plugin/sessao</c>. False = caminho
        /// antigo (Wix OAuth PKCE).
        /// </summary>
        public bool LoginNovoSite { get; set; }
        public const string ClientIdPadrao = "00000000-0000-0000-0000-000000000000";
        public const string SiteDefinitivo = "https://www.loja-exemplo.example";

        /// <summary>Em produção o app é único.</summary>
        public static string SitePadrao => SiteDefinitivo;

        /// <summary>URL do site do app: domínios de produção aceitos.</summary>
        public static bool SiteAceito(string url)
        {
            try
            {
                // An empty, null or relative value makes Uri throw and returns false. Hosts are
                // compared exactly after lower-casing, so only the listed names pass.
                string h = new Uri(url).Host.ToLowerInvariant();
                return h == "www.loja-exemplo.example" || h == "loja-exemplo.example"
                       || h == "127.0.0.1" || h == "localhost";
            }
            catch { return false; }
        }

        // Sites possíveis em ordem de preferência.
        static readonly string[] Sites = new[] { SiteDefinitivo };

        static string ativo;                // o site que respondeu, já conhecido
        static Task resolvendo;

        /// <summary>
        /// Acha o site que respondeu e o deixa pronto para o resto do plugin. Em paralelo ao boot, só
        /// este domínio é consultado, com timeout curto. Sem internet, mantém o domínio e tenta de novo
        /// no próximo boot.
        /// </summary>
        public static Task ResolverSite()
        {
            // The first call's task is kept for the life of the process. Later calls, even after a
            // failure, get the same task and do not retry.
            if (resolvendo != null) return resolvendo;
            return resolvendo = Task.Run(() =>
            {
                foreach (var site in Sites)
                {
                    try
                    {
                        var r = (HttpWebRequest)WebRequest.Create(site + "/api/plugin/versao");
                        r.Timeout = 6000;
                        r.ReadWriteTimeout = 6000;
                        r.Accept = "application/json";
                        using (var resp = (HttpWebResponse)r.GetResponse())
                        using (var sr = new StreamReader(resp.GetResponseStream()))
                        {
                            var corpo = sr.ReadToEnd().Trim();
                            // Only a body that starts as a JSON object and has a "versao" field
                            // counts. An HTML page from a wrong host does not.
                            if (corpo.StartsWith("{") && corpo.Contains("\"versao\""))
                            {
                                ativo = site;
                                Config.Gravar("site_ativo", site);
                                Log.Info("site: usando " + site);
                                return;
                            }
                        }
                    }
                    catch (Exception e) { Log.Info("site: " + site + " não respondeu (" + e.Message + ")"); }
                }
                Log.Info("site: o domínio não respondeu agora; fica " + SitePadrao
                         + " (a licença guardada continua valendo)");
            });
        }
        /// <summary>
        /// The same address goes into the authorization request and the code exchange; OAuth
        /// requires the two to match. Changing Porta changes both.
        /// </summary>
        public string RedirectUri => "http://127.0.0.1:" + Porta + "/callback";

        /// <summary>Abre o navegador. Substituível em teste, para o teste não abrir uma janela real.</summary>
        internal static Action<string> AbrirNavegador = (u) =>
            Process.Start(new ProcessStartInfo(u) { UseShellExecute = true });

        static string PastaDados
        {
            get
            {
                string p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BriveVo");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        static string ArqSessao => Path.Combine(PastaDados, "sessao.bin");

        public bool TemSessaoSalva => File.Exists(ArqSessao);

        public void Sair()
        {
            // The refresh token is cleared too, so the next TokenValidoAsync cannot renew, and the
            // deleted file cannot be reread.
            accessToken = null; refreshToken = null; expira = DateTime.MinValue;
            try { if (File.Exists(ArqSessao)) File.Delete(ArqSessao); } catch { }
        }

        // TLS 1.2, sem depender do padrão do .NET 4.8 (que em Windows antigo cai em SSL3/TLS1.0).
        static WixConta()
        {
            // |= adds TLS 1.2 to the protocols already enabled instead of replacing them.
            System.Net.ServicePointManager.SecurityProtocol |=
                System.Net.SecurityProtocolType.Tls12;
        }

        // ---------------------------------------------------------------- login OAuth

        /// <summary>
        /// Abre o navegador na página de login do Wix e espera o retorno. O assistente do Wix
        /// envia de volta em http://127.0.0.1:PORTA/callback pelo fragmento (#...), por isso uma
        /// página intermediária lê o fragmento e repassa na query para o listener.
        /// </summary>
        public async Task EntrarAsync(CancellationToken ct)
        {
            // Login novo: navegador vai pro site (/plugin/entrar) e o site aponta de volta pro listener
            // com ?code= pelo GET; a sessão vem da troca do code em POST /api/plugin/sessao.
            var siteRaiz = (Site ?? "").Trim().TrimEnd('/');
            // Cancellation is rethrown. Any other failure of the new login falls through to the
            // Wix flow below.
            if (LoginNovoSite && !string.IsNullOrEmpty(siteRaiz))
            {
                try
                {
                    await EntrarPeloSiteNovoAsync(siteRaiz, ct);
                    return;
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception e)
                {
                    // Site ainda sem /plugin/entrar nem /api/plugin/sessao (404) ou API instável:
                    // cai no login de reserva do Wix (PKCE) para o plugin seguir funcionando.
                    Log.Info("login novo falhou, usando o login de reserva (Wix): " + e.Message);
                }
            }
            if (string.IsNullOrWhiteSpace(ClientId))
                throw new InvalidOperationException("Informe o Client ID do app OAuth (Headless Settings do site).");

            // 32 random bytes give a 43-character Base64url verifier, within the 43 to 128
            // characters PKCE allows. The challenge is the SHA-256 of those ASCII characters, also
            // 43 characters.
            var verifier = Base64Url(RandomBytes(32));
            var challenge = Base64Url(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(verifier)));
            // 16 bytes become 22 characters once the "==" padding is trimmed.
            var state = Base64Url(RandomBytes(16));

            string url;
            string siteLogin = (Site ?? "").Trim().TrimEnd('/');
            if (LoginPeloSite && siteLogin.Length > 0)
            {
                // O plugin gera verifier/challenge, manda o navegador ao site (/entrar?plugin=1) e o
                // site redireciona de volta para este loopback com ?code= e ?state.
                url = siteLogin + "/entrar?" + string.Join("&",
                    "plugin=1",
                    "clientId=" + Uri.EscapeDataString(ClientId),
                    "codeChallenge=" + Uri.EscapeDataString(challenge),
                    "codeChallengeMethod=S256",
                    "state=" + Uri.EscapeDataString(state),
                    "redirectUri=" + Uri.EscapeDataString(RedirectUri),
                    "responseMode=fragment");
                Log.Info("login pelo site: " + siteLogin + "/entrar?plugin=1 (porta " + Porta + ")");
            }
            else
            {
                // Caminho atual (Wix OAuth PKCE): app anônimo do Wix Headless.
                var emissor = await TokenAsync(new Dictionary<string, object>
                {
                    { "clientId", ClientId },
                    { "grantType", "anonymous" },
                }, ct);
                var sessao = new Dictionary<string, object>
                {
                    { "auth", new Dictionary<string, object> {
                        { "authRequest", new Dictionary<string, object> {
                            { "redirectUri", RedirectUri },
                            { "clientId", ClientId },
                            { "codeChallenge", challenge },
                            { "codeChallengeMethod", "S256" },
                            { "responseMode", "fragment" },
                            { "responseType", "code" },
                            { "scope", "offline_access" },
                            { "state", state },
                        }}
                    }},
                    { "preferences", new Dictionary<string, object> {
                        { "additionalQueryParameters", new Dictionary<string, object> { { "lang", "pt" } } } } }
                };
                // The anonymous visitor token authorizes creating the redirect session. The login
                // page URL is read from redirectSession.fullUrl.
                url = Json.Texto(await EnviarAsync("POST", "/_api/redirects-api/v1/redirect-session",
                    Json.Escrever(sessao), Json.Texto(emissor, "access_token"), ct), "redirectSession.fullUrl");
                if (string.IsNullOrEmpty(url)) throw new InvalidOperationException("O Wix não devolveu a página de login.");
            }

            // The listener is bound before the browser opens, so a fast redirect never reaches a
            // closed port.
            using (var espera = new RetornoLocal(Porta))
            {
                AbrirNavegador(url);
                await espera.EsperarAsync(TimeSpan.FromMinutes(5), ct, async (q) =>
                {
                    string err;
                    if (q.TryGetValue("error", out err)) throw new InvalidOperationException("Login cancelado: " + err);
                    string authCode, stateRecebido;
                    if (!q.TryGetValue("code", out authCode) || !q.TryGetValue("state", out stateRecebido))
                        throw new InvalidOperationException("Retorno do login sem código.");
                    // The state must match the value generated for this attempt. A callback from
                    // any other login attempt is rejected before the code is exchanged.
                    if (stateRecebido != state) throw new InvalidOperationException("Retorno do login inválido (state).");

                    var tk = await TokenAsync(new Dictionary<string, object>
                    {
                        { "clientId", ClientId },
                        { "grantType", "authorization_code" },
                        { "redirectUri", RedirectUri },
                        { "code", authCode },
                        { "codeVerifier", verifier },
                    }, ct);
                    Guardar(tk);
                }, siteLogin.Length > 0 ? siteLogin + "/rastro/conectado" : null);
            }
            Log.Info("login ok");
        }

        // ---------------------------------------------------------------- login novo pelo site

        /// <summary>
        /// Login do plugin via /plugin/entrar (Wix ID no site). O navegador volta em
        /// http://127.0.0.1:&lt;porta&gt;/rastro-login com <c>?code=</c>; esse code é enviado em
        /// <c>POST /api/plugin/sessao</c> com <c>code_verifier</c> para guardar a sessão.
        /// </summary>
        private async Task EntrarPeloSiteNovoAsync(string site, CancellationToken ct)
        {
            // Site sem o endpoint novo não serve: /plugin/entrar não existe ali e só dá 404.
            if (!await SiteProntoAsync(site, ct))
                throw new InvalidOperationException("Site ainda sem o login novo (/api/plugin/sessao).");

            var verifier = Base64Url(RandomBytes(32));
            var challenge = Base64Url(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(verifier)));
            var estado = Base64Url(RandomBytes(16));
            // This flow uses a port picked by the system instead of Porta, and returnTo carries
            // that port to the site.
            var porta = PortaLivre();
            var returnTo = "http://127.0.0.1:" + porta + "/rastro-login";
            var url = site + "/plugin/entrar?" + string.Join("&",
                "redirect_uri=" + Uri.EscapeDataString(returnTo),
                "state=" + Uri.EscapeDataString(estado),
                "code_challenge=" + Uri.EscapeDataString(challenge),
                "code_challenge_method=S256");
            Log.Info("login novo: " + site + "/plugin/entrar (porta " + porta + ")");

            using (var espera = new RetornoLocal(porta))
            {
                AbrirNavegador(url);
                await espera.EsperarAsync(TimeSpan.FromMinutes(5), ct, async (q) =>
                {
                    string err;
                    if (q.TryGetValue("erro", out err) || q.TryGetValue("error", out err))
                        throw new InvalidOperationException("Login cancelado: " + err);
                    string codigo, stateRecebido;
                    if (!q.TryGetValue("code", out codigo) || !q.TryGetValue("state", out stateRecebido))
                        throw new InvalidOperationException("Retorno do login sem código.");
                    if (stateRecebido != estado) throw new InvalidOperationException("Retorno do login inválido (state).");
                    var corpo = Json.Escrever(new Dictionary<string, object>
                    {
                        { "code", codigo },
                        { "code_verifier", verifier },
                    });
                    var resp = await EnviarAsync("POST", "/api/plugin/sessao", corpo, null, ct, site);
                    GuardarSite(resp);
                }, null);
            }
            Log.Info("login novo ok");
        }

        /// <summary>
        /// O site responde o endpoint NOVO do plugin? <c>GET /api/plugin/sessao</c> sem code é um check
        /// idempotente: devolve 400 em ambiente que já tem o handler e 404 em site "feito na hora"
        /// (onde o plugin não funciona). Erro de rede/TLS devolve false para o caller cair no fallback.
        /// </summary>
        private static async Task<bool> SiteProntoAsync(string site, CancellationToken ct)
        {
            // A 404 alone means the site lacks the new endpoint. Any other HTTP status means the
            // handler exists. A network or TLS failure returns false so the Wix login is tried,
            // while cancellation still propagates.
            try
            {
                await EnviarAsync("GET", "/api/plugin/sessao", null, null, ct, site);
                return true;                            // 200 — handler existe e o GET foi aceito
            } catch (ErroHttp e) { return e.Status != 404; }  // 400 = handler existe; 404 = site novo
            catch (OperationCanceledException) { throw; }
            catch { return false; }                     // sem rede: deixa o fallback tentar e falhar visível
        }

        /// <summary>Interpreta a resposta de <c>/api/plugin/sessao</c> (accessToken, refreshToken, clientId).</summary>
        private void GuardarSite(Dictionary<string, object> r)
        {
            var at = Json.Texto(r, "accessToken");
            var rt = Json.Texto(r, "refreshToken");
            var cid = Json.Texto(r, "clientId");
            if (string.IsNullOrEmpty(at) || string.IsNullOrEmpty(rt))
                throw new InvalidOperationException("O site não devolveu a sessão.");
            accessToken = at;
            refreshToken = rt;
            if (!string.IsNullOrEmpty(cid)) ClientId = cid;
            // expiraEm vem em segundos Unix na resposta do site; se faltar, estende por 30 min.
            long exp;
            // expiraEm is Unix seconds in UTC and is used 120 s early. A missing, zero or
            // non-numeric value gives a fixed 30 minutes from now.
            if (long.TryParse(Json.Texto(r, "expiraEm"), out exp) && exp > 0)
                expira = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(exp).AddSeconds(-120);
            else
                expira = DateTime.UtcNow.AddSeconds(1800);
            File.WriteAllBytes(ArqSessao, ProtectedData.Protect(
                Encoding.UTF8.GetBytes(refreshToken), null, DataProtectionScope.CurrentUser));
        }

        static int PortaLivre()
        {
            // Port 0 makes the system assign a free port. The listener is stopped right away so
            // RetornoLocal can bind the same number.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            try { return ((IPEndPoint)l.LocalEndpoint).Port; }
            finally { l.Stop(); }
        }

        /// <summary>Invalida o access token atual (ex.: o Wix recusou com 401) e o próximo
        /// TokenValidoAsync renova pelo refresh token — o usuário não é preso num erro falso.</summary>
        public void Renovar() { accessToken = null; expira = DateTime.MinValue; }

        async Task<string> TokenValidoAsync(CancellationToken ct)
        {
            if (accessToken != null && DateTime.UtcNow < expira) return accessToken;
            // The saved file is read only when no refresh token is in memory. DPAPI with
            // CurrentUser decrypts only for the same Windows user. A file that cannot be read is
            // deleted through Sair, and the next line then asks the user to sign in.
            if (refreshToken == null && TemSessaoSalva)
            {
                try
                {
                    refreshToken = Encoding.UTF8.GetString(ProtectedData.Unprotect(
                        File.ReadAllBytes(ArqSessao), null, DataProtectionScope.CurrentUser));
                }
                catch { Sair(); }
            }
            if (refreshToken == null) throw new InvalidOperationException("Entre com sua conta Loja Exemplo.");
            var tk = await TokenAsync(new Dictionary<string, object>
            {
                { "refresh_token", refreshToken },
                { "grantType", "refresh_token" },
            }, ct);
            Guardar(tk);
            return accessToken;
        }

        void Guardar(Dictionary<string, object> tk)
        {
            accessToken = Json.Texto(tk, "access_token");
            // A refresh response without a new refresh token keeps the previous one, so the saved
            // session is not lost.
            refreshToken = Json.Texto(tk, "refresh_token") ?? refreshToken;
            int s; int.TryParse(Json.Texto(tk, "expires_in") ?? "3600", out s);
            // The token is treated as expired 120 s early, with a floor of 60 s. expires_in 3600
            // gives 3480 s. A missing value counts as 3600. An unparsable value leaves s at 0,
            // which gives 60 s.
            expira = DateTime.UtcNow.AddSeconds(Math.Max(60, s - 120));
            if (refreshToken != null)
                File.WriteAllBytes(ArqSessao, ProtectedData.Protect(
                    Encoding.UTF8.GetBytes(refreshToken), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>URL da foto de perfil, ou "" se não tiver.</summary>
        public string Foto { get; private set; }

        /// <summary>Nome (ou e-mail) e e-mail da conta do Wix.</summary>
        public async Task<KeyValuePair<string, string>> ContaAsync(CancellationToken ct)
        {
            var tok = await TokenValidoAsync(ct);
            var mb = await EnviarAsync("GET", "/members/v1/members/my?fieldSet=FULL", null, tok, ct);
            string email = Json.Texto(mb, "member.loginEmail") ?? "";
            Foto = FotoUrl(Json.Texto(mb, "member.profile.photo.url"), Json.Texto(mb, "member.profile.photo.id"));
            string first = (Json.Texto(mb, "member.contact.firstName") ?? "").Trim();
            string last = (Json.Texto(mb, "member.contact.lastName") ?? "").Trim();
            var both = (first + " " + last).Trim();
            if (both.Length == 0) both = (Json.Texto(mb, "member.profile.nickname") ?? "").Trim();
            if (both.Length == 0) both = email.Length > 0 ? email.Split('@')[0] : "Conta Loja Exemplo";
            return new KeyValuePair<string, string>(both, email);
        }

        /// <summary>Chama uma API do próprio site com o token do usuário.</summary>
        /// <param name="siteFixo">Opcional: usa este endereço em vez de <see cref="Site"/>.</param>
        public async Task<Dictionary<string, object>> SiteAsync(string caminho, CancellationToken ct, string siteFixo = null)
        {
            string site = (siteFixo ?? Site ?? "").Trim().TrimEnd('/');
            if (site.Length == 0) throw new InvalidOperationException("Endereço do site não configurado.");
            var tok = await TokenValidoAsync(ct);
            return await EnviarAsync("GET", caminho, null, tok, ct, site);
        }

        /// <summary>POST autenticado num endereço fixo (o do site guardado na licença).
        /// O site também aceita este POST sem login — comLogin = false faz isso.</summary>
        public async Task<Dictionary<string, object>> SitePostAsync(string caminho, string json, CancellationToken ct, string siteFixo = null, bool comLogin = true)
        {
            string site = (siteFixo ?? Site ?? "").Trim().TrimEnd('/');
            if (site.Length == 0) throw new InvalidOperationException("Endereço do site não configurado.");
            // Without a saved session the POST goes without a token instead of failing with the
            // sign-in request.
            string tok = null;
            // O token só vai junto se houver sessão guardada.
            if (comLogin && TemSessaoSalva) tok = await TokenValidoAsync(ct);
            return await EnviarAsync("POST", caminho, json, tok, ct, site);
        }

        /// <summary>Baixa o arquivo para o disco. <paramref name="baseSite"/> resolve um link relativo
        /// ("/api/rastro/arquivo?token=...") contra o site: o plugin não sabe o host do pedido, só o caminho.
        /// Primeiro grava em ".baixando" e só renomeia quando o arquivo está inteiro.</summary>
        public static async Task BaixarAsync(string url, string destino, CancellationToken ct, string baseSite = null)
        {
            Uri u;
            if (!Uri.TryCreate(url, UriKind.Absolute, out u))
            {
                if (string.IsNullOrEmpty(baseSite) || !Uri.TryCreate(new Uri(baseSite.TrimEnd('/') + "/"), url, out u))
                    throw new InvalidOperationException("Link de download inválido.");
            }
            Log.Info("download " + u.Host + u.AbsolutePath.Split('/').LastOrDefault() + " -> " + destino);
            string tmp = destino + ".baixando";
            var req = (HttpWebRequest)WebRequest.Create(u);
            req.Timeout = 60000;
            req.ReadWriteTimeout = 300000;
            req.AllowAutoRedirect = true;
            req.MaximumAutomaticRedirections = 10;
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.UserAgent = "BriveVo/1.0.23 (CorelDRAW plugin)";
            req.Accept = "*/*";
            try
            {
                // HttpWebRequest does not observe the token itself; aborting the request makes the
                // pending call throw.
                using (ct.Register(() => { try { req.Abort(); } catch { } }))
                using (var resp = (HttpWebResponse)await req.GetResponseAsync())
                {
                    var tipo = (resp.ContentType ?? "").ToLowerInvariant();
                    // An HTML or JSON reply here is an error page, not the file. Its "erro" field,
                    // when present, becomes the message shown.
                    if (tipo.StartsWith("text/html") || tipo.StartsWith("application/json"))
                    {
                        string corpo;
                        using (var rd = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                            corpo = rd.ReadToEnd();
                        Log.Info("download devolveu " + tipo + ": " + (corpo.Length > 300 ? corpo.Substring(0, 300) : corpo));
                        string erro = null;
                        try { erro = Json.Texto(Json.Ler(corpo), "erro"); } catch { }
                        throw new InvalidOperationException(erro ?? "O link de download não devolveu o arquivo.");
                    }
                    using (var s = resp.GetResponseStream())
                    using (var f = File.Create(tmp))
                        await s.CopyToAsync(f, 81920, ct);
                }
            }
            catch (WebException e)
            {
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
                var r = e.Response as HttpWebResponse;
                Log.Info("download falhou: " + e.Status + " " + (r == null ? "" : "" + (int)r.StatusCode) + " " + e.Message);
                if (r != null)
                {
                    int n = (int)r.StatusCode;
                    r.Dispose();
                    // 403 and 410 are read as an expired link; other statuses report their number.
                    string msg = n == 403 || n == 410 ? "O link de download expirou. Tente de novo."
                                                      : "Download falhou (HTTP " + n + ").";
                    throw new InvalidOperationException(msg);
                }
                throw new InvalidOperationException("Download falhou: " + e.Message);
            }
            // An empty download is discarded instead of replacing an existing file.
            if (new FileInfo(tmp).Length == 0) { File.Delete(tmp); throw new InvalidOperationException("O arquivo veio vazio."); }
            // File.Move on .NET Framework fails when the target exists, so the old file is removed
            // first. The target is replaced only after the copy completed.
            if (File.Exists(destino)) File.Delete(destino);
            File.Move(tmp, destino);
        }

        async Task<Dictionary<string, object>> TokenAsync(Dictionary<string, object> corpo, CancellationToken ct)
            => await EnviarAsync("POST", "/oauth2/token", Json.Escrever(corpo), null, ct);

        static bool Desvio(int st)
            => st == 301 || st == 302 || st == 303 || st == 307 || st == 308;

        static async Task<Dictionary<string, object>> EnviarAsync(string metodo, string caminho, string json, string token, CancellationToken ct, string baseUrl = Api)
        {
            string url = baseUrl + caminho;
            // Redirecionamento de borda refeito aqui: o HttpWebRequest só segue desvio
            // com GET/HEAD (o resto vira WebException "objeto movido") e sem o corpo nem os
            // cabeçalhos; o navegador e o curl repetem o mesmo método e corpo, só trocam o endereço.
            for (int salto = 0; ; salto++)
            {
                // Each hop builds a new request with AllowAutoRedirect off. The body is written
                // again on every pass, so a redirected POST keeps its method and payload.
                var r = (HttpWebRequest)WebRequest.Create(url);
                r.Method = metodo;
                r.Timeout = 30000;
                r.Accept = "application/json";
                r.AllowAutoRedirect = false;
                // The token is sent as the header value just as it was received.
                if (token != null) r.Headers["Authorization"] = token;
                HttpWebResponse resp;
                using (ct.Register(() => { try { r.Abort(); } catch { } }))
                {
                    if (json != null)
                    {
                        var b = Encoding.UTF8.GetBytes(json);
                        r.ContentType = "application/json"; r.ContentLength = b.Length;
                        using (var s = await r.GetRequestStreamAsync()) await s.WriteAsync(b, 0, b.Length);
                    }
                    try { resp = (HttpWebResponse)await r.GetResponseAsync(); }
                    catch (WebException we) when (we.Response is HttpWebResponse && Desvio((int)((HttpWebResponse)we.Response).StatusCode))
                    { resp = (HttpWebResponse)we.Response; }
                    catch (WebException we) when (we.Response is HttpWebResponse)
                    {
                        // O servidor respondeu 4xx/5xx (senha errada, conta inexistente...):
                        // não é falha de rede, e o corpo traz a mensagem amigável.
                        string corpo = ""; string tipo = "";
                        using (var rr = (HttpWebResponse)we.Response)
                        {
                            int st = (int)rr.StatusCode;
                            tipo = rr.ContentType ?? "";
                            try { using (var rd = new StreamReader(rr.GetResponseStream(), Encoding.UTF8)) corpo = rd.ReadToEnd(); } catch { }
                            string caminhoLog = caminho.Split('?')[0];
                            // Wix API errors are logged only by path, with the body cut at 400
                            // characters; site errors get the fuller LogSite line.
                            if (baseUrl == Api) Log.Info("HTTP " + st + " " + caminhoLog + (corpo.Length > 0 ? " " + (corpo.Length > 400 ? corpo.Substring(0, 400) : corpo) : ""));
                            // A API do site não tem log no servidor: este é o único rastro da resposta.
                            if (baseUrl != Api) LogSite(metodo, url, st, tipo, corpo);
                            string msg = null; Dictionary<string, object> corpoJson = null;
                            try
                            {
                                corpoJson = Json.Valor(corpo) as Dictionary<string, object>;
                                if (corpoJson != null) msg = Json.Texto(corpoJson, "erro") ?? Json.Texto(corpoJson, "message");
                            }
                            catch { corpoJson = null; }
                            if (!string.IsNullOrEmpty(msg))
                                throw new ErroHttp(st, msg, true) { Corpo = corpoJson, Mensagem = Json.Texto(corpoJson, "mensagem") };
                            throw new ErroHttp(st, "Servidor respondeu " + st + " em " + caminhoLog, false)
                                { Corpo = corpoJson, Mensagem = corpoJson != null ? Json.Texto(corpoJson, "mensagem") : null, NaoJson = corpoJson == null };
                        }
                    }
                }
                int status = (int)resp.StatusCode;
                if (Desvio(status))
                {
                    // Refaz o pedido no endereço novo, com o mesmo método e corpo, até 3 vezes.
                    var loc = resp.Headers["Location"]; resp.Close();
                    Uri dest;
                    // Redirects are followed at most three times: salto 0, 1 and 2 continue, and a
                    // fourth redirect stops here. A target must be HTTPS, or loopback when the
                    // current address is also loopback. Anything else, including a missing or
                    // unparsable Location, ends as a WebException, so callers treat it like a
                    // network failure.
                    if (salto >= 3 || string.IsNullOrEmpty(loc)
                        || !Uri.TryCreate(new Uri(url), loc, out dest)
                        || (dest.Scheme != Uri.UriSchemeHttps && !(dest.IsLoopback && new Uri(url).IsLoopback)))
                    {
                        Log.Info("site " + metodo + " " + url.Split('?')[0] + " -> desvio " + status + " sem destino seguro: tratado como sem internet");
                        throw new WebException("O site mandou para outro endereço (" + status + ").",
                            WebExceptionStatus.ProtocolError);
                    }
                    Log.Info("site " + metodo + " " + url.Split('?')[0] + " -> desvio " + status + " para " + dest.GetLeftPart(UriPartial.Path) + " (refeito com o mesmo corpo)");
                    url = dest.AbsoluteUri;
                    continue;
                }
                using (resp)
                using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    // Wix API replies go straight to Json.Ler. Site replies must parse to a JSON
                    // object, or the address is not taken as the app's site.
                    string corpo = await sr.ReadToEndAsync();
                    // API do Wix (tokens, Member Area): já valida ela mesma.
                    if (baseUrl == Api) return Json.Ler(corpo);
                    // API do site: se responder HTML, o endereço não é o site do app.
                    string tipo = resp.ContentType ?? "";
                    Dictionary<string, object> obj = null;
                    try { obj = Json.Valor(corpo) as Dictionary<string, object>; } catch { }
                    // Any reply that is not a JSON object, whatever its status, becomes an
                    // ErroHttp marked NaoJson.
                    if (obj == null)
                    {
                        LogSite(metodo, url, status, tipo, corpo);
                        throw new ErroHttp(status,
                            "Resposta do site não é JSON (" + status + ") em " + caminho.Split('?')[0], false)
                            { NaoJson = true };
                    }
                    Log.Info("site " + metodo + " " + url.Split('?')[0] + " -> " + status + " " + tipo);
                    return obj;
                }
            }
        }

        /// <summary>Monta a URL de uma foto do Wix. Uma URL https pronta volta como está; o caminho
        /// "wix:image://v1/&lt;imagem&gt;/&lt;arquivo&gt;##media_mid=..." vira
        /// https://static.wixstatic.com/media/&lt;imagem&gt;, e um id cru também. Valor que não for foto devolve "".</summary>
        internal static string FotoUrl(string url, string id)
        {
            url = (url ?? "").Trim();
            if (url.StartsWith("//")) url = "https:" + url;
            if (url.StartsWith("https://") || url.StartsWith("http://")) return url;
            if (url.StartsWith("wix:image://v1/"))
            {
                // estrutura: wix:image://v1/<imagem>/<arquivo>##media_mid=...
                string img = url.Substring("wix:image://v1/".Length).Split(new[] { '/', '#' })[0];
                if (img.Length > 0) return "https://static.wixstatic.com/media/" + img;
            }
            id = (id ?? "").Trim();
            // An id containing '/' is not taken as a raw media id and gives "".
            if (id.Length > 0 && id.IndexOf('/') < 0) return "https://static.wixstatic.com/media/" + id; // id cru
            return "";
        }

        /// <summary>Registra o que o site respondeu.</summary>
        static void LogSite(string metodo, string url, int status, string tipo, string corpo)
        {
            // Line breaks are flattened so each response stays on one log line; the body is cut at
            // 200 characters.
            corpo = (corpo ?? "").Replace("\r", " ").Replace("\n", " ");
            Log.Info("site " + metodo + " " + url + " -> " + status
                     + " | Content-Type: " + (string.IsNullOrEmpty(tipo) ? "(vazio)" : tipo)
                     + " | " + (corpo.Length > 200 ? corpo.Substring(0, 200)
                                : (corpo.Length == 0 ? "(corpo vazio)" : corpo)));
        }

        // ---------------------------------------------------------------- utilitários

        static byte[] RandomBytes(int n)
        {
            var b = new byte[n];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            return b;
        }

        static string Base64Url(byte[] b)
            => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        // -------- retorno local do login: agente mínimo de loopback ---------------

        private sealed class RetornoLocal : IDisposable
        {
            private readonly TcpListener tcp;

            public RetornoLocal(int porta)
            {
                tcp = new TcpListener(IPAddress.Loopback, porta);
                tcp.Start();
            }

            public void Dispose() { try { tcp.Stop(); } catch { } }

            public async Task EsperarAsync(TimeSpan limite, CancellationToken ct, Func<Dictionary<string, string>, Task> concluir, string paginaSite)
            {
                // O OAuth do Wix entrega o code pelo fragmento da URL (#code=...), que o listener
                // não vê: uma página ponte devolve por query e o listener entrega ao caller. Com
                // paginaSite, a volta vai para o site (com ?erro=1 se o login falhou) em
                // vez de mostrar a página local; sem ele, mostra a página local de conclusão.
                var fim = DateTime.UtcNow + limite;
                while (DateTime.UtcNow < fim)
                {
                    var aceitar = tcp.AcceptTcpClientAsync();
                    // The delay carries the token, so cancellation ends the wait at once. The
                    // pending accept is left behind and ends when Dispose stops the listener.
                    var feito = await Task.WhenAny(aceitar, Task.Delay(fim - DateTime.UtcNow, ct));
                    ct.ThrowIfCancellationRequested();
                    if (!ReferenceEquals(feito, aceitar)) break; // esgotou o limite
                    using (var cliente = aceitar.Result)
                    using (var s = cliente.GetStream())
                    {
                        var ler = LerLinha(s);
                        var lido = await Task.WhenAny(ler, Task.Delay(
                            fim - DateTime.UtcNow > TimeSpan.Zero ? fim - DateTime.UtcNow : TimeSpan.Zero, ct));
                        ct.ThrowIfCancellationRequested();
                        if (!ReferenceEquals(lido, ler)) break; // esgotou o limite
                        var pedido = await ler;
                        var partes = pedido.Split(' ');
                        string alvo = partes.Length > 1 ? partes[1] : "/";
                        // The browser hits this listener twice. The first request gets the bridge
                        // page, which re-requests /fim with the fragment and the query merged. For
                        // the fragment return, "/callback#code=a&state=b" becomes
                        // "/fim?code=a&state=b". For the GET return,
                        // "/rastro-login?code=a&state=b" becomes "/fim?&code=a&state=b". The empty
                        // leading pair is dropped by Query.
                        if (alvo.StartsWith("/fim"))
                        {
                            Exception falha = null;
                            // A failure while finishing the login is held until the browser gets
                            // its answer, so the tab never hangs. It is rethrown only after that.
                            try { await concluir.Invoke(Query(alvo)); }
                            catch (Exception e) { falha = e; }
                            if (paginaSite != null)
                            {
                                await Redirecionar(s, paginaSite + (falha == null ? "" : "?erro=1"));
                            }
                            else
                            {
                                await Responder(s, "<html><head><meta charset='utf-8'><title>BriveVo</title></head>"
                                    + "<body style=\"font-family:Segoe UI;background:#1d1c1a;color:#eee;text-align:center;padding-top:80px\">"
                                    + "<script>history.replaceState(null,'','/');</script>"
                                    + "<h2 style=\"color:#ff9933\">BriveVo</h2>"
                                    + "<p>" + (falha == null ? "Login concluído. Pode voltar para o CorelDRAW."
                                                             : "Não foi possível concluir o login. Tente de novo pelo CorelDRAW.") + "</p></body></html>");
                            }
                            if (falha != null) throw falha; // sinaliza o login como falhado
                            return;
                        }
                        // Página intermediária: move o fragmento (#code=...&state=...) para a query.
                        await Responder(s, "<html><body><script>location.replace('/fim?'+"
                            + "(location.hash||'#').substring(1)+(location.search?'&'+location.search.substring(1):''));"
                            + "</script></body></html>");
                    }
                }
                throw new TimeoutException("Tempo de login esgotado.");
            }

            static async Task<string> LerLinha(NetworkStream s)
            {
                var buf = new byte[8192];
                int n = await s.ReadAsync(buf, 0, buf.Length);
                var txt = Encoding.ASCII.GetString(buf, 0, n);
                // Only the first read, up to 8192 bytes, is looked at. Just the request line is
                // kept, so headers and body are ignored.
                int f = txt.IndexOf('\r');
                return f > 0 ? txt.Substring(0, f) : txt;
            }

            static async Task Redirecionar(NetworkStream s, string url)
            {
                var h = Encoding.ASCII.GetBytes("HTTP/1.1 302 Found\r\nLocation: " + url
                    + "\r\nCache-Control: no-store\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                await s.WriteAsync(h, 0, h.Length);
            }

            static async Task Responder(NetworkStream s, string html)
            {
                var corpo = Encoding.UTF8.GetBytes(html);
                var h = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8"
                    + "\r\nContent-Length: " + corpo.Length + "\r\nConnection: close\r\n\r\n");
                await s.WriteAsync(h, 0, h.Length);
                await s.WriteAsync(corpo, 0, corpo.Length);
            }

            static Dictionary<string, string> Query(string alvo)
            {
                var d = new Dictionary<string, string>();
                int i = alvo.IndexOf('?');
                if (i < 0) return d;
                foreach (var par in alvo.Substring(i + 1).Split('&'))
                {
                    var kv = par.Split(new[] { '=' }, 2);
                    if (kv[0].Length == 0) continue;
                    // Only values have '+' turned into a space; keys are unescaped only. A pair
                    // without '=' maps to "". A repeated key keeps its last value. Empty keys are
                    // skipped.
                    d[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
                }
                return d;
            }
        }
    }
}
