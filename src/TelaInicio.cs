/*
 * Builds the home screen as XAML text. A fixed shell provides slots for a sidebar, a header, a
 * body and a footer notice. Xaml fills the body: a scroll area holding empty named placeholders
 * for the license, update and library strips, followed by collapsible sections of feature cards.
 * It walks the static Secoes array, asks SecoesFechadas whether each section starts collapsed,
 * renders each card through QuadroXaml, and wraps the result in the entry animation that Entrada
 * picks from Movimento.Atual. The three Faixa methods return standalone fragments whose kinds
 * match those placeholder names, and user text goes through Ui.Esc before landing in single-quoted
 * attributes.
 */
using System;
using System.Collections.Generic;

namespace BriveVo {

  internal static class TelaInicio {

    /// <summary>
    /// Casca XAML fixa da tela inicial: barra lateral, cabeçalho (cab), corpo (host) e rodapé de aviso.
    /// </summary>
    public const string XamlCasca =
          "<Grid xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Background='{DynamicResource CorFundo}'>\n"
        // a barra lateral fica à esquerda; cabeçalho, corpo e rodapé ficam à direita dela
        + " <Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/></Grid.ColumnDefinitions>\n"
        + " <Border Name='barraPainelBorda' Background='{DynamicResource CorEscuro}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='0,0,1,0' Visibility='Collapsed'>"
        + "<ContentControl Name='barraPainel' Focusable='False' VerticalContentAlignment='Stretch'/></Border>\n"
        + " <Grid Grid.Column='1'>\n"
        + "  <Grid.RowDefinitions><RowDefinition Height='Auto'/><RowDefinition Height='*'/><RowDefinition Height='Auto'/></Grid.RowDefinitions>\n"
        + "  <ContentControl Name='cab' Focusable='False'/>\n"
        + "  <ContentControl Name='host' Grid.Row='1' Focusable='False'/>\n"
        // rodapé de aviso (oculto até haver aviso): ponto, texto e botão de fechar
        + "  <Border Name='rodape' Grid.Row='2' Visibility='Collapsed' Background='{DynamicResource CorEscuro}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='0,1,0,0' Padding='16,8'>\n"
        + "    <Grid><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>\n"
        + "      <Ellipse Name='rodapePonto' Width='7' Height='7' Fill='#4cc38a' VerticalAlignment='Top' Margin='0,5,0,0'/>\n"
        + "      <TextBlock Name='rodapeTxt' Grid.Column='1' Margin='8,0,0,0' FontSize='12.5' FontWeight='Medium' Foreground='#4cc38a' TextWrapping='Wrap' LineHeight='16'/>\n"
        + "      <Button Name='rodapeX' Grid.Column='2' Style='{DynamicResource BtCab}' Width='22' Height='22' Margin='8,-3,-6,-3' VerticalAlignment='Top' Visibility='Collapsed' ToolTip='Fechar aviso'>\n"
        + "        <Path Data='M0,0 L8,8 M8,0 L0,8' Width='8' Height='8' Stroke='{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}' StrokeThickness='1.6' StrokeStartLineCap='Round' StrokeEndLineCap='Round'/>\n"
        + "      </Button>\n    </Grid>\n  </Border>\n"
        + " </Grid>\n</Grid>";

    /// <summary>Ícone de cesta: selo dos recursos que usam arquivos comprados no site.</summary>
    const string Cesta = "F0 M1.21,5.34 L3.40,5.34 C3.39,5.18 3.44,5.02 3.55,4.88 L6.43,1.30 C6.60,1.08 6.82,0.99 7.04,1.00 C7.25,0.99 7.47,1.08 7.64,1.30 L10.52,4.88 C10.63,5.02 10.68,5.18 10.68,5.34 L12.86,5.34 C13.00,5.34 13.10,5.46 13.07,5.60 L11.85,11.95 C11.74,12.53 11.24,13.02 10.67,13.16 L10.68,13.20 L10.37,13.20 L3.70,13.20 L3.39,13.20 L3.40,13.16 C2.83,13.02 2.33,12.53 2.22,11.95 L1.00,5.60 C0.98,5.46 1.07,5.34 1.21,5.34 Z M5.17,5.34 L8.90,5.34 L7.04,3.02 L5.17,5.34 Z M5.42,7.15 L5.42,7.15 C5.79,7.15 6.10,7.45 6.10,7.83 L6.10,10.81 C6.10,11.19 5.79,11.49 5.42,11.49 C5.05,11.49 4.74,11.19 4.74,10.81 L4.74,7.83 C4.74,7.45 5.05,7.15 5.42,7.15 Z M8.65,7.15 L8.65,7.15 C9.03,7.15 9.33,7.45 9.33,7.83 L9.33,10.81 C9.33,11.19 9.03,11.49 8.65,11.49 C8.28,11.49 7.97,11.19 7.97,10.81 L7.97,7.83 C7.97,7.45 8.28,7.15 8.65,7.15 Z";

    /// <summary>Entrada suave: fade de 0,2 s subindo 12px; modo Reduzido: só o fade de 0,15 s; Desligado: sem animação.</summary>
    public static string Entrada(string conteudo, string tipo) {
      // The motion mode is read once, so the returned markup follows a single mode. Desligado
      // returns the content untouched, with no triggers or transforms added.
      var m = Movimento.Atual;
      if (m == Movimento.Modo.Desligado) return conteudo;

      // The returned text uses property-element syntax, so tipo must be the element name of the
      // parent the string is placed inside. For example, tipo "StackPanel" yields
      // "<StackPanel.Triggers>…" followed by the content.
      if (m == Movimento.Modo.Reduzido) {
        return "<" + tipo + ".Triggers><EventTrigger RoutedEvent='FrameworkElement.Loaded'><BeginStoryboard><Storyboard>"
             + "<DoubleAnimation Storyboard.TargetProperty='Opacity' From='0' To='1' Duration='0:0:0.15'/>"
             + "</Storyboard></BeginStoryboard></EventTrigger></" + tipo + ".Triggers>" + conteudo;
      }
      // Full mode also prepends an empty TranslateTransform. The second animation targets
      // RenderTransform.(TranslateTransform.Y), so without that transform the storyboard would
      // have nothing to animate. Y runs from 12 to 0 with ease-out while opacity runs from 0 to 1,
      // both over 0.2 s, so the content rises 12px as it fades in.
      return "<" + tipo + ".RenderTransform><TranslateTransform/></" + tipo + ".RenderTransform>"
           + "<" + tipo + ".Triggers><EventTrigger RoutedEvent='FrameworkElement.Loaded'><BeginStoryboard><Storyboard>"
           + "<DoubleAnimation Storyboard.TargetProperty='Opacity' From='0' To='1' Duration='0:0:0.2'/>"
           + "<DoubleAnimation Storyboard.TargetProperty='RenderTransform.(TranslateTransform.Y)' From='12' To='0' Duration='0:0:0.2'><DoubleAnimation.EasingFunction><CubicEase EasingMode='EaseOut'/></DoubleAnimation.EasingFunction></DoubleAnimation>"
           + "</Storyboard></BeginStoryboard></EventTrigger></" + tipo + ".Triggers>" + conteudo;
    }

    /// <summary>
    /// One feature card. Chave is the button name suffix, the icon key passed to Icones.Xaml and
    /// the key checked by Livre. Breve adds Tag='breve' and the "EM BREVE" badge, Direta adds the
    /// play arrow, and Teste adds the "EM TESTE" badge. The constructor does not set Teste, so it
    /// stays false unless assigned afterwards.
    /// </summary>
    public sealed class Quadro {
      public string Chave;
      public string Nome;
      public string Dica;
      public bool Breve;
      public bool Direta;
      public bool Teste;
      public Quadro(string c, string n, bool b, string dica = null, bool direta = false) { Chave = c; Nome = n; Breve = b; Dica = dica; Direta = direta; }
    }

    /// <summary>
    /// A titled group of cards. Extra is an optional second label handed to Xb.SecaoRecolhivel. It
    /// is not a constructor parameter and is set through an object initializer, as the library
    /// section below does.
    /// </summary>
    public sealed class Secao {
      public string Nome;
      public string Extra;
      public Quadro[] Quadros;
      public Secao(string n, params Quadro[] q) { Nome = n; Quadros = q; }
    }

    /// <summary>
    /// A section's position in this array is the index passed to SecoesFechadas.Fechada and the
    /// number in the names btSec{i}, setaSec{i} and grade{i}. Reordering or inserting sections
    /// therefore shifts which remembered collapsed state each section gets. The card keys inside
    /// must be unique, since they form element names.
    /// </summary>
    public static readonly Secao[] Secoes = new[] {
      new Secao("Design e criação",
        new Quadro("trocar_cores", "Trocar cores", false, "troca ou permuta as cores do desenho"),
        new Quadro("logo_mx", "Logo MX", false, "coleção de logos para inserir no desenho"),
        new Quadro("numeros_mx", "Number MX", false, "números de corrida com estilos salvos"),
        new Quadro("replica_fit", "Replica fit", false, "passa a arte de uma peça para o molde vazio"),
        new Quadro("mockup_fit", "Mockup Fit", false, "aplica a arte dos moldes no mockup da moto"),
        new Quadro("halftone", "Halftone", false, "transforma imagem em pontos de retícula"),
        new Quadro("vetorize", "Vetorize", false, "melhora e vetoriza imagens")),
      new Secao("Preparar para impressão",
        new Quadro("sangria_corte", "Corte/Sangria", false, "cria a linha de corte (CutContour) e a sangria"),
        new Quadro("corte_tanque", "Tanque", false, "cortes em trama ou círculos e sangria da peça do tanque"),
        new Quadro("otimizar", "Impressão", false, "encaixa as peças e prepara a folha de impressão (abre em janela)")),
      new Secao("Recursos",
        new Quadro("prova_cor", "Prova de cor", false, "gera a prova de cor das paletas abertas"),
        new Quadro("qr_code", "QR Code", false, "gera um QR Code no desenho"),
        new Quadro("custo_fit", "Custo Fit", false, "mede as peças e monta o orçamento")),
      // Moldes / Designs / Faixa Moto / Faixa Carro / Mockups são comprados no site.
      new Secao("Sua biblioteca",
        new Quadro("moldes_mx", "Moldes", false, "seus moldes comprados no site (abre em janela)"),
        new Quadro("replica_mx", "Designs", false, "seus designs comprados no site (abre em janela)"),
        new Quadro("replica_faixas", "Faixa Moto", false, "suas faixas de moto compradas no site (abre em janela)"),
        new Quadro("faixas_carro", "Faixa Carro", false, "suas faixas de carro compradas no site (abre em janela)"),
        new Quadro("mockup_mx", "Mockups", false, "seus mockups comprados no site (abre em janela)")) { Extra = "compras no site" }
    };

    // Tooltip de um card: nome + dica (se tiver) + selo de em breve / em teste + aviso de que usa arquivos comprados no site.
    static string DicaDe(Quadro q) {
      // Each piece is translated separately through Idioma.T, and the pieces are joined with " ·
      // ". Breve wins over Teste: a card with both shows only "(em breve)". For moldes_mx the
      // result is name · hint · "usa arquivos comprados no site", with no status suffix because
      // Breve and Teste are false.
      return Idioma.T(q.Nome)
        + (!string.IsNullOrEmpty(q.Dica) ? " · " + Idioma.T(q.Dica) : "")
        + (q.Breve ? " " + Idioma.T("(em breve)") : q.Teste ? " " + Idioma.T("(em teste)") : "")
        + (Livre(q.Chave) ? " · " + Idioma.T("usa arquivos comprados no site") : "");
    }

    // Nome do card: cada "/" recebe depois um espaço de largura zero (U+200B) para a quebra de linha poder cair ali.
    static string NomeQuadro(string n) { return Idioma.T(n).Replace("/", "/\u200B"); }

    /// <summary>Quantas colunas de cards cabem na largura: desconta as margens do corpo (16px de cada lado) e soma o espaçamento dos quadros (8px).</summary>
    public static int Colunas(double largura) {
      // Subtracting the 16px body margin on each side and adding back 8px of card spacing gives
      // the usable width. For example, 450 → 450 − 32 + 8 = 426 → 4 columns. Five columns need a
      // width of at least 474, and four need at least 374; anything narrower gets 3. Xaml itself
      // emits every grid with Columns='4'.
      double util = largura - 32 + 8;
      return util >= 450 ? 5 : util >= 350 ? 4 : 3;
    }

    /// <summary>
    /// The button is named prefixo + Chave, e.g. "t_trocar_cores" when called from Xaml. Chave is
    /// inserted without escaping, so keys must be valid XAML names.
    /// </summary>
    public static string QuadroXaml(Quadro q, string prefixo) {
      var b = new System.Text.StringBuilder();
      // The tooltip is escaped because DicaDe's translated text goes into a single-quoted
      // attribute. The Tag is set only for Breve cards, so styles can key on the value 'breve'.
      b.Append("<Button Name='" + prefixo + q.Chave + "' Style='{DynamicResource Quadro}'" + (q.Breve ? " Tag='breve'" : "") + " ToolTip='" + Ui.Esc(DicaDe(q)) + "'><Grid>");
      // canto de cima/direita: seta de "vai direto" e, nos que usam arquivos comprados no site, a cesta
      if (q.Direta)
        b.Append("<Border HorizontalAlignment='Right' VerticalAlignment='Top' Margin='0,7,7,0'>" + Icones.Xaml("play", 11, Estilos.Apagado, Estilos.Cartao) + "</Border>");
      // The basket depends on the key through Livre, not on any Quadro field. Its Canvas size
      // matches the path's coordinate space, and the Viewbox scales it down to 12px.
      if (Livre(q.Chave))
        b.Append("<Viewbox Width='12' Height='12' HorizontalAlignment='Right' VerticalAlignment='Top' Margin='0,7,7,0'>"
               + "<Canvas Width='14.07' Height='14.2'><Path Fill='" + Estilos.Laranja + "' Data='" + Cesta + "'/></Canvas></Viewbox>");
      // canto de cima/esquerda: selo de recurso em breve / em teste — só visual, o card continua clicável
      if (q.Breve || q.Teste)
        b.Append("<Border Background='#3d342a' CornerRadius='4' HorizontalAlignment='Left' VerticalAlignment='Top' Margin='4,4,0,0' Padding='4,0'>"
               + "<TextBlock Text='" + (q.Breve ? "EM BREVE" : "EM TESTE") + "' FontFamily='{DynamicResource Titulo}' FontSize='10' FontWeight='SemiBold' Foreground='{DynamicResource CorLaranja}' TextWrapping='NoWrap'/></Border>");
      // ícone e nome centralizados abaixo dos selos do canto de cima
      b.Append("<StackPanel VerticalAlignment='Top' Margin='0,17,0,0'>"
             + Icones.Xaml(q.Chave, 23, "{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}", "{Binding Background, RelativeSource={RelativeSource AncestorType=Button}}")
             + "<TextBlock Text='" + Ui.Esc(NomeQuadro(q.Nome)) + "' FontFamily='{DynamicResource Titulo}' FontSize='12.5' FontWeight='Medium' TextAlignment='Center' TextWrapping='Wrap' HorizontalAlignment='Stretch' LineHeight='15' Margin='3,8,3,0' Foreground='{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}'/></StackPanel>");
      // Closes the Grid and Button opened at the start, so every optional badge must be appended
      // before this point.
      return b.Append("</Grid></Button>").ToString();
    }

    /// <summary>Recursos que usam arquivos comprados no site (selo da cesta no quadro da tela inicial).</summary>
    public static bool Livre(string chave) {
      // These five keys are exactly the cards of the "Sua biblioteca" section. A new
      // purchased-file card needs its key added here to get the basket and the tooltip note.
      return chave == "moldes_mx" || chave == "mockup_mx" || chave == "replica_mx" || chave == "replica_faixas" || chave == "faixas_carro";
    }

    /// <summary>Faixa das bibliotecas: aviso, botão para ver/ocultar a lista dos nomes (cada um abre na Biblioteca)
    /// e botão para não avisar mais.</summary>
    public static string FaixaBibliotecaXaml(string texto, System.Collections.Generic.IList<string> nomes, bool abertas) {
      // The toggle reads "ver" when the list is hidden and "ocultar" when it is shown. Only texto
      // is escaped; the other strings are fixed.
      var b = new System.Text.StringBuilder("<Border xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Background='#262422' BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' CornerRadius='8' Padding='10,7' Margin='0,10,0,0'>"
        + "<StackPanel><Grid><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>"
        + "<Ellipse Width='7' Height='7' Fill='" + Estilos.Laranja + "' VerticalAlignment='Center' Margin='0,0,8,0'/>"
        + "<TextBlock Grid.Column='1' Text='" + Ui.Esc(texto) + "' FontSize='11' Foreground='#c9c4bd' TextWrapping='Wrap' VerticalAlignment='Center'/>"
        + "<Button Name='btVerBib' Grid.Column='2' Style='{DynamicResource Link}' Margin='8,0,0,0' VerticalAlignment='Center'><TextBlock Text='" + (abertas ? "ocultar" : "ver")
        + "' FontSize='11' Foreground='" + Estilos.Laranja + "'/></Button>"
        + "<Button Name='btFecharBib' Grid.Column='3' Style='{DynamicResource BtCab}' Width='20' Height='20' Margin='6,-2,-4,-2' ToolTip='Não avisar mais destes'>"
        + "<Path Data='M0,0 L7,7 M7,0 L0,7' Width='7' Height='7' Stroke='{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}' StrokeThickness='1.5' StrokeStartLineCap='Round' StrokeEndLineCap='Round'/>"
        + "</Button></Grid>");
      // The name list is emitted only when abertas is true. Each entry is named bib{i} after its
      // position in nomes, so that index is what identifies which entry was clicked. An empty
      // nomes gives only the footer line.
      if (abertas) {
        b.Append("<StackPanel Margin='15,6,0,0'>");
        for (int i = 0; i < nomes.Count; i++)
          b.Append("<Button Name='bib" + i + "' Style='{DynamicResource Link}' HorizontalAlignment='Left' Margin='0,1,0,0' ToolTip='Abrir na Biblioteca (o card mostra o selo atualizado)'><TextBlock Text='" + Ui.Esc("· " + nomes[i])
            + "' FontSize='11' Foreground='#d6d2cc' TextTrimming='CharacterEllipsis'/></Button>");
        // This note is shown only together with the open list.
        b.Append("<TextBlock Text='Ao abrir, o plugin baixa a versão nova.' FontSize='10.5' Foreground='#7d7973' Margin='0,4,0,0'/></StackPanel>");
      }
      return b.Append("</StackPanel></Border>").ToString();
    }

    /// <summary>Faixa de atualização: ponto na cor dada, texto, botão de novidades (se houver) e botão de fechar opcional;
    /// a lista das novidades aparece quando aberta.</summary>
    public static string FaixaAtualizacaoXaml(string texto, string cor, bool fechar, System.Collections.Generic.IList<string> novidades, bool abertas) {
      // A null or empty novidades hides both the toggle and the list, whatever abertas says. That
      // check keeps the foreach below away from a null list.
      bool temNove = novidades != null && novidades.Count > 0;
      var b = new System.Text.StringBuilder("<Border xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Background='#262422' BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' CornerRadius='8' Padding='10,7' Margin='0,10,0,0'>"
        + "<StackPanel><Grid><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>"
        + "<Ellipse Width='7' Height='7' Fill='" + cor + "' VerticalAlignment='Center' Margin='0,0,8,0'/>"
        + "<TextBlock Grid.Column='1' Text='" + Ui.Esc(texto) + "' FontSize='11' Foreground='#c9c4bd' TextWrapping='Wrap' VerticalAlignment='Center'/>");
      if (temNove)
        b.Append("<Button Name='btNovidades' Grid.Column='2' Style='{DynamicResource Link}' Margin='8,0,0,0' VerticalAlignment='Center'><TextBlock Text='" + (abertas ? "ocultar" : "novidades")
          + "' FontSize='11' Foreground='" + Estilos.Laranja + "'/></Button>");
      // When fechar is false, no button is placed in column 3; that Auto column then takes no
      // width.
      if (fechar)
        b.Append("<Button Name='btFecharAtual' Grid.Column='3' Style='{DynamicResource BtCab}' Width='20' Height='20' Margin='6,-2,-4,-2' ToolTip='Fechar'>"
          + "<Path Data='M0,0 L7,7 M7,0 L0,7' Width='7' Height='7' Stroke='{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}' StrokeThickness='1.5' StrokeStartLineCap='Round' StrokeEndLineCap='Round'/></Button>");
      // The header row closes here, so the optional novidades list below stacks under it inside
      // the outer StackPanel.
      b.Append("</Grid>");
      if (temNove && abertas) {
        b.Append("<StackPanel Margin='15,6,0,0'>");
        foreach (var t in novidades) b.Append("<TextBlock Text='" + Ui.Esc("· " + t) + "' FontSize='11' Foreground='{DynamicResource CorSuave}' TextWrapping='Wrap' Margin='0,1,0,0'/>");
        b.Append("</StackPanel>");
      }
      return b.Append("</StackPanel></Border>").ToString();
    }

    /// <summary>Faixa da licença: texto e botão "Ver planos" (liberado), "Verificar" (sem dados) ou "Ativar licença".</summary>
    public static string FaixaLicencaXaml(string texto, bool liberado, bool semDados) {
      // Cases: liberado true → orange and "Ver planos", whatever semDados is. liberado false with
      // semDados true → the danger colour and "Verificar". Both false → "Ativar licença".
      string cor = liberado ? Estilos.Laranja : Estilos.Perigo;
      string botao = liberado ? "Ver planos" : semDados ? "Verificar" : "Ativar licença";
      // The text is forced to one line with an ellipsis, so the same escaped text is repeated as
      // the tooltip to keep the whole message readable.
      return "<Grid xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Margin='2,8,2,0'><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/>"
        + "<ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>"
        + "<Ellipse Width='6' Height='6' Fill='" + cor + "' VerticalAlignment='Center' Margin='0,0,7,0'/>"
        + "<TextBlock Grid.Column='1' Text='" + Ui.Esc(texto) + "' FontSize='11.5' Foreground='{DynamicResource CorSuave}' TextWrapping='NoWrap' TextTrimming='CharacterEllipsis' VerticalAlignment='Center' ToolTip='" + Ui.Esc(texto) + "'/>"
        + "<Button Name='btFaixaLicenca' Grid.Column='2' Style='{DynamicResource Link}' Margin='8,0,0,0' VerticalAlignment='Center' ToolTip='Licença do BriveVo'>"
        + "<Border BorderBrush='" + cor + "' BorderThickness='1' CornerRadius='9' Padding='8,1,8,2'><TextBlock Text='" + Ui.Esc(botao) + "' FontSize='11' FontWeight='SemiBold' Foreground='" + cor + "'/></Border>"
        + "</Button></Grid>";
    }

    /// <summary>
    /// Returns the body markup only. The strips are placeholders here, and the cards and sections
    /// are built from Secoes and the remembered collapsed state.
    /// </summary>
    public static string Xaml() {
      var b = new System.Text.StringBuilder();
      b.Append("<ScrollViewer xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' VerticalScrollBarVisibility='Auto' HorizontalScrollBarVisibility='Disabled'><StackPanel Margin='16,0,16,16'>");
      // faixas (licença / atualização / biblioteca): espaços preenchidos só se houver algo a mostrar.
      var fx = new System.Text.StringBuilder();
      // These ContentControls start empty. Their names match the three Faixa fragments, and they
      // take no space until given content.
      fx.Append("<ContentControl Name='faixaLicenca' Focusable='False'/>");
      fx.Append("<ContentControl Name='faixaAtualizacao' Focusable='False'/>");
      fx.Append("<ContentControl Name='faixaBiblioteca' Focusable='False'/>");
      // cards em seções (título com linha, recolhíveis, estado lembrado da última vez).
      int si = 0;
      foreach (var s in Secoes) {
        // i takes the index before the increment, so the first section is 0 and matches its
        // position in Secoes.
        int i = si++;
        // The open/closed state comes from SecoesFechadas per index. The first section gets a 12px
        // top gap and later ones 16px.
        bool aberta = !SecoesFechadas.Fechada(i);
        fx.Append(Xb.SecaoRecolhivel(s.Nome, s.Extra, "btSec" + i, "setaSec" + i, aberta, i == 0 ? 12 : 16));
        // A closed section's grid is emitted already collapsed, so the first frame matches the
        // header arrow. The −4 margin offsets the cards' own spacing so their edges line up with
        // the body margin.
        fx.Append("<UniformGrid Name='grade" + i + "' Columns='4' Margin='-4,-4,-4,0'" + (aberta ? "" : " Visibility='Collapsed'") + ">");
        foreach (var q in s.Quadros)
          fx.Append(QuadroXaml(q, "t_"));
        fx.Append("</UniformGrid>");
      }

      // Separação discreta entre a área de trabalho e o link do site, com um respiro.
      fx.Append("<Border Height='1' Background='{DynamicResource CorLinha}' Margin='0,18,0,14'/>");
      // The link text takes the button's Foreground through a binding, so the Link style's hover
      // colours reach the TextBlock.
      fx.Append("<Button Name='btSite' Style='{DynamicResource Link}' HorizontalAlignment='Center'><TextBlock Text='www.loja-graficos.example' FontFamily='{DynamicResource Titulo}' FontSize='12.5' FontWeight='Medium' Foreground='{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}'/></Button>");
      // "StackPanel" is passed because the animated content sits directly inside this StackPanel,
      // so the prepended Triggers and RenderTransform property elements attach to it. Only the
      // strips, sections and link animate; the ScrollViewer and the outer panel do not.
      b.Append("<StackPanel Opacity='1'>" + Entrada(fx.ToString(), "StackPanel") + "</StackPanel>");
      b.Append("</StackPanel></ScrollViewer>");
      // The result is a single ScrollViewer with vertical scrolling only. Horizontal scrolling is
      // disabled, so the card grids shrink to the available width instead of scrolling.
      return b.ToString();
    }

  }

}
