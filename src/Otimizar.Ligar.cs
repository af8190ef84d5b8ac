using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        protected override void Ligar()
        {
            // A janela é montada uma única vez: Ligar volta a ser chamado a cada uso e,
            // sem essa guarda, cada uso ligaria os cliques de novo. Os eventos dos
            // controles da janela ficam ligados entre usos; aqui só a raiz é refeita.
            Clique("btJanela", AbrirJanela);
            if (conteudo == null)
            {
                conteudo = Ui.Parse(JanelaXaml());
                Raiz = conteudo;
                Comuns.Ligar(conteudo);
            }
            else { Raiz = conteudo; return; }

            Clique("btEncaixar", Encaixar);
            Clique("btAtualizar", () => LerComCarga(true));
            // Cancelling only signals the running pass. The message is shown even when nothing is
            // running.
            Clique("btParar", () => { if (cts != null) cts.Cancel(); Painel.Status("Finalizando com o melhor encaixe encontrado…", Estilos.Laranja, true); });
            Clique("btNova", NovaSelecao);
            Clique("btAplicar", Aplicar);
            Clique("btSalvar", Salvar);
            Clique("btSalvos", () => Painel.Abrir(new EncaixesSalvos(this)));
            // Adding Count before the modulo keeps the index from going negative, because C# %
            // keeps the sign of the left side. With cartela 0 and 3 sheets, (0 + 3 - 1) % 3 = 2,
            // so it wraps to the last sheet.
            Clique("btAnt", () => { if (res != null && res.Cartelas.Count > 0) { cartela = (cartela + res.Cartelas.Count - 1) % res.Cartelas.Count; Desenhar(); } });
            // Wraps from the last sheet back to the first: with cartela 2 and 3 sheets, 3 % 3 = 0.
            Clique("btProx", () => { if (res != null && res.Cartelas.Count > 0) { cartela = (cartela + 1) % res.Cartelas.Count; Desenhar(); } });
            Clique("btMostrarPerto", () => { mostrarPerto = !mostrarPerto; Desenhar(); });
            Clique("ckOcultarGuias", () => {
                // The setting stores the hidden state, so visible guides write "0" and hidden ones
                // write "1".
                Config.Gravar("imp_ocultar_guias", VerGuias ? "0" : "1");
                // Durante a carga não redesenha; fora dela desenha o encaixe ou,
                // sem encaixe, as peças originais.
                if (rodando) return;
                if (res != null && res.Cartelas.Count > 0) Desenhar();
                else if (pecas.Count > 0) DesenharOriginal();
            });
            Clique("btCorGuia", () => {
                Cdr.ExigirDoc();
                // Colour fallback order is the chosen guide colour, then the reference colour,
                // then the default guideline colour.
                var n = Cdr.Escolher(corGuia ?? corGuiaRef ?? SangriaCorte.CorGuidelines());
                // A null choice keeps the current colour. Redrawing happens only when a layout
                // exists.
                if (n != null) { corGuia = n; El("btCorGuia").Background = Ui.Pincel(Cdr.Hex(n)); if (res != null) Desenhar(); }
            });
            Clique("btSemCorteSim", SemCorteSim);
            Clique("btSemCorteNao", SemCorteNao);
            Clique("btPagina", UsarPagina);

            // as três seções do painel se abrem separadas (Encaixe | Peças | Log)
            Clique("btAbreEnc", () => { encAberto = !encAberto; Abertos(); });
            Clique("btAbrePec", () => { pecAberto = !pecAberto; Abertos(); });
            Clique("btAbreLog", () => { logAberto = !logAberto; Abertos(); });

            Clique("btLogosSel", () => { if (ModoMini) MinisDaSelecao(); else UsarLogos(); });
            // Set from ModoMini before the Checked handlers below are attached, so this starting
            // value does not run TrocarTipoSobras.
            tipoSobras = ModoMini ? "mini" : "logo";
            Clique("btAjSobras", () => {
                ajSobras = !ajSobras;
                El("pnAjSobras").Visibility = ajSobras ? Visibility.Visible : Visibility.Collapsed;
                El("txSetaAjS").Text = ajSobras ? "▾" : "▸";
                ResumoAjSobras();
            });
            foreach (string q in new[] { "ckLogoRepetir", "ckLogoGirar" })
                El(q).Click += new RoutedEventHandler((s, e) => ResumoAjSobras());
            foreach (string q in new[] { "tbMiniSang" })
                El(q).TextChanged += new TextChangedEventHandler((s, e) => ResumoAjSobras());
            ResumoAjSobras();
            foreach (string q in new[] { "rbTipoLogo", "rbTipoMini" })
                El(q).Checked += new RoutedEventHandler((s, e) => Ui.Seguro("tipo sobras", () => {
                    TrocarTipoSobras();
                }));
            Clique("btLogosLimpar", LimparSobras);
            Clique("btPreencher", PreencherSobras);
            // mudar o tamanho do logo refaz o resumo e, havendo logos, a lista
            El("tbLogoTam").TextChanged += new TextChangedEventHandler((s, e) => Ui.Seguro("logo tamanho", () => { ResumoAjSobras(); if (logos.Count > 0) ListaLogos(); }));

            Clique("btCorCorte", () => {
                Cdr.ExigirDoc();
                var n = Cdr.Escolher(corCorte ?? corCorteRef ?? SangriaCorte.CorCutContour());
                if (n != null) { corCorte = n; El("btCorCorte").Background = Ui.Pincel(Cdr.Hex(n)); }
            });
            Clique("btFundo", () => {
                Cdr.ExigirDoc();
                var n = Cdr.Escolher(corFundo ?? Cdr.App.CreateRGBColor(255, 255, 255));
                if (n != null)
                {
                    // Picking a colour also switches the background on, so the box is marked to
                    // match.
                    corFundo = n; fundo = true; MarcarFundo();
                    Desenhar();
                }
            });
            El("ckFundo").Click += new RoutedEventHandler((s, e) => Ui.Seguro("fundo", () => {
                fundo = El("ckFundo").IsChecked == true;
                // Checking the box with no colour chosen defaults to white. If creating it fails,
                // corFundo can stay null.
                if (fundo && corFundo == null) {
                    try { corFundo = Cdr.App.CreateRGBColor(255, 255, 255); } catch { }
                }
                MarcarFundo(); Desenhar();
            }));
            Zoom();

            // os dois botões do formato do canto
            Clique("btReto", () => { cantos = false; MarcarCantos(); Desenhar(); });
            Clique("btRedondo", () => { cantos = true; MarcarCantos(); Desenhar(); });
            Clique("btSalvarTam", SalvarTamanho);
            Clique("btApagarTam", ApagarTamanho);

            CarregarOpcoes();
            Tamanhos();
            // The sizes list is filled before this handler is attached, so loading it does not run
            // EscolherTamanho.
            El("cbTamanhos").SelectionChanged += new SelectionChangedEventHandler((s, e) => Ui.Seguro("tamanho", EscolherTamanho));
            // os dois números (espaço e folga) refazem o resumo ao sair do campo
            foreach (string q in new[] { "tbSp", "tbMg" })
                El(q).LostFocus += new RoutedEventHandler((s, e) => Resumo());
            // mudar o giro refaz o resumo
            El("cbGiro").SelectionChanged += new SelectionChangedEventHandler((s, e) => Resumo());
            foreach (string q in new[] { "rbRapido", "rbEquil", "rbMax" })
                El(q).Checked += new RoutedEventHandler((s, e) => Resumo());
            El("ckSangria").Click += new RoutedEventHandler((s, e) => Ui.Seguro("sobrepor", () => {
                SobreporSangria();
                res = null;          // o encaixe anterior deixa de valer
            }));
            foreach (string q in new[] { "cbGiro", "cbTamanhos" })
                SemRoda((object)El(q));                               // a roda do mouse não troca a escolha sem querer
            Abertos();
            Estado("pronto");
        }
    }
}
