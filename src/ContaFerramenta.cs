/*
 * Shows the account panel: it reads the login settings into one shared static account object, lets
 * the user sign in through the browser or sign out, and draws the profile avatar, name and
 * subtitle. Configurar has to run before any session check or login, so AoAbrir, Entrar and
 * AtualizarFoto all call it first. After a sign-in, the account data is fetched, the license is
 * checked again and the site library is preloaded. Failures are logged and shown in the subtitle
 * text instead of being thrown. Avatar markup goes through MontarComFoto, which retries once
 * without the profile image if parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace BriveVo
{
    internal sealed class ContaFerramenta : Ferramenta
    {
        /// <summary>
        /// Shared by every instance and by the static helpers, so a session started through
        /// LoginAsync is also seen by an open panel.
        /// </summary>
        internal static readonly WixConta Wix = new WixConta();
        /// <summary>
        /// Holds the token of the login in progress, so a new click on Entrar cancels it before
        /// starting another.
        /// </summary>
        private CancellationTokenSource cancelar;
        /// <summary>
        /// Kept in a field so that AoFechar, and AoAbrir before it re-subscribes, can remove this
        /// same delegate.
        /// </summary>
        private readonly Action fotoMudou;

        public override string Titulo { get { return "Minha conta"; } }

        /// <summary>
        /// Com uma sessão salva, pré-carrega os dados do site da conta.
        /// </summary>
        internal static async void AtualizarFoto()
        {
            try
            {
                Configurar();
                // Without a saved session nothing is preloaded.
                if (!Wix.TemSessaoSalva) return;
                await BibliotecaSite.PreCarregar();
            }
            catch (Exception ex) { Log.Erro("foto do perfil", ex); }
        }

        /// <summary>
        /// Monta o xaml do avatar do perfil.
        /// </summary>
        internal static string Avatar(double tam, string fg, string bg)
        {
            return FotoPerfil.Xaml(tam, fg, bg, Wix.TemSessaoSalva);
        }

        /// <summary>
        /// Carrega o xaml com a foto do perfil. Se der erro, desliga a foto e monta de novo sem ela.
        /// </summary>
        internal static object MontarComFoto(Func<string> xaml)
        {
            // xaml is a factory rather than a string so the retry builds the markup again after
            // SemImagem has changed.
            try { return Ui.Parse(xaml()); }
            catch (Exception ex)
            {
                // If the image was already off, the failure has some other cause and a second
                // parse would fail the same way, so the exception propagates.
                if (FotoPerfil.SemImagem) throw;
                Log.Erro("foto do perfil na tela", ex);
                FotoPerfil.SemImagem = true;
                return Ui.Parse(xaml());
            }
        }

        public ContaFerramenta()
        {
            // Redraws the avatar but keeps the current name and subtitle texts, and does nothing
            // while Raiz is null.
            fotoMudou = delegate
            {
                if (Raiz != null) Mostrar(Wix.TemSessaoSalva,
                    ((string)El("txNome").Text),
                    ((string)El("txConta").Text));
            };
        }

        public override void AoFechar()
        {
            FotoPerfil.Mudou -= fotoMudou;
        }

        protected override string Corpo
        {
            get
            {
                return Xb.Cartao("<Grid><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/></Grid.ColumnDefinitions><Border Width='48' Height='48' CornerRadius='24' Background='{DynamicResource CorLaranjaFundo}' VerticalAlignment='Top'><ContentControl Name='avatar' Focusable='False' HorizontalAlignment='Center' VerticalAlignment='Center'/></Border><StackPanel Grid.Column='1' Margin='14,2,0,0'><TextBlock Name='txNome' Text='Não conectado' FontSize='15' FontWeight='SemiBold'/><TextBlock Name='txConta' Text='Entre com sua conta do site Serra Verde Motos.' FontSize='11' Foreground='{DynamicResource CorSuave}' Margin='0,3,0,0'/></StackPanel></Grid>", null, "14", "0")
                    + Xb.Linha(14,
                        "<Grid>"
                        + Xb.Bt("btEntrar", "Entrar", "pri", "capacete", null, true)
                        + Xb.Bt("btSair", "Sair", "sec", "sair", null, true)
                        + "</Grid>")
                    + Xb.Linha(Xb.Bt("btMoldes", "Pasta dos moldes", "sec", "pasta_nova", null, true))
                    + Xb.Info("O login só é pedido para a loja e os moldes. Todas as ferramentas do BriveVo funcionam sem conta.");
            }
        }

        protected override void Ligar()
        {
            Clique("btEntrar", delegate { Entrar(); });
            Clique("btSair", delegate
            {
                // The session is cleared first, then the cached library and photo, and the license
                // is checked last so it sees the signed-out state.
                Wix.Sair(); BibliotecaSite.Esquecer(); FotoPerfil.Limpar(); Licenca.VerificarAsync();
                if (Painel.Atual != null) Painel.Atual.AtualizarCabecalho();
                Mostrar(false, "Não conectado", "Sessão encerrada neste computador.");
            });
            Clique("btMoldes", delegate
            {
                System.Diagnostics.Process.Start("explorer.exe", "\"" + Pastas.Moldes + "\"");
            });
        }

        public override void AoAbrir()
        {
            Configurar();
            // Removing before adding means repeated opens leave a single subscription.
            FotoPerfil.Mudou -= fotoMudou;
            FotoPerfil.Mudou += fotoMudou;
            if (Wix.TemSessaoSalva) Atualizar();
            else Mostrar(false, "Não conectado", "Entre com sua conta do site Serra Verde Motos.");
        }

        internal static void Configurar()
        {
            Wix.ClientId = Config.Ler("clientid", "<WIX_CLIENT_ID>");
            // A blank stored value falls back to the same default used when the key is missing.
            if (string.IsNullOrWhiteSpace(Wix.ClientId)) Wix.ClientId = "<WIX_CLIENT_ID>";
            string site = Config.Ler("site_manual", "").Trim().TrimEnd('/');
            // A value such as "site/ " is trimmed to "site" and used only if SiteAceito accepts
            // it; an empty or rejected value gives SitePadrao.
            Wix.Site = site.Length > 0 && WixConta.SiteAceito(site) ? site : WixConta.SitePadrao;
            // login_site is off unless it is exactly "1", while login_novo is on unless it is
            // exactly "0", so a missing key turns on only login_novo.
            Wix.LoginPeloSite = Config.Ler("login_site", "0") == "1";
            Wix.LoginNovoSite = Config.Ler("login_novo", "1") != "0";
        }

        private void Mostrar(bool conectado, string titulo, string sub)
        {
            try
            {
                // Avatar errors are logged and still let the texts and button visibility below be
                // updated.
                El("avatar").Content =
                    MontarComFoto(() => "<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>"
                        + (conectado ? FotoPerfil.Xaml(48, Estilos.Laranja, Estilos.LaranjaFundo, true)
                            : Icones.Xaml("capacete", 28, Estilos.Laranja, Estilos.LaranjaFundo))
                        + "</ContentControl>");
            }
            catch (Exception ex) { Log.Erro("avatar", ex); }
            El("txNome").Text = titulo;
            El("txConta").Text = sub;
            // Exactly one of the Entrar and Sair buttons is visible at a time.
            El("btEntrar").Visibility = conectado ? Visibility.Collapsed : Visibility.Visible;
            El("btSair").Visibility = conectado ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void Entrar()
        {
            try
            {
                Configurar();
                if (cancelar != null) cancelar.Cancel();
                cancelar = new CancellationTokenSource();
                El("txConta").Text = "Abrindo o login no navegador...";
                await Wix.EntrarAsync(cancelar.Token);
                Atualizar();
                // Preload errors are caught here so a user who did sign in is not shown a failed
                // login.
                try { await BibliotecaSite.PreCarregar(); }
                catch (Exception ex) { Log.Erro("biblioteca após login", ex); }
            }
            catch (Exception ex)
            {
                Log.Erro("login", ex);
                Mostrar(false, "Não conectado", "Login não concluído: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike Entrar, login errors propagate to the caller and no panel controls are touched.
        /// </summary>
        internal static async Task LoginAsync(CancellationToken ct)
        {
            await Wix.EntrarAsync(ct);
            try { await BibliotecaSite.PreCarregar(); }
            catch (Exception ex) { Log.Erro("biblioteca após login", ex); }
        }

        private async void Atualizar()
        {
            try
            {
                El("txConta").Text = "Consultando sua conta...";
                // Key is the display name, and Value is the subtitle shown under it.
                KeyValuePair<string, string> c = await Wix.ContaAsync(CancellationToken.None);
                FotoPerfil.NomeSeVazio(c.Key);
                Licenca.VerificarAsync();
                Mostrar(true, c.Key, c.Value);
            }
            catch (Exception ex)
            {
                Log.Erro("conta", ex);
                // On error, a saved session still shows as connected with a generic title, and the
                // exception message becomes the subtitle.
                Mostrar(Wix.TemSessaoSalva,
                    Wix.TemSessaoSalva ? "Conta Serra Verde Motos" : "Não conectado", ex.Message);
            }
        }
    }
}
