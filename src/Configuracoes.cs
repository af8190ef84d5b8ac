/*
 * Builds a settings panel as one XAML string with four tabbed pages, then wires handlers by
 * element name and fills the controls from saved settings when the panel opens. Corpo produces the
 * markup, Ligar attaches click and check handlers, and AoAbrir loads stored values. All three find
 * controls through El by the Name attributes written into the markup, so a renamed element must be
 * changed in every place. Theme changes go through a preview path that writes nothing, and only
 * the apply and restore buttons persist them through Config. The static ModoSuporte flag is shared
 * by every instance, so once unlocked it stays on when the panel is reopened.
 */
using System;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    /// <summary>
    /// El, Clique, Aviso and Raiz are used unqualified here and are not declared in this class.
    /// </summary>
    internal sealed class Configuracoes : Ferramenta
    {
        /// <summary>
        /// Static, so it outlives the instance that TrocarIdioma discards when it reopens the
        /// panel. It is set only by the five-click gesture and is never reset in this class.
        /// </summary>
        internal static bool ModoSuporte;

        /// <summary>
        /// Counts clicks on the version button while each gap between them stays within two
        /// seconds.
        /// </summary>
        private int cliques;
        /// <summary>
        /// Starting at MinValue makes the first click see a gap far above two seconds, so the
        /// counter starts from zero.
        /// </summary>
        private DateTime ultimoClique = DateTime.MinValue;

        public override string Titulo { get { return "Configurações"; } }

        protected override string Corpo
        {
            get
            {
                // Each toggle's markup is altered by a plain string replace to right-align it. If
                // Xb.Chave stops emitting that exact attribute text, the replace does nothing and
                // the toggle keeps its default alignment.
                string anim = Xb.Chave("ckAnim", true).Replace("VerticalAlignment='Center'", "HorizontalAlignment='Right' VerticalAlignment='Center'");
                string perso = Xb.Chave("ckPerso", false).Replace("VerticalAlignment='Center'", "HorizontalAlignment='Right' VerticalAlignment='Center'");
                string sitec = Xb.Chave("ckLoginSite", false).Replace("VerticalAlignment='Center'", "HorizontalAlignment='Right' VerticalAlignment='Center'");

                // Page order here is also tab order. Only pgGeral starts visible and Aba switches
                // between the pages, so its name list must match the page names used here.
                return
                    Xb.Cartao(
                        "<Grid><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/></Grid.ColumnDefinitions>" +
                        Icones.Raposa(32, Estilos.Laranja) +
                        "<StackPanel Grid.Column='1' Margin='12,0,0,0' VerticalAlignment='Center'><Button Name='btVersao' Style='{DynamicResource Link}' HorizontalAlignment='Left' Cursor='Arrow' Focusable='False'><TextBlock Name='txVersao' FontSize='13' FontWeight='SemiBold' Foreground='{DynamicResource CorTexto}'/></Button><TextBlock Name='txCorel' FontSize='11' Foreground='{DynamicResource CorSuave}'/></StackPanel></Grid>", null, "12", "0") +
                    Xb.Seletor("ab", new[] { "abGeral", "abAparencia", "abLicenca", "abSobre" }, new[] { "Geral", "Aparência", "Licença", "Sobre" }, 0, 34) +

                    "<StackPanel Name='pgGeral' Margin='0,4,0,0'>" +
                        Xb.Secao("Idioma") +
                        Xb.Seletor("idioma", new[] { "rbPt", "rbEn", "rbEs" }, new[] { "Português", "Inglês", "Espanhol" }, 0, 32) +

                        Xb.Secao("Preferências") +
                        "<Grid Margin='0,0,0,10'><TextBlock Text='Animações do painel' VerticalAlignment='Center'/>" + anim + "</Grid>" +

                        Xb.Secao("Pastas") +
                        Pasta("btUsuario", "Biblioteca", "Documentos\\Brivevo") +
                        Pasta("btMoldesP", "Moldes baixados", "Documentos\\Brivevo\\Biblioteca\\Moldes") +
                        "<StackPanel Name='pnSuporte1' Visibility='Collapsed'>" +
                            Pasta("btLogs", "Registros (logs)", "para enviar ao suporte") +
                            Pasta("btPlugin", "Pasta do plugin", "arquivos do BriveVo") +
                        "</StackPanel>" +

                        Xb.Secao("Restaurar") +
                        Xb.Dica("Volta o plugin ao estado de fábrica (tema, cores, ordem das ferramentas, atalhos) sem mexer na sua biblioteca.") +
                        Xb.Linha(6, Xb.Bt("btRestaurar", "Restaurar padrões", "sec")) +

                        // Login com conta e Client ID ficam na área Avançada (visíveis só em modo suporte)
                        "<StackPanel Name='pnSuporte2' Visibility='Collapsed'>" +
                        Xb.Recolher("Avançado", "btAvancado", "txAvancadoSeta", 14) +
                        "<StackPanel Name='pnAvancado' Visibility='Collapsed'>" +
                            Xb.Um(Xb.Rot("Client ID do login", "(Headless Settings do site)"), Xb.Campo("tbClient")) +
                            Xb.Um(Xb.Rot("Endereço do site", "(ex.: https://www.dordeto.com.br)"), Xb.Campo("tbSite")) +
                            "<Grid Margin='0,6,0,6'><TextBlock Text='Login com o visual do site' VerticalAlignment='Center'/>" + sitec + "</Grid>" +
                            Xb.Linha(0, Xb.Bt("btSalvar", "Salvar", "sec")) +
                        "</StackPanel></StackPanel>" +
                    "</StackPanel>" +

                    // ===== APARÊNCIA =====
                    "<StackPanel Name='pgAparencia' Visibility='Collapsed' Margin='0,4,0,0'>" +
                        Xb.Secao("Tema") +
                        Xb.Seletor("tema", new[] { "rbCorel", "rbEscuro", "rbMedio", "rbClaro", "rbPreto" }, new[] { "Corel", "Escuro", "Médio", "Claro", "Preto" }, TemaSel(), 30) +

                        "<Grid Margin='0,12,0,0'><TextBlock Text='Personalizar cores' VerticalAlignment='Center'/>" + perso + "</Grid>" +
                        "<StackPanel Name='pnPerso' Visibility='Collapsed' Margin='0,10,0,0'>" +
                            Xb.Rot("Cor de destaque") +
                            "<StackPanel Orientation='Horizontal' Margin='0,2,0,6'>" +
                                Xb.Cor("swDe1", "#999999", 26) + Xb.Cor("swDe2", "#ffcc00", 26) + Xb.Cor("swDe3", "#ff6600", 26) + Xb.Cor("swDe4", "#ff0000", 26) + Xb.Cor("swDe5", "#ff3399", 26) + Xb.Cor("swDe6", "#cc33ff", 26) + Xb.Cor("swDe7", "#00ccff", 26) + Xb.Cor("swDe8", "#99ff00", 26) +
                            "</StackPanel>" +
                            Xb.Campo("tbDestaque", "#ff9933") +
                            Xb.Rot("Cor de fundo") +
                            "<StackPanel Orientation='Horizontal' Margin='0,2,0,6'>" +
                                Xb.Cor("swFu1", "#242220", 26, "Escuro") + Xb.Cor("swFu2", "#6b6b6b", 26, "Médio") + Xb.Cor("swFu3", "#f3f1ee", 26, "Claro") + Xb.Cor("swFu4", "#121110", 26, "Preto") +
                            "</StackPanel>" +
                            Xb.Campo("tbFundo", "#242220") +
                            "<TextBlock Name='txContraste' FontSize='11' Margin='0,8,0,0' Foreground='{DynamicResource CorSuave}'/>" +
                        "</StackPanel>" +
                        Xb.Linha(10, Xb.Bt("btAplicarTema", "Aplicar tema", "pri")) +
                        Xb.Linha(6, Xb.Bt("btRestaurarTema", "Restaurar padrão", "sec")) +
                        Xb.Dica("Ao escolher um tema ou cor você já vê a prévia; clique em \"Aplicar tema\" pra fixar. \"Igual ao Corel\" segue o tema do Windows (pra bater igual ao seu Corel, escolha Claro/Médio/Escuro/Preto). As cores sempre mantêm contraste pra o texto ficar legível.") +
                    "</StackPanel>" +

                    // ===== LICENÇA =====
                    "<StackPanel Name='pgLicenca' Visibility='Collapsed' Margin='0,4,0,0'>" +
                        Xb.Cartao("<StackPanel><TextBlock Name='txLicStatus' FontWeight='SemiBold' FontSize='14' Foreground='{DynamicResource CorTexto}'/><TextBlock Name='txLicPlano' FontSize='12' Margin='0,6,0,0' Foreground='{DynamicResource CorSuave}'/><TextBlock Name='txLicVersao' FontSize='12' Foreground='{DynamicResource CorSuave}'/><TextBlock Name='txLicMaquina' FontSize='12' Foreground='{DynamicResource CorSuave}'/></StackPanel>", null, "12", "0") +
                        Xb.Linha(8, Xb.Bt("btLicPlanos", "Ver planos", "pri"), Xb.Bt("btLicDesativar", "Desativar aqui", "sec")) +
                    "</StackPanel>" +

                    // ===== SOBRE =====
                    "<StackPanel Name='pgSobre' Visibility='Collapsed' Margin='0,4,0,0'><Border HorizontalAlignment='Center' Margin='0,10,0,6'>" + Icones.Marca(130) + "</Border><TextBlock Name='txSobreVer' HorizontalAlignment='Center' FontSize='12' Foreground='{DynamicResource CorSuave}' Margin='0,0,0,4'/>" +
                        Xb.Linha(6, Xb.Bt("btVerificar", "Verificar atualizações", "pri")) +
                        "<StackPanel HorizontalAlignment='Center' Margin='0,8,0,0'>" +
                            Xb.Link("btSite", "Site") +
                            Xb.Link("btTutoriais", "Tutoriais") +
                            Xb.Link("btSuporte", "Suporte") +
                            Xb.Link("btReportar", "Reportar um problema") +
                        "</StackPanel>" +
                    "</StackPanel>";
            }
        }

        // mostra ou esconde os avisos/atalhos de suporte
        private void MostrarSuporte()
        {
            // Hides the panels again when the flag is false, so calling this from AoAbrir leaves a
            // fresh panel without support items until the gesture sets the flag.
            Visibility v = ModoSuporte ? Visibility.Visible : Visibility.Collapsed;
            El("pnSuporte1").Visibility = v;
            El("pnSuporte2").Visibility = v;
        }

        /// <summary>
        /// titulo and sub are pasted straight into attribute values, so they must not contain
        /// single quotes or other characters with XML meaning.
        /// </summary>
        private static string Pasta(string nome, string titulo, string sub)
        {
            return
                "<Button Name='" + nome + "' Style='{DynamicResource CartaoBt}' Margin='0,0,0,6'><Grid>" +
                "<Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>" +
                Icones.Xaml("pasta_nova", 18, "#a39f9a", "#2d2b28") +
                "<StackPanel Grid.Column='1' Margin='12,0,0,0'><TextBlock Text='" + titulo + "' FontWeight='SemiBold'/><TextBlock Text='" + sub + "' FontSize='10' Foreground='" + Estilos.Apagado + "'/></StackPanel>" +
                "<TextBlock Grid.Column='2' Text='Abrir' FontSize='11' FontWeight='SemiBold' Foreground='{DynamicResource CorLaranja}' VerticalAlignment='Center'/>" +
                "</Grid></Button>";
        }

        /// <summary>
        /// Turns the saved "tema" value into an index into the five-option theme selector, so the
        /// case numbers must follow the array order in Corpo. For example, "claro" gives 3, the
        /// fourth radio. "escuro", "personalizado" and any unknown value fall to 1.
        /// </summary>
        private static int TemaSel()
        {
            switch (Config.Ler("tema", "escuro"))
            {
                case "corel": return 0;
                case "medio": return 2;
                case "claro": return 3;
                case "preto": return 4;
                default: return 1;
            }
        }

        /// <summary>
        /// An id that is not in the list collapses all four pages.
        /// </summary>
        private void Aba(string mostrar)
        {
            string[] ids = new[] { "pgGeral", "pgAparencia", "pgLicenca", "pgSobre" };
            foreach (string id in ids)
            {
                El(id).Visibility = (id == mostrar) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Does the reverse of TemaSel. When rbEscuro is checked, or no radio is checked, it
        /// returns "escuro".
        /// </summary>
        private string PresetSel()
        {
            if (El("rbCorel").IsChecked == true)
            {
                return "corel";
            }
            if (El("rbMedio").IsChecked == true)
            {
                return "medio";
            }
            if (El("rbClaro").IsChecked == true)
            {
                return "claro";
            }
            if (El("rbPreto").IsChecked == true)
            {
                return "preto";
            }
            return "escuro";
        }

        private void AtualizarContraste()
        {
            // A null Text becomes an empty string before Trim, so an unset field reaches
            // ContrasteEntre as empty rather than throwing.
            string a = ((string)El("tbDestaque").Text ?? "").Trim();
            string b = ((string)El("tbFundo").Text ?? "").Trim();
            // Contrast ratios at or above 2.2 count as good. The message and its color both follow
            // this one flag.
            bool ok = Tema.ContrasteEntre(a, b) >= 2.2;
            El("txContraste").Text = ok
                ? "Contraste bom — o destaque aparece bem sobre o fundo."
                : "Contraste baixo — o destaque quase some no fundo. Escolha cores mais diferentes.";
            El("txContraste").Foreground = Ui.Pincel(ok ? Estilos.Verde : Estilos.Perigo);
        }

        // monta o cartão da Licença com o que o plugin realmente conhece
        private void CartaoLicenca()
        {
            // Reads the current license state each time, so calling this again after
            // Licenca.Esquecer shows the updated status.
            Licenca.Info l = Licenca.Atual;
            El("txLicStatus").Text = Idioma.T(Licenca.Resumo());
            El("txLicPlano").Text = Idioma.T("Plano:") + " " + Licenca.NomePlano(l.Plano);
            // This version literal is written separately from the ones in AoAbrir, so all of them
            // have to be changed together.
            El("txLicVersao").Text = Idioma.T("Versão instalada:") + " 1.0.23";
            El("txLicMaquina").Text = Idioma.T("Computador:") + " " + Licenca.NomeMaquina;
        }

        /// <summary>
        /// UseShellExecute lets the shell open the URL in the default browser. A failure is only
        /// logged, and the user sees nothing.
        /// </summary>
        private static void AbrirUrl(string u) { try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(u) { UseShellExecute = true }); } catch (Exception x) { Log.Erro("abrir url", x); } }

        // troca o idioma: grava, atualiza a barra do painel e reabre os Ajustes pra textos novos aparecerem
        private void TrocarIdioma(string lang)
        {
            // Choosing the language that is already saved does nothing, which avoids reopening the
            // panel for no change.
            if (Config.Ler("idioma", "pt") == lang)
            {
                return;
            }
            Config.Gravar("idioma", lang);
            // A failure while refreshing the panel bar is ignored so that the settings panel is
            // still reopened.
            try { if (Painel.Atual != null) { Painel.Atual.AtualizarBarraPainel(); } } catch { }
            // A new instance rebuilds the markup, so translated texts appear. Unsaved edits in
            // this instance are lost, but ModoSuporte carries over because it is static.
            Painel.Abrir(new Configuracoes());
        }

        // prévia AO VIVO enquanto escolhe/mexe — não grava nada
        private void Previsualizar()
        {
            string a = ((string)El("tbDestaque").Text ?? "").Trim();
            // In custom mode the background comes from the typed field. Otherwise it comes from
            // the selected preset, so a leftover custom hex does not show while a preset is
            // chosen.
            string b = El("ckPerso").IsChecked == true ? ((string)El("tbFundo").Text ?? "").Trim() : Tema.FundoDoPreset(PresetSel());
            // Only previews. Nothing is written to Config until "Aplicar tema" is clicked.
            Tema.Previsualizar(Raiz, b, a);
            AtualizarContraste();
        }

        /// <summary>
        /// Shared by all five theme radios.
        /// </summary>
        private void EscolherPreset()
        {
            El("ckPerso").IsChecked = false; // escolheu um tema pronto = sai do modo personalizado
            El("pnPerso").Visibility = Visibility.Collapsed;
            Previsualizar();
        }

        /// <summary>
        /// Keeps the current mode, because the accent color applies both to presets and to custom
        /// mode.
        /// </summary>
        private void CorDestaque(string hex) { El("tbDestaque").Text = hex; Previsualizar(); }

        /// <summary>
        /// Turns on custom mode, because Previsualizar uses the typed background only when ckPerso
        /// is checked. Without this, a background swatch would have no visible effect.
        /// </summary>
        private void CorFundo(string hex)
        {
            El("ckPerso").IsChecked = true;
            El("pnPerso").Visibility = Visibility.Visible;
            El("tbFundo").Text = hex;
            Previsualizar();
        }

        protected override void Ligar()
        {
            // abas e pastas
            Clique("abGeral", delegate { Aba("pgGeral"); });
            Clique("abAparencia", delegate { Aba("pgAparencia"); });
            Clique("abLicenca", delegate { Aba("pgLicenca"); });
            Clique("abSobre", delegate { Aba("pgSobre"); });
            // The path is quoted so that a folder with spaces reaches explorer as a single
            // argument.
            Clique("btUsuario", delegate { System.Diagnostics.Process.Start("explorer.exe", "\"" + Pastas.Usuario + "\""); });
            Clique("btLogs", delegate { System.Diagnostics.Process.Start("explorer.exe", "\"" + Log.Pasta + "\""); });
            Clique("btPlugin", delegate { System.Diagnostics.Process.Start("explorer.exe", "\"" + Pastas.Plugin + "\""); });
            Clique("btMoldesP", delegate { System.Diagnostics.Process.Start("explorer.exe", "\"" + Pastas.Moldes + "\""); });
            // Passing null toggles the section, while AoAbrir passes false to force it collapsed.
            Clique("btAvancado", delegate { Xb.Alternar(Raiz, "pnAvancado", "txAvancadoSeta", null); });
            // idioma (botões de troca)
            Clique("rbPt", delegate { TrocarIdioma("pt"); });
            Clique("rbEs", delegate { TrocarIdioma("es"); });
            // English is not offered yet. The click is undone by rechecking the saved language
            // (rbEs for "es", otherwise rbPt), and nothing is saved.
            Clique("rbEn", delegate { El("rbEn").IsChecked = false; El(Config.Ler("idioma", "pt") == "es" ? "rbEs" : "rbPt").IsChecked = true; Aviso("Inglês em breve.", true); });
            // Versão "abre" o modo suporte: 5 cliques seguidos (até 2s entre eles) revelam os atalhos de suporte
            Clique("btVersao", delegate
            {
                // A gap over two seconds restarts the count, which this click then raises to 1.
                // Example: clicks at 0, 1.5, 3, 4.8 and 6.5 seconds never have a gap over 2, so
                // the fifth click unlocks support mode.
                if ((DateTime.Now - ultimoClique).TotalSeconds > 2) { cliques = 0; }
                ultimoClique = DateTime.Now;
                cliques += 1;
                // Once the mode is on, later clicks return here, so the notice is not shown again.
                if (cliques < 5 || ModoSuporte) { return; }
                ModoSuporte = true;
                MostrarSuporte();
                Aviso("Modo suporte ligado até fechar o CorelDRAW.", true);
            });
            // Unlike the theme, the animation preference is saved as soon as it is toggled.
            El("ckAnim").Checked += new RoutedEventHandler(delegate { Config.Gravar("animacoes", "1"); });
            El("ckAnim").Unchecked += new RoutedEventHandler(delegate { Config.Gravar("animacoes", "0"); });

            // ----- Aparência: tema + cores -----
            Clique("ckPerso", delegate { El("pnPerso").Visibility = (El("ckPerso").IsChecked == true) ? Visibility.Visible : Visibility.Collapsed; Previsualizar(); });
            foreach (string rb in new[] { "rbCorel", "rbEscuro", "rbMedio", "rbClaro", "rbPreto" })
            {
                Clique(rb, EscolherPreset);
            }
            // These hex values repeat the swatch colors in Corpo, so the preview matches the
            // swatch only while both stay the same.
            Clique("swDe1", delegate { CorDestaque("#999999"); });
            Clique("swDe2", delegate { CorDestaque("#ffcc00"); });
            Clique("swDe3", delegate { CorDestaque("#ff6600"); });
            Clique("swDe4", delegate { CorDestaque("#ff0000"); });
            Clique("swDe5", delegate { CorDestaque("#ff3399"); });
            Clique("swDe6", delegate { CorDestaque("#cc33ff"); });
            Clique("swDe7", delegate { CorDestaque("#00ccff"); });
            Clique("swDe8", delegate { CorDestaque("#99ff00"); });
            Clique("swFu1", delegate { CorFundo("#242220"); });
            Clique("swFu2", delegate { CorFundo("#6b6b6b"); });
            Clique("swFu3", delegate { CorFundo("#f3f1ee"); });
            Clique("swFu4", delegate { CorFundo("#121110"); });
            Clique("btAplicarTema", delegate
            {
                // The accent is saved in both modes. In preset mode tema_fundo is not overwritten,
                // so an earlier custom background stays stored.
                Config.Gravar("tema_destaque", ((string)El("tbDestaque").Text ?? "").Trim());
                if (El("ckPerso").IsChecked == true)
                {
                    Config.Gravar("tema", "personalizado");
                    Config.Gravar("tema_fundo", ((string)El("tbFundo").Text ?? "").Trim());
                }
                else
                {
                    Config.Gravar("tema", PresetSel());
                }
                // Runs after every write, so the panel takes on the theme that was just saved.
                Tema.AplicarAoVivo(Raiz);
                Aviso("Tema aplicado.", true);
            });
            Clique("btRestaurarTema", delegate
            {
                // These defaults are the same as the fallbacks passed to Config.Ler in AoAbrir and
                // TemaSel, so restoring gives what a missing setting would give.
                Config.Gravar("tema", "escuro");
                Config.Gravar("tema_destaque", "#ff9933");
                Config.Gravar("tema_fundo", "#242220");
                // The fields, the custom toggle and the radios are reset along with the saved
                // values, so the page matches what was restored.
                El("tbDestaque").Text = "#ff9933";
                El("tbFundo").Text = "#242220";
                El("ckPerso").IsChecked = false;
                El("pnPerso").Visibility = Visibility.Collapsed;
                El("rbEscuro").IsChecked = true;
                Tema.AplicarAoVivo(Raiz);
                // Refreshes the contrast message for the default pair, because the fields were
                // changed without going through Previsualizar.
                AtualizarContraste();
                Aviso("Padrão restaurado.", true);
            });
            Clique("btRestaurar", delegate
            {
                // Nothing is written unless the user confirms.
                if (!Dialogo.Confirmar("Restaurar padrões", "Voltar o tema e as preferências ao padrão de fábrica?", "Restaurar", "info", false))
                {
                    return;
                }
                // Resets only the theme keys and the animation flag. Language, support settings
                // and site connection keys are left alone.
                Config.Gravar("tema", "escuro");
                Config.Gravar("tema_destaque", "#ff9933");
                Config.Gravar("tema_fundo", "#242220");
                Config.Gravar("animacoes", "1");
                // Applies the restored theme. The controls on the Aparência page keep their text
                // until the panel is reopened.
                Tema.AplicarAoVivo(Raiz);
                Aviso("Padrões restaurados.", true);
            });

            // ----- Licença -----
            Clique("btLicPlanos", delegate { AbrirUrl(Licenca.UrlPlanos); });
            Clique("btLicDesativar", delegate
            {
                if (!Dialogo.Confirmar("Desativar", "Desativar a licença neste computador? Você poderá ativar de novo depois.", "Desativar", "info", true))
                {
                    return;
                }
                // After the license is forgotten, the card is rebuilt at once from the new license
                // state.
                Licenca.Esquecer();
                CartaoLicenca();
                Aviso("Licença desativada neste computador.", true);
            });

            // ----- Sobre -----
            Clique("btVerificar", delegate { Atualizacao.VerificarAsync(); Aviso("Procurando atualização…", true); });
            Clique("btSite", delegate { AbrirUrl("https://www.dordeto.com.br"); });
            Clique("btTutoriais", delegate { AbrirUrl("https://www.dordeto.com.br/tutoriais"); });
            Clique("btSuporte", delegate { AbrirUrl("https://www.dordeto.com.br/suporte"); });
            Clique("btReportar", delegate { AbrirUrl("https://www.dordeto.com.br/suporte"); });

            // ----- Avançado: salvar a conexão com o site -----
            Clique("btSalvar", delegate
            {
                // The client ID is stored trimmed, and an empty value is accepted as it is.
                Config.Gravar("clientid", ((string)El("tbClient").Text ?? "").Trim());
                // Trailing slashes are removed so that "site/" and "site" compare equal to the
                // default address.
                string s = ((string)El("tbSite").Text ?? "").Trim().TrimEnd('/');
                Config.Gravar("site_manual", string.Equals(s, WixConta.SitePadrao, StringComparison.OrdinalIgnoreCase) ? "" : s); // padrão = vazio (assim vale pros testers e atualiza sozinho)
                Config.Gravar("login_site", El("ckLoginSite").IsChecked == true ? "1" : "0");
                // Runs after all three writes so that the account setup reads the new values.
                ContaFerramenta.Configurar();
                Aviso("Configurações salvas.", true);
            });
        }

        public override void AoAbrir()
        {
            El("txVersao").Text = "BriveVo 1.0.23";
            // Left blank when the host connection reports that it is not Ok.
            El("txCorel").Text = Painel.Corel.Ok ? "CorelDRAW " + Painel.Corel.VersaoCurta() : "";

            // Avançado: carrega a conexão salva e o estado do modo suporte
            string cid = Config.Ler("clientid", "YOUR_WIX_CLIENT_ID");
            // A blank or whitespace stored value shows the same text as a missing key.
            El("tbClient").Text = string.IsNullOrWhiteSpace(cid) ? "YOUR_WIX_CLIENT_ID" : cid;
            string sitemanual = Config.Ler("site_manual", "");
            // An empty site_manual shows the default address. This mirrors btSalvar, which stores
            // empty when the default is entered.
            El("tbSite").Text = sitemanual.Length > 0 ? sitemanual : WixConta.SitePadrao;
            MostrarSuporte();
            El("ckLoginSite").IsChecked = Config.Ler("login_site", "0") == "1";
            // Uses Config.Animar instead of reading the "animacoes" key directly.
            El("ckAnim").IsChecked = Config.Animar;
            // The Avançado section always opens collapsed, whatever state it had before.
            Xb.Alternar(Raiz, "pnAvancado", "txAvancadoSeta", false); // abre recolhida

            // ----- Aparência: carrega o que está salvo -----
            El("tbDestaque").Text = Config.Ler("tema_destaque", "#ff9933");
            El("tbFundo").Text = Config.Ler("tema_fundo", "#242220");
            // Only "personalizado" opens custom mode here. The preset radio was already chosen
            // through TemaSel when Corpo was built.
            bool perso = Config.Ler("tema", "escuro") == "personalizado";
            El("ckPerso").IsChecked = perso;
            El("pnPerso").Visibility = perso ? Visibility.Visible : Visibility.Collapsed;
            // Shows the contrast message for the saved colors without running a preview.
            AtualizarContraste();

            string lang = Config.Ler("idioma", "pt");
            El("rbEs").IsChecked = lang == "es";
            El("rbPt").IsChecked = lang != "es"; // pt-BR ou en caem aqui (en mostra como português)
            // Fills the license card on every open, so its status is current.
            CartaoLicenca();
            El("txSobreVer").Text = "v1.0.23 · Padrão Off Road";
            // The panel always opens on the Geral tab, whichever tab was showing before.
            Aba("pgGeral");
        }
    }
}
