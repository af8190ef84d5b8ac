/*
 * Builds the markup for the print-layout tool as plain XAML strings, plus the fields that hold the
 * window's live state. Corpo produces the small card shown in the host panel: a message and a
 * single button named btJanela. JanelaXaml assembles the full window: a status footer, a preview
 * card with zoom overlays and action buttons, and a scrolling settings column split into
 * collapsible sections. Some initial values in that markup come from Config when the string is
 * built. Abre emits the header button that each collapsible section starts with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Dwg = System.Drawing;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        public override string Titulo { get { return "Impressão"; } }
        /// <summary>
        /// Pluralises the piece count: 0 gives an empty subtitle, 1 gives "1 peça", 3 gives "3
        /// peças".
        /// </summary>
        public override string Sub { get { return pecas.Count == 0 ? "" : pecas.Count + (pecas.Count == 1 ? " peça" : " peças"); } }

        internal const string Prefixo = "Cartela ";
        const int BaseLogos = 1000000;
        const int BaseMini = 2000000;

        /// <summary>
        /// The card holds only the notice text and the btJanela button. The tool's working controls
        /// live in the markup JanelaXaml builds.
        /// </summary>
        protected override string Corpo
        {
            get
            {
                return Xb.Cartao(
                    "<StackPanel><TextBlock Text='A Impressão abre numa janela.' FontSize='12.5' FontWeight='Medium'/>" +
                    Xb.Linha(12, new[] { Xb.Bt("btJanela", "Abrir janela", "pri", "otimizar", null, true) }) + "</StackPanel>", null, "14", "0");
            }
        }

        /// <summary>
        /// Appends fragments to one StringBuilder and returns a single XAML string. Every Name must
        /// stay unique across the whole string, because duplicate names in one XAML namescope make
        /// parsing fail. The root DockPanel keeps its default LastChildFill, so the order of
        /// appends matters: the footer is docked first, and the Grid appended last takes all
        /// remaining space.
        /// </summary>
        string JanelaXaml()
        {
            // The root declares both the presentation and x namespaces, so the string can be
            // parsed with no outer document. Colours use DynamicResource, so they are resolved
            // from resources available at runtime rather than fixed here.
            var x = new StringBuilder("<DockPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Tag='BriveVo' Background='{DynamicResource CorFundo}'>");

            // rodapé com o estado
            x.Append("<Border DockPanel.Dock='Bottom' Background='{DynamicResource CorEscuro}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='0,1,0,0' Padding='18,9'>" +
                "<StackPanel Orientation='Horizontal'>" +
                "<Ellipse Name='ptStatus' Width='7' Height='7' Fill='" + Estilos.Apagado + "' VerticalAlignment='Center'/>" +
                "<TextBlock Name='txStatus' Margin='9,0,0,0' FontSize='12.5' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center' TextTrimming='CharacterEllipsis'/>" +
                "</StackPanel></Border>");

            // Three columns: the star column holds the preview (its Border sets no Grid.Column, so
            // it lands in column 0), an 18-wide gap, and a fixed 330-wide settings column. The
            // ScrollViewer opened later targets column 2.
            x.Append("<Grid Margin='18'><Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width='18'/><ColumnDefinition Width='330'/></Grid.ColumnDefinitions>");

            // The header, separator and bottom action bar are docked first, so 'zona' fills what
            // is left. The Replace calls patch Xb.Bt output and change every match, so they rely
            // on each button holding exactly one such tag; two TextBlocks would both get the name
            // txBtEnc. btParar and btNova share one Grid cell, with Parar collapsed at first.
            // Inside zona the ScaleTransform comes before the TranslateTransform, so offsets are
            // applied after scaling around the 0,0 origin. The overlays follow the drawing, so
            // they sit on top of it.
            x.Append("<Border Background='{DynamicResource CorCampo}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' CornerRadius='12'><DockPanel>" +
                "<Grid DockPanel.Dock='Top' Margin='16,12'>" +
                "<TextBlock Text='PRÉVIA' Style='{DynamicResource Rotulo}' VerticalAlignment='Center' Margin='0'/>" +
                "<StackPanel Orientation='Horizontal' HorizontalAlignment='Right'><StackPanel Name='pnNav' Orientation='Horizontal' Visibility='Collapsed'>" +
                "<Button Name='btAnt' Style='{DynamicResource Passo}' Height='20' Width='22'>" + Icones.Xaml("seta_esq", 12, "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}", "#1b1a18") + "</Button>" +
                "<TextBlock Name='txCart' Text='1 de 1' FontSize='11' FontWeight='SemiBold' Margin='6,0' VerticalAlignment='Center'/>" +
                "<Button Name='btProx' Style='{DynamicResource Passo}' Height='20' Width='22'>" + Icones.Xaml("seta_dir", 12, "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}", "#1b1a18") + "</Button>" +
                "</StackPanel></StackPanel></Grid>" +
                "<Border DockPanel.Dock='Top' Height='1' Background='{DynamicResource CorLinha}'/>" +
                "<Border DockPanel.Dock='Bottom' BorderBrush='{DynamicResource CorLinha}' BorderThickness='0,1,0,0' Padding='16,12'><StackPanel>" +
                "<ProgressBar Name='barra' Height='4' Maximum='1' Visibility='Collapsed' Margin='0,0,0,10'/>" +
                "<Grid Margin='0,0,0,12'><TextBlock Name='txMedida' FontSize='12.5' FontWeight='SemiBold'/>" +
                "<TextBlock Name='txAprov' FontSize='12.5' FontWeight='Bold' Foreground='{DynamicResource CorLaranja}' HorizontalAlignment='Right'/></Grid>" +
                Xb.Linha(0, new[] { Xb.Bt("btEncaixar", "Encaixar", "sec", "play", null, true).Replace("<TextBlock ", "<TextBlock Name='txBtEnc' "),
                          "<Grid>" + Xb.Bt("btParar", "Parar", "sec", "parar", null, true).Replace("<Button ", "<Button Visibility='Collapsed' ") +
                              Xb.Bt("btNova", "Nova seleção", "sec", "atualizar", "Começar outra cartela com as peças selecionadas agora no CorelDRAW", true) + "</Grid>",
                          Xb.Bt("btAplicar", "Aplicar", "pri", "aplicar", null, false) }) +
                Xb.Linha(8, new[] { Xb.Bt("btSalvar", "Salvar", "sec", "salvar", "Guardar este encaixe em Encaixes salvos", false),
                          Xb.Bt("btSalvos", "Encaixes salvos", "sec", "pasta", null, true) }) +
                "</StackPanel></Border>" +
                "<Grid Name='zona' Background='{DynamicResource CorCampo}' ClipToBounds='True' Cursor='Hand' " +
                "ToolTip='Roda do mouse: zoom · arrastar: mover · duplo clique: ver tudo'><ContentControl Name='desenho' Focusable='False' Margin='24' RenderTransformOrigin='0,0'>" +
                "<ContentControl.RenderTransform><TransformGroup><ScaleTransform/><TranslateTransform/></TransformGroup></ContentControl.RenderTransform></ContentControl>" +
                "<Border Name='pnSemCorte' Visibility='Collapsed' HorizontalAlignment='Center' VerticalAlignment='Center' Width='340' " +
                "Background='{DynamicResource CorEscuro}' BorderBrush='{DynamicResource CorLaranja}' BorderThickness='1' CornerRadius='12' Padding='18,16' " +
                "Cursor='Arrow' ToolTip='{x:Null}'><StackPanel>" +
                "<StackPanel Orientation='Horizontal'>" + Icones.Xaml("aviso", 16, "#ff9933", "#2d2b28") + "<TextBlock Text='Sua arte está sem linha de corte e sangria. Gostaria de adicionar?' " +
                "FontSize='13.5' FontWeight='SemiBold' Margin='8,0,0,0' VerticalAlignment='Center' TextWrapping='Wrap' Width='280'/></StackPanel>" +
                "<Grid Margin='0,14,0,0'><Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width='10'/><ColumnDefinition/></Grid.ColumnDefinitions>" +
                Xb.Bt("btSemCorteNao", "Não", "sec", null, null, true) +
                "<ContentControl Grid.Column='2' Focusable='False'>" + Xb.Bt("btSemCorteSim", "Sim, adicionar", "pri", null, null, true) + "</ContentControl></Grid>" +
                "</StackPanel></Border>" +
                "<Border Name='pnLendo' Visibility='Collapsed' HorizontalAlignment='Center' VerticalAlignment='Center' " +
                "Background='{DynamicResource CorEscuro}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' CornerRadius='12' Padding='18,12' IsHitTestVisible='False'>" +
                "<StackPanel Orientation='Horizontal'>" +
                "<Path Width='18' Height='18' Stretch='Uniform' Stroke='#ff9933' StrokeThickness='2.4' StrokeStartLineCap='Round' StrokeEndLineCap='Round' " +
                "Data='M 9,1.5 A 7.5,7.5 0 1 1 1.5,9' RenderTransformOrigin='0.5,0.5'>" +
                "<Path.RenderTransform><RotateTransform/></Path.RenderTransform>" +
                "<Path.Triggers><EventTrigger RoutedEvent='FrameworkElement.Loaded'><BeginStoryboard><Storyboard RepeatBehavior='Forever'>" +
                "<DoubleAnimation Storyboard.TargetProperty='RenderTransform.(RotateTransform.Angle)' From='0' To='360' Duration='0:0:0.9'/>" +
                "</Storyboard></BeginStoryboard></EventTrigger></Path.Triggers></Path>" +
                "<TextBlock Text='Reconhecendo as peças…' FontSize='13.5' FontWeight='SemiBold' Margin='10,0,0,0' VerticalAlignment='Center'/></StackPanel></Border>" +
                "<Border Name='pnFeito' Visibility='Collapsed' HorizontalAlignment='Center' VerticalAlignment='Center' " +
                "Background='{DynamicResource CorEscuro}' BorderBrush='#5fd389' BorderThickness='1' CornerRadius='12' Padding='18,12' IsHitTestVisible='False'>" +
                "<StackPanel Orientation='Horizontal'><TextBlock Text='✓' FontSize='15' FontWeight='Bold' Foreground='#5fd389' VerticalAlignment='Center'/>" +
                "<TextBlock Text='Corte e sangria adicionados' FontSize='13.5' FontWeight='SemiBold' Margin='8,0,0,0' VerticalAlignment='Center'/></StackPanel></Border></Grid>" +
                "</DockPanel></Border>");

            // Horizontal scrolling is disabled, so children are measured to the column's width.
            // Because of that, wrapping texts such as txAlerta and txLogDica wrap instead of
            // stretching the panel.
            x.Append("<ScrollViewer Grid.Column='2' VerticalScrollBarVisibility='Auto' HorizontalScrollBarVisibility='Disabled'><StackPanel Margin='0,0,6,0'>");

            // peças lidas do CorelDRAW
            x.Append("<Grid><TextBlock Name='txPecas' Text='Nenhuma peça' FontSize='13' FontWeight='SemiBold' VerticalAlignment='Center'/>" +
                "<Button Name='btAtualizar' Style='{DynamicResource Bt}' HorizontalAlignment='Right' Padding='12,0' ToolTip='Ler de novo as peças selecionadas no CorelDRAW'>" +
                "<StackPanel Orientation='Horizontal'>" + Icones.Xaml("atualizar", 14, "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}", "{Binding Background, RelativeSource={RelativeSource AncestorType=Button}}") + "<TextBlock Text='Atualizar' Margin='6,0,0,0' VerticalAlignment='Center'/></StackPanel></Button></Grid>" +
                "<Border Name='pnAlerta' Visibility='Collapsed' Background='#33261a' BorderBrush='#99ff9933' BorderThickness='1' CornerRadius='8' Padding='10,8' Margin='0,12,0,0'>" +
                "<Grid><TextBlock Name='txAlerta' FontSize='11' TextWrapping='Wrap' Margin='0,0,56,0' VerticalAlignment='Center'/>" +
                "<Grid HorizontalAlignment='Right' VerticalAlignment='Center'>" +
                Xb.Link("btMostrarPerto", "Mostrar") + "</Grid></Grid></Border>");

            // The width and height fields default to 84 and 35 cm, and the label notes that a
            // height of 0 means a roll. The trailing Replace shrinks the bottom margin of the
            // Xb.Par output from 12 to 6, bringing it closer to the page-size link. If Xb.Par ever
            // stops emitting that exact margin text, the Replace silently does nothing.
            x.Append(Xb.Secao("Material", null, null, 14, false) +
                "<Grid Margin='0,0,0,10'><Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width='8'/><ColumnDefinition Width='Auto'/><ColumnDefinition Width='6'/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>" +
                "<ComboBox Name='cbTamanhos' ToolTip='Tamanhos salvos (largura × altura)'/>" +
                "<ContentControl Grid.Column='2' Focusable='False'>" + Xb.BtIc("btSalvarTam", "salvar", "Salvar este tamanho", false) + "</ContentControl>" +
                "<ContentControl Grid.Column='4' Focusable='False'>" + Xb.BtIc("btApagarTam", "lixeira", "Tirar da lista", false) + "</ContentControl></Grid>" +
                Xb.Par(Xb.Rot("Largura", null), Xb.Campo("tbW", "84", "cm", 0, double.NaN, null), Xb.Rot("Altura", "(0 = rolo)"), Xb.Campo("tbH", "35", "cm", 0, double.NaN, null), 0).Replace("Margin='0,0,0,12'", "Margin='0,0,0,6'") +
                "<Grid>" + Xb.Link("btPagina", "Tamanho da página") + "</Grid>");
            // Each collapsible section is an Abre header followed right away by a StackPanel that
            // starts collapsed. The defaults use a comma as the decimal mark ("0,02" mm). cbGiro
            // gets one item per entry in Giros and starts on the fourth one. The time selector
            // offers 30 s, 1 min and 5 min.
            x.Append(Abre("btAbreEnc", "ENCAIXE", "txEncResumo", "txSetaEnc") +
                "<StackPanel Name='pnEncaixe' Visibility='Collapsed' Margin='0,12,0,0'>" +
                Xb.Par(Xb.Rot("Entre peças", null), Xb.Campo("tbSp", "0,02", "mm", 0, double.NaN, null), Xb.Rot("Margem", null), Xb.Campo("tbMg", "1", "mm", 0, double.NaN, null), 0) +
                Xb.Um(Xb.Rot("Giro", null), "<ComboBox Name='cbGiro' SelectedIndex='3'>" + string.Join("", Giros.Select(g => "<ComboBoxItem Content='" + g + "'/>")) + "</ComboBox>", 12) +
                Xb.Um(Xb.Rot("Tempo", null), Xb.Seletor("esforco", new[] { "rbRapido", "rbEquil", "rbMax" }, new[] { "30 s", "1 min", "5 min" }, 1, 32), 12) +
                Xb.Check("ckSangria", "Sobrepor sangria", false, null) +
                Xb.Check("ckConferir", "Conferir linhas de corte", true, null) + "</StackPanel>");
            // listaPecas is left empty here. The piece list is supplied as content of this
            // ContentControl after the markup is built.
            x.Append(Abre("btAbrePec", "PEÇAS", "txPecasInfo", "txSetaPec") +
                "<StackPanel Name='pnPecas' Visibility='Collapsed' Margin='0,12,0,0'>" +
                "<ContentControl Name='listaPecas' Focusable='False'/></StackPanel>");
            // Only a stored value of exactly "mini" selects Mini Plate; a missing key or any other
            // value falls back to Logo. The flag sets the selector's starting index, the tip text,
            // which Config key fills the size field, and whether pnMiniOpc starts visible. Since
            // it is baked into the string, switching type later has to update those live elements
            // directly.
            bool sobraMini = Config.Ler("imp_sobra_tipo", "logo") == "mini";
            // The tip text goes through Ui.Esc before landing in an attribute. The size field
            // takes its default from mini_largura ("7") or imp_logo_tam ("5"), matching the
            // tooltip's 7 cm and 5 cm. The repeat and free-rotation checkboxes count as checked
            // only when their stored value is "1", and both default to "1". The Ajustes link
            // mirrors an Abre header but keeps 0,10 top margin, its own arrow txSetaAjS, and a
            // collapsed pnAjSobras.
            x.Append(Abre("btAbreLog", "LOGOS E MINI PLATES", "txLogResumo", "txSetaLog") +
                "<StackPanel Name='pnLogos' Visibility='Collapsed' Margin='0,12,0,0'>" +
                "<StackPanel Margin='0,0,0,12'>" + Xb.Seletor("sobraTipo", new[] { "rbTipoLogo", "rbTipoMini" }, new[] { "Logo", "Mini Plate" }, sobraMini ? 1 : 0, 30) + "</StackPanel>" +
                "<TextBlock Name='txLogDica' Text='" + Ui.Esc(DicaSobras(sobraMini)) + "' Style='{DynamicResource Dica}' TextWrapping='Wrap' Margin='0,0,0,10'/>" +
                "<ContentControl Name='listaLogos' Focusable='False'/>" +
                Xb.Linha(6, new[] { Xb.Bt("btLogosSel", "Usar seleção", "sec", "importar", "Logo: cada grupo selecionado vira um logo. Mini Plate: cada peça selecionada vira um mini liso com sangria.", true),
                    Xb.Bt("btLogosLimpar", "Limpar", "sec", "lixeira", "Tirar da lista só os desta aba (os logos ou os minis)", true) }) +
                "<Button Name='btAjSobras' Style='{DynamicResource Link}' HorizontalContentAlignment='Stretch' Margin='0,10,0,0' ToolTip='Tamanho, giro e repetição'><Grid>" +
                "<Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>" +
                "<TextBlock Text='Ajustes' FontSize='12' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center'/>" +
                "<TextBlock Name='txAjSobras' Grid.Column='1' Margin='10,0' FontSize='11' Foreground='#7d7973' VerticalAlignment='Center' TextTrimming='CharacterEllipsis'/>" +
                "<TextBlock Name='txSetaAjS' Grid.Column='2' Text='▸' FontSize='12' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center'/></Grid></Button>" +
                "<StackPanel Name='pnAjSobras' Visibility='Collapsed'>" +
                "<Grid Margin='0,12,0,0'><Grid.ColumnDefinitions><ColumnDefinition Width='96'/><ColumnDefinition/></Grid.ColumnDefinitions>" +
                Xb.Rot("Tamanho", null).Replace("Margin='0,0,0,4'", "Margin='0' VerticalAlignment='Center'") +
                "<ContentControl Grid.Column='1' Focusable='False'>" + Xb.Campo("tbLogoTam", sobraMini ? Config.Ler("mini_largura", "7") : Config.Ler("imp_logo_tam", "5"), "cm", 0.5, 0.5,
                    "Lado maior, já com a sangria (logo 5 cm, mini 7 cm por padrão). A distância entre logos, minis e peças é a mesma do encaixe (Entre peças).") + "</ContentControl></Grid>" +
                "<StackPanel Name='pnMiniOpc' Margin='0,12,0,0' Visibility='" + (sobraMini ? "Visible" : "Collapsed") + "'>" +
                Xb.Par(Xb.Rot("Sangria", null), Xb.Campo("tbMiniSang", Config.Ler("mini_sang", "2"), "mm", 0, double.NaN, "Sangria do mini, em volta da linha de corte nova"),
                    Xb.Rot("Alisar", null), Xb.Campo("tbMiniAlisar", Config.Ler("mini_alisar", "1,5"), "mm", 0, double.NaN,
                        "Entalhes, cortinhos e furos menores que isso (no tamanho do mini) somem do corte"), 0) + "</StackPanel>" +
                "<StackPanel Margin='0,12,0,0'>" +
                Xb.Check("ckLogoRepetir", "Repetir até completar", Config.Ler("imp_logo_rep", "1") == "1", null) +
                Xb.Check("ckLogoGirar", "Giro livre (como no encaixe)", Config.Ler("imp_logo_gir", "1") == "1", null) + "</StackPanel></StackPanel>" +
                Xb.Linha(2, new[] { Xb.Bt("btPreencher", "Preencher sobras", "pri", "aplicar", "Coloca os logos e minis nos espaços vazios da cartela encaixada", true) }) + "</StackPanel>");
            // The three cut-related checkboxes start ticked. The corner choice is shown by two
            // buttons rather than a control with a selected state. btRedondo starts with Tag 'sel'
            // and the orange background, marking rounded corners as the initial choice. The guides
            // checkbox is ticked only when imp_ocultar_guias holds "1".
            x.Append(Xb.Secao("Cartela", null, null, 18, false) +
                Xb.Check("ckSep", "Impressão e corte separados", true, null) +
                Xb.Check("ckMarcas", "Marcas de corte", true, null) +
                Xb.Check("ckCorteCart", "Corte da cartela", true, null) +
                // mesma fileira: corte | fundo | cantos
                "<Grid Margin='0,6,0,0'><Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition/><ColumnDefinition/></Grid.ColumnDefinitions>" +
                "<StackPanel HorizontalAlignment='Left'>" + Xb.Rot("Corte", null) +
                Xb.Cor("btCorCorte", "#e6007e", 30, "Cor da linha de corte", false) + "</StackPanel>" +
                "<StackPanel Grid.Column='1' HorizontalAlignment='Left'>" + Xb.Rot("Fundo", null) +
                "<StackPanel Orientation='Horizontal'><CheckBox Name='ckFundo' VerticalAlignment='Center' Margin='0,0,8,0' ToolTip='Cartela com cor de fundo'/>" +
                Xb.Cor("btFundo", "#ffffff", 30, "Escolher a cor de fundo", false) + "</StackPanel></StackPanel>" +
                "<StackPanel Grid.Column='2'>" + Xb.Rot("Cantos", null) +
                "<StackPanel Orientation='Horizontal'><Button Name='btReto' Style='{DynamicResource Amostra}' Width='30' Height='30' Background='{DynamicResource CorCartao}' ToolTip='Cantos retos'>" +
                "<Border Width='14' Height='14' Background='{DynamicResource CorSuave}'/></Button>" +
                "<Border Width='8'/>" +
                "<Button Name='btRedondo' Style='{DynamicResource Amostra}' Width='30' Height='30' Background='{DynamicResource CorLaranjaFundo}' Tag='sel' ToolTip='Cantos arredondados'>" +
                "<Border Width='14' Height='14' Background='{DynamicResource CorLaranja}' CornerRadius='5,0,0,0'/></Button></StackPanel></StackPanel></Grid>" +
                "<Grid Name='pnGuias' Margin='0,12,0,0'><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition Width='14'/><ColumnDefinition/></Grid.ColumnDefinitions>" +
                "<StackPanel HorizontalAlignment='Left'>" + Xb.Rot("Guia", null) + Xb.Cor("btCorGuia", "#31b25e", 30, "Cor da linha guia", false) + "</StackPanel>" +
                "<CheckBox Name='ckOcultarGuias' Grid.Column='2' VerticalAlignment='Bottom' Margin='0,0,0,6' IsChecked='" + (Config.Ler("imp_ocultar_guias", "0") == "1" ? "True" : "False") + "' ToolTip='Esconde as linhas guias na prévia e deixa a camada das guias oculta na cartela aplicada'><TextBlock Text='Ocultar linhas guia'/></CheckBox></Grid>");
            // Closes, in reverse order, the settings StackPanel, the ScrollViewer, the
            // three-column Grid and the root DockPanel. The preview Border was already closed
            // within its own append.
            x.Append("</StackPanel></ScrollViewer></Grid></DockPanel>");
            return x.ToString();
        }

        const string C_IMP = "Cartela - Impressao", C_GUIAS = "Cartela - Guias",
                     C_CORTE = "Cartela - Linha de corte", C_MARCAS = "Cartela - Marcas";
        const double Fio = 0.0762;

        // estado da janela
        int numeroAplicacao;
        Resultado res;
        int cartela;
        CancellationTokenSource cts;
        bool rodando;
        /// <summary>
        /// conteudo and janela are dynamic, so member access on them is resolved at runtime and is
        /// not checked when compiling.
        /// </summary>
        object paginaPecas, corCorte, corFundo, corCorteRef, corGuiaRef; dynamic conteudo, janela;
        bool encAberto, pecAberto, logAberto;
        string memArq;
        double zx = 1, zy = 1;
        bool arrastando;
        double ax0, ay0, zx0, zy0;
        bool preenchendo;
        bool fundo, mostrarPerto, lendo;
        object vigia;
        bool ocupado;
        bool mostrarTodas;
        bool animarMontagem;
        int miniSeq, logoSeq;
        bool calculandoMini;
        Dictionary<int, List<Sobras.Colocacao>> sobras;
        Resultado sobrasDe;
        int[] sobrasCont;
        bool ajSobras;
        string tipoSobras;
        bool pulsarPrevia;
        bool animarLogos;
        object cargaRelogio;
        bool calculandoSobras;
        object corGuia;

        /// <summary>
        /// Returns a header button with a title, a summary TextBlock and an arrow ▸. The summary
        /// sits in the star column and is trimmed with an ellipsis and never wraps, so a long
        /// summary cannot push the arrow out. The three names are for the caller to address. The
        /// text is concatenated raw into single-quoted attributes, so no argument may contain an
        /// apostrophe or XML markup characters, or the string stops parsing. The section body is
        /// not included; callers append their own collapsed panel right after.
        /// </summary>
        static string Abre(string nome, string titulo, string resumo, string seta)
        {
            return "<Button Name='" + nome + "' Style='{DynamicResource Link}' HorizontalContentAlignment='Stretch' Margin='0,18,0,0'><Grid>" +
                "<Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>" +
                "<TextBlock Text='" + titulo + "' Style='{DynamicResource TituloSecao}'/>" +
                "<TextBlock Name='" + resumo + "' Grid.Column='1' Margin='10,0' FontSize='11' FontWeight='Normal' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap'/>" +
                "<TextBlock Name='" + seta + "' Grid.Column='2' Text='▸' FontSize='13' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center'/></Grid></Button>";
        }
    }
}
