using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace BriveVo
{
    internal static class BarraLateral
    {
        // ------- barra de ferramentas dentro de uma barra ACOPLADA ao Corel -------
        private const string NomeBarra = "BriveVo";

        // as ferramentas rápidas ficam na lateral do painel; a barra do CorelDRAW
        // só aparece quando pedida
        public static bool NoPainel { get { return true; } }

        /// <summary>
        /// Each row is name, icon, tooltip. The name must match a name wired in Ligar, and row
        /// order is the top-to-bottom order of the buttons.
        /// </summary>
        private static readonly string[][] Botoes = new string[][]
        {
            // nome do botão | ícone | tooltip
            new[] { "bCurvas", "converte_curvas", "Curvas · converte a seleção em curvas (um clique)" },
            new[] { "bUnir", "nos_unir", "Unir nós · junta as pontas abertas próximas" },
            new[] { "bSeparar", "nos_separar", "Separar nós · quebra nos nós selecionados (ou separa as partes da curva)" },
            new[] { "bClip", "powerclip", "PowerClip · clique para Adicionar, Limpar ou Separar" },
        };

        /// <summary>Conteúdo dos botões (sem janela, sem arraste). Só os ícones.</summary>
        public static string Xaml(bool painel)
        {
            // The root declares the XAML namespaces so the string can be parsed as standalone
            // XAML.
            var sb = new System.Text.StringBuilder(
                "<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Margin='2,4,2,4' Background='Transparent'>");
            foreach (var b in Botoes)
            {
                // o PowerClip anuncia o submenu escondido com um triângulo no canto
                bool menu = b[0] == "bClip";
                // Only the tooltip is escaped for the single-quoted attribute, so the name and
                // icon columns must stay plain identifiers without quotes.
                sb.Append(
                    "<Button Name='" + b[0] + "' Width='34' Height='34' Margin='0,1' Cursor='Hand' " +
                    "ToolTip='" + Ui.Esc(b[2]) + "' Focusable='False'>" +
                    "<Button.Template><ControlTemplate TargetType='Button'>" +
                    "<Border Name='bd' Background='Transparent' CornerRadius='6'>" +
                    "<Grid><Border HorizontalAlignment='Center' VerticalAlignment='Center'>" +
                    Icones.Xaml(b[1], 22, Estilos.Laranja, "#2b2a28") + "</Border>" +
                    (menu ? "<Path Data='M0,5 L5,5 L5,0 Z' Fill='{DynamicResource CorLaranja}' " +
                            "HorizontalAlignment='Right' VerticalAlignment='Bottom' Margin='0,0,3,3'/>" : "") +
                    "</Grid></Border>" +
                    // hover/pressionado no mesmo tom cobre do painel
                    "<ControlTemplate.Triggers>" +
                    "<Trigger Property='IsMouseOver' Value='True'><Setter TargetName='bd' Property='Background' Value='#4d3a26'/></Trigger>" +
                    "<Trigger Property='IsPressed' Value='True'><Setter TargetName='bd' Property='Background' Value='#6a4a2a'/></Trigger>" +
                    "</ControlTemplate.Triggers>" +
                    "</ControlTemplate></Button.Template></Button>");
            }
            sb.Append("</StackPanel>");
            return sb.ToString();
        }

        /// <summary>Solta a barra lateral: grava o modo, mostra a barra do
        /// CorelDRAW (criando-a se preciso) e a deixa flutuante.</summary>
        public static void Soltar()
        {
            // The mode is saved before any COM call, so it stays "solta" even if showing the bar
            // fails.
            Config.Gravar("barra_modo", "solta");
            try
            {
                dynamic cbs = Painel.Corel.App.CommandBars;
                // If the bar is missing, the forced GarantirVisivel call creates it. CommandBars
                // and its count are then read again so the new bar is included in the search.
                dynamic barra = AcharBarra(cbs, (int)cbs.Count);
                if (barra == null)
                {
                    GarantirVisivel(true);
                    cbs = Painel.Corel.App.CommandBars;
                    barra = AcharBarra(cbs, (int)cbs.Count);
                }
                if (barra != null)
                {
                    barra.Visible = true;
                    // This runs after the forced call has docked the bar at the left, so the
                    // floating position replaces that docking.
                    try { barra.Position = 4; } catch { } // flutuante
                }
            }
            catch (Exception ex) { Log.Erro("barra: soltar", ex); }

            // The panel refresh runs even when the COM steps failed and were only logged.
            if (Painel.Atual != null) Painel.Atual.AtualizarBarraPainel();

            Painel.Status("Barra solta: arraste e encaixe onde quiser no CorelDRAW.", Estilos.Verde, false);
        }

        /// <summary>Volta ao padrão: grava o modo, avisa o painel e esconde a
        /// barra do CorelDRAW.</summary>
        public static void Fixar()
        {
            Log.Info("barra: encaixar de volta no painel");
            Config.Gravar("barra_modo", "painel");
            // The panel is updated right away, while hiding the CorelDRAW bar is deferred below.
            if (Painel.Atual != null) Painel.Atual.AtualizarBarraPainel();

            // esconde a barra do CorelDRAW pelo dispatcher (ou direto, se falhar)
            System.Action esconder = delegate
            {
                try
                {
                    dynamic cbs = Painel.Corel.App.CommandBars;
                    dynamic barra = AcharBarra(cbs, (int)cbs.Count);
                    if (barra != null) barra.Visible = false;
                }
                catch (Exception ex) { Log.Erro("barra: fixar", ex); }
            };
            // BeginInvoke queues the hide to run after the current handler returns. If queuing
            // throws, the bar is hidden synchronously instead.
            try { System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(esconder); }
            catch { esconder(); }
            Painel.Status("Ferramentas rápidas de volta na lateral do painel.", Estilos.Verde, false);
        }

        /// <summary>Faixa de 14px na borda esquerda do painel: um botão que traz
        /// as ferramentas rápidas de volta, com hover no tom cobre do app.</summary>
        public static string XamlAba()
        {
            return "<Button xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
                "xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Name='bTrazer' Width='14' " +
                "Cursor='Hand' Focusable='False' VerticalAlignment='Stretch' " +
                "ToolTip='Trazer as ferramentas rápidas (Curvas, nós, PowerClip) de volta para a lateral do painel'>" +
                "<Button.Template><ControlTemplate TargetType='Button'>" +
                "<Border Name='bd' Background='{DynamicResource CorEscuro}'>" +
                // chevron claro (‹) no topo da faixa: sinaliza que "isto traz de volta"
                "<Path Data='M5,0 L1,4 L5,8' Width='6' Height='8' Stroke='{DynamicResource CorSuave}' StrokeThickness='1.5' " +
                "StrokeStartLineCap='Round' StrokeEndLineCap='Round' StrokeLineJoin='Round' " +
                "VerticalAlignment='Top' HorizontalAlignment='Center' Margin='0,14,0,0'/>" +
                "</Border>" +
                "<ControlTemplate.Triggers>" +
                "<Trigger Property='IsMouseOver' Value='True'>" +
                "<Setter TargetName='bd' Property='Background' Value='#4d3a26'/>" +
                "</Trigger>" +
                "</ControlTemplate.Triggers>" +
                "</ControlTemplate></Button.Template></Button>";
        }

        /// <summary>
        /// Wires the toolbar buttons. Every tool runs through Executar, so the licence check
        /// applies to each of them.
        /// </summary>
        public static void Ligar(object raiz)
        {
            Ui.Clique(raiz, "bCurvas", delegate { Executar(raiz, "bCurvas", Curvas.Converter); });
            Ui.Clique(raiz, "bUnir", delegate { Executar(raiz, "bUnir", Nos.Unir); });
            Ui.Clique(raiz, "bSeparar", delegate { Executar(raiz, "bSeparar", Nos.Separar); });
            // The button is looked up once, so the menu and its placement both use the same
            // element.
            var bt = Ui.Achar(raiz, "bClip");
            // Opening the menu is not licence-checked. The check happens when a menu item runs.
            Ui.Clique(raiz, "bClip", delegate
            {
                // o clique abre o submenu (Adicionar/Limpar/Separar)
                Ui.Menu(bt, new System.Collections.Generic.List<System.Tuple<string, string, System.Action, bool>>
                {
                    System.Tuple.Create("Adicionar ao PowerClip", "pc_adicionar", new System.Action(delegate { Executar(raiz, "bClip", PowerClip.Adicionar); }), false),
                    System.Tuple.Create("Limpar PowerClip", "pc_limpar", new System.Action(delegate { Executar(raiz, "bClip", PowerClip.Limpar); }), false),
                    System.Tuple.Create("Separar PowerClip", "pc_separar", new System.Action(delegate { Executar(raiz, "bClip", PowerClip.Separar); }), false),
                });
                // o ContextMenu abriria perto do mouse — ancora no botão, abrindo à direita
                try { dynamic m = bt.ContextMenu; m.PlacementTarget = bt; m.Placement = ((dynamic)System.Enum.ToObject(((dynamic)m.Placement).GetType(), 4)); m.IsOpen = true; } catch (Exception exm) { Log.Erro("menu powerclip", exm); }
            });
        }

        /// <summary>
        /// Runs a tool only with a valid licence. Without a panel, the last status message the tool
        /// produces is shown in a balloon on the button.
        /// </summary>
        private static void Executar(object raiz, string botao, Action a)
        {
            // Without a licence the tool never runs. The method returns after the warning.
            if (!Licenca.Liberado)
            {
                // sem licença: avisa no balão do botão e leva ao painel,
                // onde o Ativar licença está visível
                Balao(Ui.Achar(raiz, botao), Licenca.Resumo() + ". Ative sua licença no painel do BriveVo.", Estilos.Vermelho);
                if (Painel.Atual != null)
                    Ui.Seguro("licença", delegate { Painel.Atual.MostrarFerramenta(Painel.Atual.TelaLicenca(), null); });
                return;
            }
            // When a panel exists, messages go to its status line and no balloon is shown.
            if (Painel.Atual != null) { Ui.Seguro("barra " + botao, a); return; }
            // barra acoplada: as mensagens do app vão para o balãozinho do botão
            string ultima = null, cor = null;
            var antes = Painel.Espelho;
            // The chained mirror records the latest text and colour and still forwards them to any
            // earlier mirror.
            Painel.Espelho = (t, c) => { ultima = t; cor = c; if (antes != null) antes(t, c); };
            // The finally block restores the earlier mirror even if the tool throws, so the
            // capture never stays hooked.
            try { Ui.Seguro("barra " + botao, a); }
            finally { Painel.Espelho = antes; }
            // Only the last message is shown. If the tool reported nothing, no balloon appears.
            if (!string.IsNullOrEmpty(ultima)) Balao(Ui.Achar(raiz, botao), ultima, cor);
        }

        /// <summary>
        /// Shows a tooltip balloon for 4 seconds. Any failure is logged and never propagates to the
        /// caller.
        /// </summary>
        private static void Balao(object alvo, string texto, string cor)
        {
            try
            {
                // A null colour falls back to Estilos.Suave for the border.
                dynamic tt = Ui.Parse(
                    "<ToolTip xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
                    "xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' MaxWidth='260' " +
                    "Background='{DynamicResource CorCartao}' BorderBrush='" + (cor ?? Estilos.Suave) + "' " +
                    "BorderThickness='1' Padding='10,6'>" +
                    "<TextBlock Text='" + Ui.Esc(texto) + "' Foreground='{DynamicResource CorTexto}' " +
                    "FontSize='12.5' TextWrapping='Wrap'/></ToolTip>");
                tt.PlacementTarget = alvo;
                // The enum value is built from the runtime type of the current Placement, so the
                // code needs no compile-time reference to that enum type.
                tt.Placement = ((dynamic)System.Enum.ToObject(((dynamic)tt.Placement).GetType(), 4)); // à direita do botão
                tt.IsOpen = true;
                var t = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
                // The timer stops on its first tick, so the balloon is closed exactly once. An
                // error while closing it is ignored.
                t.Tick += (s, e) => { t.Stop(); try { tt.IsOpen = false; } catch { } };
                t.Start();
            }
            catch (Exception ex) { Log.Erro("barra lateral: aviso", ex); }
        }

        /// <summary>Barra por nome nos dois campos que o Corel usa: Name (nome
        /// interno) e NameLocal (o título visível, como aparece no menu Janela).</summary>
        private static dynamic AcharBarra(dynamic cbs, int n)
        {
            // The COM collection is 1-based, so the loop runs from 1 to n inclusive. The caller
            // supplies n and must read it again after adding a bar.
            for (int i = 1; i <= n; i++)
            {
                dynamic b = Cdr.Item(cbs, i);
                string name = "", nameloc = "";
                // A property that throws is treated as empty, so that bar simply does not match.
                // The comparison ignores case, and the first match wins.
                try { name = (string)b.Name ?? ""; } catch { }
                try { nameloc = (string)b.NameLocal ?? ""; } catch { }
                if (string.Equals(name, NomeBarra, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(nameloc, NomeBarra, StringComparison.OrdinalIgnoreCase))
                    return b;
            }
            // Null means no bar was found. Soltar then creates it, and the other callers skip it.
            return null;
        }

        /// <summary>Estado de uma barra para o Log (visível, posição, tamanho, nº de
        /// controles e se o controle WPF foi criado).</summary>
        private static string Estado(dynamic cb)
        {
            var sb = new System.Text.StringBuilder();
            // Each property is read separately so one failing read does not hide the others. Only
            // a failed Visible read is reported; the rest are left out.
            try { sb.Append("visível=" + ((bool)cb.Visible)); } catch (Exception e) { sb.Append("visível=? (" + e.Message + ")"); }
            try { sb.Append(" posição=" + ((int)cb.Position) + " (0 = esquerda)"); } catch { }
            try { sb.Append(" tamanho=" + ((int)cb.Width) + "x" + ((int)cb.Height)); } catch { }
            try { sb.Append(" controles=" + ((int)cb.Controls.Count)); } catch { }
            sb.Append(" controle WPF criado=" + BarraUI.Carregada);
            return sb.ToString();
        }

        /// <summary>Acha (ou cria) a barra do CorelDRAW e ajusta a visibilidade.
        /// Com as ferramentas no painel e sem `forcar`, esconde a barra; `forcar` =
        /// pedido explícito do menu "Barra lateral" → mostra e encaixa à esquerda.</summary>
        public static void GarantirVisivel(bool forcar = false)
        {
            try
            {
                dynamic cbs = Painel.Corel.App.CommandBars;
                int total = (int)cbs.Count;
                dynamic cb = AcharBarra(cbs, total);
                if (cb == null)
                {
                    Log.Info("barra lateral: a barra 'BriveVo' não existe entre as " + total + " barras do CorelDRAW; criando");
                    // Any failure during creation is logged and ends the method, with no
                    // visibility adjustment afterwards.
                    try
                    {
                        // cria encaixada à esquerda (0) e põe o controle WPF antes de mostrar
                        cb = cbs.Add(NomeBarra, 0, false);
                        cb.Controls.AddCustomControl("BriveVo.BarraUI", typeof(BarraUI).Assembly.Location, 0, false);
                        cb.Visible = true;
                        Log.Info("barra lateral: criada · " + Estado(cb));
                    }
                    catch (Exception ex) { Log.Erro("barra lateral: criar", ex); return; }
                }
                Log.Info("barra lateral: achada · " + Estado(cb));

                // com as ferramentas no painel, o ESCONDER é automático e o MOSTRAR
                // só com ação do usuário (menu "Barra lateral")
                if (NoPainel && !forcar)
                {
                    try { if ((bool)cb.Visible) cb.Visible = false; }
                    catch (Exception ex) { Log.Info("barra lateral: não consegui esconder: " + ex.Message); }
                    return;
                }

                // barra já confirmada ("ok2"): só registra a volta para o painel
                // quando ela foi fechada
                if (!forcar && Config.Ler("barra_lateral", "") == "ok2")
                {
                    bool vis = true;
                    try { vis = (bool)cb.Visible; } catch { }
                    if (!vis) { Config.Gravar("barra_modo", "painel"); Log.Info("barra lateral: barra do Corel fechada, volta para o painel"); }
                    return;
                }

                // garante a barra visível
                try { if (!(bool)cb.Visible) cb.Visible = true; } catch (Exception ex) { Log.Info("barra lateral: não consegui mostrar: " + ex.Message); }
                // Position 0 docks the bar at the left, and it is only written when different.
                try { if ((int)cb.Position != 0) cb.Position = 0; } // encaixa à esquerda
                catch (Exception ex) { Log.Info("barra lateral: não consegui encaixar à esquerda: " + ex.Message); }

                // a marca "ok2" só é gravada quando a barra ficou visível
                bool jaVisivel = false;
                // Visible is read back after being set, so "ok2" is saved only if the change
                // really took. A failed read counts as not visible.
                try { jaVisivel = (bool)cb.Visible; } catch { }
                Log.Info("barra lateral: depois de ajustar · " + Estado(cb));
                if (jaVisivel) Config.Gravar("barra_lateral", "ok2");
            }
            catch (Exception ex) { Log.Erro("barra lateral visível", ex); }
        }
    }
}
