/*
 * This control is the docked panel hosted inside CorelDRAW. Its constructor wires shared state
 * (Painel, CorelHost, keyboard, license, updates, library notices) and registers a factory for
 * each tool key. It then parses a XAML shell with a header slot "cab", a content slot "host", an
 * optional side bar and a status footer. The home screen and each tool screen are swapped into
 * "host" by setting Content through reflection. Only one tool is held in "aberta" at a time, and
 * Fechar runs its AoFechar before another screen replaces it. License, update and library events
 * redraw the home banners while no tool is open, and the footer hides itself after six seconds
 * unless the message is fixed or an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;

namespace BriveVo
{
    [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "renaming")]
    public class DockerUI : UserControl
    {
        /// <summary>
        /// Appears in the startup log, in the version badge of the large header and in the tooltip
        /// of the compact header. Because it is a public const, any assembly that reads it copies
        /// the value at build time.
        /// </summary>
        public const string Versao = "1.0.23";
        /// <summary>
        /// Static so the FotoPerfil subscription below is made once per process, even if the panel
        /// is constructed again. The handler goes through Painel.Atual, so it always reaches the
        /// most recently built panel.
        /// </summary>
        static bool fotoLigada = false;
        /// <summary>
        /// Root Grid parsed from XamlCasca. Every slot ("cab", "host", "rodape", "barraPainel"…) is
        /// looked up in it by name.
        /// </summary>
        readonly object casca;
        /// <summary>
        /// Current home-screen element. It is null until the first MostrarInicio, and the banner
        /// drawers return early while it is null.
        /// </summary>
        object inicio;
        /// <summary>
        /// Footer auto-hide timer, created lazily by MostrarStatus and reused for every message.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Header size last passed to TrocarCabecalho, so AtualizarCabecalho can rebuild the header
        /// in the same layout.
        /// </summary>
        bool cabGrande = true;
        public DockerUI(object app)
        {
            Log.Info("BriveVo " + Versao + " carregando");
            // Set before anything else because static handlers, such as the profile-photo one,
            // reach the panel only through Painel.Atual.
            Painel.Atual = this;
            // Wraps the application object that CorelDRAW passes to the docker; the version shown
            // in the header and log comes from here.
            Painel.Corel = new CorelHost(app);
            IconeBarra.Conferir();
            BarraLateral.GarantirVisivel(false);
            Teclado.Instalar();
            // A failure to merge the resource dictionary is only logged, so the panel still loads,
            // but the DynamicResource styles in the screens may then fail to resolve.
            try { Tag = "BriveVo"; } catch { }
            try { Resources.MergedDictionaries.Add(Ui.Parse(Ui.Recursos)); } catch (Exception ex) { Log.Erro("recursos", ex); }

            // These keys must match the Quadro.Chave values of the home tiles. A tile whose key is
            // missing here opens EmBreve in AbrirQuadro. Each factory runs only on a tool's first
            // open; AbrirQuadro caches the instance it returns in "abertas".
            ferramentas["trocar_cores"] = () => new TrocarCores();
            ferramentas["replica_fit"] = () => new ReplicaFit();
            ferramentas["otimizar"] = () => new Otimizar();
            ferramentas["corte_tanque"] = () => new CorteTanque();
            ferramentas["sangria_corte"] = () => new SangriaCorte();
            ferramentas["mockup_fit"] = () => new MockupFit();
            ferramentas["custo_fit"] = () => new CustoFit();
            ferramentas["qr_code"] = () => new QrCodeFerramenta();
            ferramentas["prova_cor"] = () => new ProvaCor();
            ferramentas["halftone"] = () => new Halftone();
            ferramentas["vetorize"] = () => new Vetorize();
            // Library tiles share one class and differ only by the slug passed in.
            ferramentas["moldes_mx"] = () => new BibliotecaSite("moldes-mx");
            ferramentas["mockup_mx"] = () => new BibliotecaSite("mockup-mx");
            ferramentas["replica_mx"] = () => new BibliotecaSite("replica-mx");
            ferramentas["replica_faixas"] = () => new BibliotecaSite("replica-faixas");
            ferramentas["faixas_carro"] = () => new BibliotecaSite("faixas-carro");
            ferramentas["logo_mx"] = () => new LogoMx();
            ferramentas["numeros_mx"] = () => new NumerosMx();

            // O site pode ter trocado de endereço sem o Rastro atualizar. Conferimos em segundo plano.
            try
            {
                // The UI-thread dispatcher is captured here because the ContinueWith callback may
                // run on another thread. The callback marshals back with BeginInvoke, and its own
                // exceptions are swallowed.
                var disp = Dispatcher.CurrentDispatcher;
                Ui.GuardarTela();
                WixConta.ResolverSite().ContinueWith(t => { try { disp.BeginInvoke((Action)(() => Ui.Seguro("site", ContaFerramenta.Configurar))); } catch { } });
            }
            catch (Exception ex) { Log.Erro("site: conferir endereço", ex); }

            // The shell must be parsed and assigned before AtualizarBarraPainel, MostrarInicio and
            // the footer calls, since all of them search for named elements inside casca.
            casca = Ui.Parse(XamlCasca);
            Content = casca;
            AtualizarBarraPainel();
            // The footer's X button appears only for error messages; clicking it hides the footer.
            Ui.Clique(casca, "rodapeX", EsconderStatus);
            MostrarInicio();
            Log.Info("BriveVo pronto (CorelDRAW " + Painel.Corel.VersaoCurta() + ")");

            if (!fotoLigada)
            {
                fotoLigada = true;
                FotoPerfil.Mudou += () => Painel.Atual?.AtualizarCabecalho();
            }
            ContaFerramenta.AtualizarFoto();

            // Removing before adding keeps this instance from holding two copies of the handler.
            // Removing a delegate that is not attached does nothing.
            Licenca.Mudou -= LicencaMudou;
            Licenca.Mudou += LicencaMudou;
            Licenca.VerificarAsync();
            // Re-checks the license every six hours. The timer is local and is never stopped in
            // this code.
            var vigia = new DispatcherTimer { Interval = System.TimeSpan.FromHours(6) };
            vigia.Tick += (o, e) => Licenca.VerificarAsync();
            vigia.Start();

            // Avisos de atualização: quando chega uma nova, mostra destaque na faixa do início.
            Atualizacao.Mudou -= AtualizacaoMudou;
            Atualizacao.Mudou += AtualizacaoMudou;
            // Biblioteca: avisa os arquivos atualizados do cliente na faixa do início
            BibliotecaSite.NovidadesMudou -= BibliotecaMudou;
            BibliotecaSite.NovidadesMudou += BibliotecaMudou;
            // Started only after the handlers above are attached, so a Mudou raised early in
            // startup still reaches this panel.
            Atualizacao.Iniciar();

        }

        /// <summary>
        /// Builds the header as a XAML string. When grande is true it has the 52 px mascot, the
        /// brand mark, a version badge and a "txtCorel" line that TrocarCabecalho fills in.
        /// Otherwise it has a 30 px mascot and a tooltip that carries the version text. Both
        /// layouts put the account and settings buttons in the same Grid cell, aligned to the
        /// right.
        /// </summary>
        string Cabecalho(bool grande)
        {
            // The icons bind their colors to the parent Button's Foreground/Background, so they
            // follow the button style's hover and press states.
            string SetaMenu = "<StackPanel Orientation='Horizontal' HorizontalAlignment='Right' VerticalAlignment='Top' Margin='0," + (grande ? "2" : "0") + ",-4,0'>" +
                "<Button Name='btConta' Style='{DynamicResource BtCab}' ToolTip='Minha conta Trilha Azul'>" + ContaFerramenta.Avatar(24,
                    "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}",
                    "{Binding Background, RelativeSource={RelativeSource AncestorType=Button}}") + "</Button>" +
                "<Button Name='btConfig' Style='{DynamicResource BtCab}' Margin='4,0,0,0' ToolTip='Configurações'>" + Icones.Xaml("engrenagem", 22, "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}", "{Binding Background, RelativeSource={RelativeSource AncestorType=Button}}") + "</Button>" +
                "</StackPanel>";
            string MarcaCab;
            if (grande)
                MarcaCab = "<StackPanel Orientation='Horizontal'>" + Icones.Raposa(52, Estilos.Laranja) +
                    "<StackPanel Margin='12,8,0,0'>" +
                    "<StackPanel Orientation='Horizontal'>" + Icones.Marca(118) +
                    "<Border BorderBrush='{DynamicResource CorBorda}' BorderThickness='1' CornerRadius='8' Padding='7,1' Margin='8,0,0,0' VerticalAlignment='Center'><TextBlock Text='v" + Versao + "' FontSize='10' FontWeight='Medium' Foreground='{DynamicResource CorSuave}'/></Border></StackPanel>" +
                    "<TextBlock Name='txtCorel' Text='CorelDRAW' FontSize='11' FontWeight='Medium' Foreground='" + Estilos.Apagado + "' Margin='0,8,0,0'/>" +
                    "</StackPanel></StackPanel>";
            else
                MarcaCab = "<Border Background='Transparent' HorizontalAlignment='Left' ToolTip='" + Ui.Esc("BriveVo v" + Versao + " · " + (Painel.Corel != null && Painel.Corel.Ok ? "CorelDRAW " + Painel.Corel.VersaoCurta() : "CorelDRAW")) + "'>" +
                    "<StackPanel Orientation='Horizontal'>" + Icones.Raposa(30, Estilos.Laranja) +
                    "<Border Margin='10,0,0,0' VerticalAlignment='Center'>" + Icones.Marca(96) + "</Border></StackPanel></Border>";
            // The XAML namespaces are declared on this root so Ui.Parse can load the fragment on
            // its own.
            return "<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Margin='16,14,16,0'>" +
                   "<Grid>" + MarcaCab + SetaMenu + "</Grid>" +
                   "<Border Height='1' Background='{DynamicResource CorLinha}' Margin='0," + (grande ? "14" : "12") + ",0,0'/></StackPanel>";
        }

        /// <summary>
        /// Reached from FotoPerfil.Mudou. The header is rebuilt in its current size, and any
        /// exception is contained and labelled by Ui.Seguro.
        /// </summary>
        internal void AtualizarCabecalho()
        {
            Ui.Seguro("cabecalho", () => TrocarCabecalho(cabGrande));
        }

        void TrocarCabecalho(bool grande)
        {
            cabGrande = grande;
            object c = ContaFerramenta.MontarComFoto(() => Cabecalho(grande));
            // The click handlers are attached again on every rebuild because the parsed header is
            // a new element tree each time.
            Ui.Clique(c, "btConta", () => MostrarFerramenta(Conta()));
            Ui.Clique(c, "btConfig", () => MostrarFerramenta(Config()));
            if (grande)
            {
                // "txtCorel" exists only in the large layout. It is parsed with the placeholder
                // "CorelDRAW" and gets the host version here when the host is Ok.
                object txt = Ui.Achar(c, "txtCorel");
                if (txt != null)
                    ((TextBlock)txt).Text = Painel.Corel.Ok ? "CorelDRAW " + Painel.Corel.VersaoCurta() : "CorelDRAW";
            }
            // Swaps the header by setting Content on the "cab" ContentControl through reflection.
            Ui.Achar(casca, "cab").GetType().GetProperty("Content").SetValue(Ui.Achar(casca, "cab"), c, null);
        }

        // ===== Início =====
        Ferramenta aberta = null;

        /// <summary>
        /// Closes any open tool first, so its AoFechar runs and aberta becomes null; the banner
        /// handlers redraw only while aberta is null. The home screen is parsed fresh on each call.
        /// </summary>
        internal void MostrarInicio()
        {
            Fechar();
            TrocarCabecalho(false);
            inicio = Ui.Parse(XamlInicio());
            // Each tile's button is named "t_" plus its key. The item is copied into a local so
            // each lambda keeps its own tile.
            foreach (var s in Secoes)
                foreach (var q in s.Quadros)
                { var qq = q; Ui.Clique(inicio, "t_" + q.Chave, () => AbrirQuadro(qq)); }
            // Section buttons are named "btSec0", "btSec1"… The copy into ii is needed because a
            // for-loop variable is shared by all iterations; without it every button would toggle
            // index Secoes.Length.
            for (int i = 0; i < Secoes.Length; i++)
            { int ii = i; Ui.Clique(inicio, "btSec" + i, () => SecoesFechadas.Alternar(inicio, ii)); }
            DesenharFaixaLicenca();
            DesenharFaixaAtualizacao();
            DesenharFaixaBiblioteca();
            // Counts the sections. AjustarColunas then looks up grids "grade0" to "grade(n-1)",
            // one per section.
            int ng = 0;
            foreach (var s in Secoes) ng++;
            gradesInicio = ng;
            try
            {
                // SizeChanged is hooked through reflection to the private AjustarColunas, found by
                // its name, so that method must keep its name. If the lookup fails, CreateDelegate
                // throws and the error is only logged, leaving the columns fixed.
                var evSize = inicio.GetType().GetEvent("SizeChanged");
                evSize.AddEventHandler(inicio, Delegate.CreateDelegate(evSize.EventHandlerType, this, GetType().GetMethod("AjustarColunas", BindingFlags.Instance | BindingFlags.NonPublic)));
            }
            catch (Exception ex) { Log.Erro("colunas do menu", ex); }
            // Opens the site with the shell, so the default browser handles the link.
            Ui.Clique(inicio, "btSite", () => Process.Start(new ProcessStartInfo("https://www.trilhaazul.example") { UseShellExecute = true }));
            Ui.Achar(casca, "host").GetType().GetProperty("Content").SetValue(Ui.Achar(casca, "host"), inicio, null);
        }

        readonly Dictionary<string, Func<Ferramenta>> ferramentas = new Dictionary<string, Func<Ferramenta>>();
        int gradesInicio = 0;
        int colunasInicio = 4;
        /// <summary>
        /// Tool instances from the factories are cached by key, so reopening a tile reuses the same
        /// object and its state.
        /// </summary>
        readonly Dictionary<string, Ferramenta> abertas = new Dictionary<string, Ferramenta>();

        /// <summary>
        /// Routes a home-tile click. Text-to-curves runs directly. Keys marked Breve, or keys
        /// without a factory, get a fresh EmBreve screen. Locked tools show the license screen.
        /// Other tools are created once, cached and shown.
        /// </summary>
        internal void AbrirQuadro(TelaInicio.Quadro q)
        {
            string chave = q.Chave, titulo = q.Nome;
            // "Converter textos em curvas" não tem tela: converte os textos da página agora.
            if (chave == "converte_curvas") { if (!Licenca.Liberado) { MostrarFerramenta(TelaLicenca()); return; } Ui.Seguro("curvas", Curvas.Converter); return; }
            Func<Ferramenta> fabrica;
            // A new EmBreve is built on every click and is never cached.
            if (q.Breve || !ferramentas.TryGetValue(chave, out fabrica))
                MostrarFerramenta(new EmBreve(titulo, chave));
            else
            {
                // Sem licença válida, só o que está marcado como liberado abre.
                if (!TelaInicio.Livre(chave) && !Licenca.Liberado) { MostrarFerramenta(TelaLicenca()); return; }
                Ferramenta f;
                bool nova = !abertas.TryGetValue(chave, out f);
                if (nova) { f = fabrica(); abertas[chave] = f; }
                // "otimizar" gets no panel screen: Montar runs only on its first open, and the
                // cache entry is removed if Montar throws so the next click retries. AoAbrir runs
                // on every click.
                if (chave == "otimizar") { Ui.Seguro("impressão", () => { if (nova) { try { f.Montar(); } catch { abertas.Remove(chave); throw; } } f.AoAbrir(); }); }
                else MostrarFerramenta(f, titulo);
            }
        }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        void AjustarColunas(object o, object e)
        {
            // Runs on each SizeChanged of the home element and recomputes the column count of
            // every section grid from the available width.
            Ui.Seguro("colunas", () =>
            {
                if (inicio == null) return;
                double w = 0;
                // ViewportWidth is read first; it exists when the home root is a ScrollViewer. If
                // it is missing or zero, ActualWidth is used instead.
                try { w = Convert.ToDouble(inicio.GetType().GetProperty("ViewportWidth").GetValue(inicio, null)); } catch { }
                if (w <= 0) w = Convert.ToDouble(inicio.GetType().GetProperty("ActualWidth").GetValue(inicio, null));
                int cols = TelaInicio.Colunas(w);
                colunasInicio = cols;
                for (int i = 0; i < gradesInicio; i++)
                {
                    object g = Ui.Achar(inicio, "grade" + i);
                    // Columns is cast to int, so each "gradeN" is expected to have an int Columns
                    // property, as UniformGrid does. It is set only when the value changes, which
                    // avoids a needless re-layout on every resize.
                    if (g != null && (int)g.GetType().GetProperty("Columns").GetValue(g, null) != cols)
                        g.GetType().GetProperty("Columns").SetValue(g, cols, null);
                }
            });
        }

        /// <summary>
        /// Created lazily and reused. LicencaMudou compares the open tool against these same
        /// instances with ReferenceEquals.
        /// </summary>
        Ferramenta conta, config, licencaTela;
        Ferramenta Conta()
        {
            if (conta == null) conta = new ContaFerramenta();
            return conta;
        }

        internal Ferramenta TelaLicenca()
        {
            if (licencaTela == null) licencaTela = new LicencaTela();
            return licencaTela;
        }

        void BibliotecaMudou()
        {
            // Redraws only while the home screen is showing; a tool screen is not disturbed.
            Ui.Seguro("faixa biblioteca", () => { if (aberta == null) DesenharFaixaBiblioteca(); });
        }

        /// <summary>
        /// Whether the library banner is expanded. It survives redraws and is reset when the banner
        /// is dismissed.
        /// </summary>
        bool bibAberta = false;

        void DesenharFaixaBiblioteca()
        {
            if (inicio == null) return;
            object host = Ui.Achar(inicio, "faixaBiblioteca");
            if (host == null) return;
            var lista = BibliotecaSite.Atualizados;
            // An empty or null list clears the banner slot.
            if (lista == null || lista.Count == 0) { host.GetType().GetProperty("Content").SetValue(host, null, null); return; }
            // Picks the singular or plural text; for example, 3 items give "3 arquivos da sua
            // biblioteca foram atualizados no site.".
            string txt = lista.Count == 1 ? "1 arquivo da sua biblioteca foi atualizado no site."
                                          : lista.Count + " arquivos da sua biblioteca foram atualizados no site.";
            var nomes = new List<string>();
            // At most 8 entries are listed, each shown as name · category name.
            foreach (var it in lista.Take(8)) nomes.Add(it.Nome + " · " + BibliotecaSite.NomeCategoria(it.Categoria));
            object faixa = Ui.Parse(TelaInicio.FaixaBibliotecaXaml(txt, nomes, bibAberta));
            // Toggling rebuilds the whole banner because the expanded and collapsed layouts come
            // from different XAML.
            Ui.Clique(faixa, "btVerBib", () => { bibAberta = !bibAberta; DesenharFaixaBiblioteca(); });
            // Dismissing only collapses the banner and tells BibliotecaSite; it does not redraw
            // the banner here.
            Ui.Clique(faixa, "btFecharBib", () => { bibAberta = false; BibliotecaSite.DispensarAtualizados(); });
            if (bibAberta)
            {
                // The item buttons are "bib0"… up to the listed count (at most 8). They index the
                // list with the same i, so each button opens the item shown on it.
                for (int i = 0; i < nomes.Count; i++)
                {
                    var it = lista[i];
                    Ui.Clique(faixa, "bib" + i, () =>
                    {
                        // Maps the item's category to a tile key and opens the first tile with
                        // that key in any section. If no tile matches, the click does nothing.
                        string quadro = BibliotecaSite.QuadroDe(it.Categoria);
                        TelaInicio.Quadro alvo = null;
                        foreach (var s in TelaInicio.Secoes) foreach (var q in s.Quadros) if (alvo == null && q.Chave == quadro) alvo = q;
                        if (alvo != null) AbrirQuadro(alvo);
                    });
                }
            }
            host.GetType().GetProperty("Content").SetValue(host, faixa, null);
        }

        void AtualizacaoMudou()
        {
            Ui.Seguro("faixa atualização", () => { if (aberta == null) DesenharFaixaAtualizacao(); });
        }

        bool novidadesAbertas = false;

        /// <summary>
        /// Priority order: an installed update (green, strong), then a failed install (orange,
        /// strong), then a pending update (muted). With none of these, the slot is cleared.
        /// </summary>
        void DesenharFaixaAtualizacao()
        {
            if (inicio == null) return;
            object host = Ui.Achar(inicio, "faixaAtualizacao");
            if (host == null) return;
            string txt; string cor = Estilos.Suave; bool forte = false;
            List<string> linhas = null;
            if (Atualizacao.Instalada != null) { txt = "BriveVo atualizado para " + Atualizacao.Instalada.Versao + "."; cor = Estilos.Verde; forte = true; linhas = Atualizacao.Instalada.Novidades; }
            else if (Atualizacao.Falhou != null) { txt = "Não deu para instalar a atualização. Tento de novo quando o CorelDRAW fechar."; cor = Estilos.Laranja; forte = true; }
            else if (Atualizacao.Pronta != null) { txt = "Atualização " + Atualizacao.Pronta.Versao + " pronta · instala quando você fechar o CorelDRAW."; linhas = Atualizacao.Pronta.Novidades; }
            else { host.GetType().GetProperty("Content").SetValue(host, null, null); return; }
            object faixa = Ui.Parse(TelaInicio.FaixaAtualizacaoXaml(txt, cor, forte, linhas, novidadesAbertas));
            // Expanding the release notes redraws the banner; dismissing resets the expanded flag
            // and calls Atualizacao.Dispensar.
            Ui.Clique(faixa, "btNovidades", () => { novidadesAbertas = !novidadesAbertas; DesenharFaixaAtualizacao(); });
            Ui.Clique(faixa, "btFecharAtual", () => { novidadesAbertas = false; Atualizacao.Dispensar(); });
            host.GetType().GetProperty("Content").SetValue(host, faixa, null);
        }

        /// <summary>
        /// When the side bar belongs in the panel, this builds it once and shows its border. A host
        /// that already holds a StackPanel, the root of BarraLateral's XAML, is kept as is. Only
        /// the true case is handled here.
        /// </summary>
        public void AtualizarBarraPainel()
        {
            try
            {
                bool no = BarraLateral.NoPainel;
                object borda = Ui.Achar(casca, "barraPainelBorda");
                object host = Ui.Achar(casca, "barraPainel");
                if (no)
                {
                    object atual = host.GetType().GetProperty("Content").GetValue(host, null);
                    if (atual == null || atual.GetType().Name != "StackPanel")
                    {
                        object barra = Ui.Parse(BarraLateral.Xaml(true));
                        BarraLateral.Ligar(barra);
                        host.GetType().GetProperty("Content").SetValue(host, barra, null);
                    }
                    borda.GetType().GetProperty("Visibility").SetValue(borda, Visibility.Visible, null);
                }
            }
            catch (Exception ex) { Log.Erro("barra no painel", ex); }
        }

        /// <summary>
        /// The banner is hidden only when the license is unlocked and its state is Ativa. Any other
        /// combination shows it, with flags for unlocked and for an unknown state.
        /// </summary>
        void DesenharFaixaLicenca()
        {
            if (inicio == null) return;
            object host = Ui.Achar(inicio, "faixaLicenca");
            if (host == null) return;
            var info = Licenca.Atual;
            bool ok = Licenca.Liberado;
            if (ok && info.Estado == Licenca.Estado.Ativa)
            {
                host.GetType().GetProperty("Content").SetValue(host, null, null);
                return;
            }
            object faixa = Ui.Parse(TelaInicio.FaixaLicencaXaml(Licenca.Resumo(), ok, info.Estado == Licenca.Estado.Desconhecido));
            Ui.Clique(faixa, "btFaixaLicenca", () => MostrarFerramenta(TelaLicenca()));
            host.GetType().GetProperty("Content").SetValue(host, faixa, null);
        }

        /// <summary>
        /// With the home screen up, only the banner is redrawn. With a tool open, losing the
        /// license moves the user to the license screen, except from the screens that need no
        /// license: license, account, settings, library and coming-soon.
        /// </summary>
        void LicencaMudou()
        {
            if (aberta == null) { DesenharFaixaLicenca(); return; }
            // Licença caiu com uma ferramenta presa na tela: manda para Ativar.
            if (!Licenca.Liberado && !ReferenceEquals(aberta, licencaTela) && !ReferenceEquals(aberta, conta) && !ReferenceEquals(aberta, config) && !(aberta is BibliotecaSite) && !(aberta is EmBreve))
                MostrarFerramenta(TelaLicenca());
        }

        Ferramenta Config()
        {
            if (config == null) config = new Configuracoes();
            return config;
        }

        /// <summary>
        /// aberta is cleared before AoFechar runs, so an exception in AoFechar, which Ui.Seguro
        /// contains, never leaves a closed tool recorded as open.
        /// </summary>
        void Fechar()
        {
            if (aberta != null)
            {
                var a = aberta;
                aberta = null;
                Ui.Seguro("fechar " + a.Titulo, a.AoFechar);
            }
        }

        /// <summary>
        /// Builds a screen with a back button, the translated and uppercased title and a "sub"
        /// line. The tool's Montar result goes into "corpo", and the whole screen is placed in
        /// "host".
        /// </summary>
        internal void MostrarFerramenta(Ferramenta f, string titulo = null)
        {
            Fechar();
            TrocarCabecalho(false);
            object p = Ui.Parse("<DockPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
                Entrada(
                "\n  <Grid DockPanel.Dock='Top' Margin='16,14,16,12'>" +
                "\n    <Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>" +
                "\n    <Button Name='btVoltar' Style='{DynamicResource Voltar}' ToolTip='Voltar'>" + Icones.Xaml("voltar", 16, "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}", "{Binding Background, RelativeSource={RelativeSource AncestorType=Button}}") + "</Button>" +
                "\n    <TextBlock Grid.Column='1' Text='" + Ui.Esc(BriveVo.Idioma.T(titulo ?? f.Titulo).ToUpperInvariant()) + "' Style='{DynamicResource TituloTela}' Margin='12,0,8,0' VerticalAlignment='Center' TextTrimming='CharacterEllipsis'/>" +
                "\n    <TextBlock Name='sub' Grid.Column='2' Text='" + Ui.Esc(f.Sub ?? "") + "' FontSize='11' FontWeight='Medium' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center'/>" +
                "\n  </Grid>" +
                "\n  <ScrollViewer VerticalScrollBarVisibility='Auto' HorizontalScrollBarVisibility='Disabled'><ContentControl Name='corpo' Margin='16,0,16,18' Focusable='False'/></ScrollViewer>"
                , "DockPanel") + "</DockPanel>");
            // Back first asks the tool, through Voltar, whether it handled the step itself; when
            // it returns false, or nothing is open, the home screen is rebuilt.
            Ui.Clique(p, "btVoltar", () => { if (aberta == null || !aberta.Voltar()) MostrarInicio(); });
            object conteudo;
            // If Montar throws, the error goes to the footer in red and the method returns. The
            // previous tool has already been closed at this point, so aberta stays null.
            try { conteudo = f.Montar(); } catch (Exception ex) { Log.Erro("montar " + f.Titulo, ex); MostrarAviso("Não consegui abrir " + f.Titulo + ": " + ex.Message, false); return; }
            Ui.Achar(p, "corpo").GetType().GetProperty("Content").SetValue(Ui.Achar(p, "corpo"), conteudo, null);
            Ui.Achar(casca, "host").GetType().GetProperty("Content").SetValue(Ui.Achar(casca, "host"), p, null);
            // O título da tela no cabeçalho ganha uma linha com os dados do momento.
            subAtual = Ui.Achar(p, "sub");
            // aberta is set before AoAbrir runs, so code inside AoAbrir already sees this tool as
            // the open one.
            aberta = f;
            EsconderStatus();
            Ui.Seguro("abrir " + f.Titulo, f.AoAbrir);
        }

        /// <summary>
        /// The "sub" TextBlock of the most recently shown tool screen, written by DefinirSub.
        /// </summary>
        object subAtual;
        // Atualiza a linha de dados do título enquanto a tela está aberta.
        internal void DefinirSub(string t)
        {
            // A null value is written as empty text.
            if (subAtual != null) ((TextBlock)subAtual).Text = t ?? "";
        }

        internal void MostrarAviso(string t, bool? ok)
        {
            // Tri-state: false shows red, true green and null muted. Red counts as an error in
            // MostrarStatus, so the message stays until it is closed.
            MostrarStatus(t, ok == false ? Estilos.Vermelho : ok == true ? Estilos.Verde : Estilos.Suave, false);
        }

        internal void MostrarStatus(string t, string cor, bool fixo)
        {
            object host = Ui.Achar(casca, "rodape");
            if (host == null) return;
            object txt = Ui.Achar(casca, "rodapeTxt");
            txt.GetType().GetProperty("Text").SetValue(txt, t ?? "", null);
            txt.GetType().GetProperty("Foreground").SetValue(txt, Ui.Pincel(cor), null);
            object ponto = Ui.Achar(casca, "rodapePonto");
            if (ponto != null) ponto.GetType().GetProperty("Fill").SetValue(ponto, Ui.Pincel(cor), null);
            // A message is an error when its color equals Estilos.Vermelho, ignoring case. Errors
            // get a darker reddish footer and the X button, and they never auto-hide.
            bool erro = string.Equals(cor, Estilos.Vermelho, StringComparison.OrdinalIgnoreCase);
            host.GetType().GetProperty("Background").SetValue(host, Ui.Pincel(erro ? "#2e201e" : "#1f1d1b"), null);
            host.GetType().GetProperty("BorderBrush").SetValue(host, Ui.Pincel(erro ? "#5a2e2a" : "#3b3835"), null);
            object x = Ui.Achar(casca, "rodapeX");
            if (x != null) x.GetType().GetProperty("Visibility").SetValue(x, erro ? Visibility.Visible : Visibility.Collapsed, null);
            host.GetType().GetProperty("Visibility").SetValue(host, Visibility.Visible, null);

            // The timer is created once and stopped before each message. A new message replaces
            // the old countdown, so it gets the full six seconds.
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Tick += (s, e) => EsconderStatus();
            }
            timer.Stop();
            // Only messages that are neither fixed nor errors are hidden after six seconds.
            if (!fixo && !erro) { timer.Interval = System.TimeSpan.FromSeconds(6); timer.Start(); }
        }

        /// <summary>
        /// Hides the footer and cancels any pending auto-hide.
        /// </summary>
        internal void EsconderStatus()
        {
            if (timer != null) timer.Stop();
            object host = Ui.Achar(casca, "rodape");
            if (host != null)
                host.GetType().GetProperty("Visibility").SetValue(host, Visibility.Collapsed, null);
        }

        // ===== Telas em XAML =====
        static string XamlInicio() { return TelaInicio.Xaml(); }
        static TelaInicio.Secao[] Secoes { get { return TelaInicio.Secoes; } }
        static string Entrada(string conteudo, string tipo) { return TelaInicio.Entrada(conteudo, tipo); }

        /// <summary>
        /// Column 0 holds the in-panel side bar, collapsed until AtualizarBarraPainel shows it.
        /// Column 1 stacks the header, the content host and the collapsed footer. The names here
        /// are the ones the code looks up.
        /// </summary>
        static readonly string XamlCasca = @"<Grid xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Background='{DynamicResource CorFundo}'>
 <Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/></Grid.ColumnDefinitions>
 <Border Name='barraPainelBorda' Background='{DynamicResource CorEscuro}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='0,0,1,0' Visibility='Collapsed'><ContentControl Name='barraPainel' Focusable='False' VerticalContentAlignment='Stretch'/></Border>
 <Grid Grid.Column='1'>
  <Grid.RowDefinitions><RowDefinition Height='Auto'/><RowDefinition Height='*'/><RowDefinition Height='Auto'/></Grid.RowDefinitions>
  <ContentControl Name='cab' Focusable='False'/>
  <ContentControl Name='host' Grid.Row='1' Focusable='False'/>
  <Border Name='rodape' Grid.Row='2' Visibility='Collapsed' Background='{DynamicResource CorEscuro}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='0,1,0,0' Padding='16,8'>
    <Grid><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>
      <Ellipse Name='rodapePonto' Width='7' Height='7' Fill='#4cc38a' VerticalAlignment='Top' Margin='0,5,0,0'/>
      <TextBlock Name='rodapeTxt' Grid.Column='1' Margin='8,0,0,0' FontSize='12.5' FontWeight='Medium' Foreground='#4cc38a' TextWrapping='Wrap' LineHeight='16'/>
      <Button Name='rodapeX' Grid.Column='2' Style='{DynamicResource BtCab}' Width='22' Height='22' Margin='8,-3,-6,-3' VerticalAlignment='Top' Visibility='Collapsed' ToolTip='Fechar aviso'>
        <Path Data='M0,0 L8,8 M8,0 L0,8' Width='8' Height='8' Stroke='{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}' StrokeThickness='1.6' StrokeStartLineCap='Round' StrokeEndLineCap='Round'/>
      </Button>
    </Grid>
  </Border>
 </Grid>
</Grid>";
    }
}
