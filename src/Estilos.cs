using System;
using System.Collections.Generic;
using System.Text;

namespace BriveVo
{
    /// <summary>
    /// Paleta e tema do painel e das janelas. As constantes são coladas no XAML quando a tela é
    /// montada (tema escuro padrão) e não mudam com o tema; só o que usa {DynamicResource} segue
    /// o tema salvo e a prévia.
    /// </summary>
    internal static class Estilos
    {
        public const string Laranja = "#ff9933", LaranjaFundo = "#3a2d1f", Verde = "#4cc38a", Vermelho = "#ff6b5e",
            Perigo = "#e1251b", Suave = "#a39f9a", Apagado = "#7d7973", Fundo = "#242220", Cartao = "#2d2b28",
            Linha = "#3b3835", Borda = "#4a4743", Campo = "#1b1a18", Previa = "#1f1e1c";
        // Texto claro do tema escuro, faixa escura (rodapé, barra) e texto sobre o destaque.
        const string Texto = "#ece8e1", Escuro = "#1f1d1b", SobreLaranja = "#1b1a18";

        /// <summary>
        /// O tema salvo (chaves tema, tema_destaque, tema_fundo), lido a cada vez: Ui.Recursos guarda o
        /// resultado até Ui.LimparRecursos. Leva as marcas [OSWALD]/[INTER] das fontes e nenhum texto
        /// traduzível (passa por Idioma.Traduzir em Ui.Parse).
        /// </summary>
        public static string Xaml
        {
            get
            {
                var sb = new StringBuilder("<ResourceDictionary " + Ui.NS + ">");
                foreach (var c in CoresSalvas()) sb.Append("<SolidColorBrush x:Key='" + c.Key + "' Color='" + c.Value + "'/>");
                return sb.Append(Regras).Append("</ResourceDictionary>").ToString();
            }
        }

        internal static Dictionary<string, string> CoresSalvas()
        {
            string tema = Config.Ler("tema", "escuro");
            return Cores(tema == "personalizado" ? Config.Ler("tema_fundo", Fundo) : Tema.FundoDoPreset(tema), Config.Ler("tema_destaque", Laranja));
        }

        /// <summary>
        /// Pincéis do tema (chave → #rrggbb) para um fundo e um destaque; cor ilegível vira a padrão.
        /// Superfícies saem do fundo: para o lado do texto (cartão, botão, linha, borda) ou para o
        /// outro (prévia, campo); o texto é o claro ou o escuro, o que contrastar mais com o fundo.
        /// </summary>
        internal static Dictionary<string, string> Cores(string fundo, string destaque)
        {
            string f = Tema.Hex(fundo) ?? Fundo, d = Tema.Hex(destaque) ?? Laranja;
            bool claro = Tema.ContrasteEntre(Fundo, f) > Tema.ContrasteEntre(Texto, f);
            string texto = claro ? Fundo : Texto, sobe = claro ? "#000000" : "#ffffff", desce = claro ? "#ffffff" : "#000000";
            return new Dictionary<string, string> {
                { "CorFundo", f }, { "CorTexto", texto }, { "CorSuave", Mistura(texto, f, .35) },
                { "CorCartao", Mistura(f, sobe, .04) }, { "CorBotao", Mistura(f, sobe, .1) },
                { "CorLinha", Mistura(f, sobe, .11) }, { "CorBorda", Mistura(f, sobe, .17) },
                { "CorPrevia", Mistura(f, desce, .13) }, { "CorCampo", Mistura(f, desce, .25) },
                // Faixas escuras e texto das dicas claras: no tema claro continuam escuros.
                { "CorEscuro", claro ? Escuro : Mistura(f, "#000000", .14) },
                { "CorLaranja", d }, { "CorLaranjaFundo", Mistura(f, d, .12) } };
        }

        // a + (b − a)·t por canal; a e b já são #rrggbb.
        static string Mistura(string a, string b, double t)
        {
            int x = Convert.ToInt32(a.Substring(1), 16), y = Convert.ToInt32(b.Substring(1), 16);
            var sb = new StringBuilder("#");
            for (int s = 16; s >= 0; s -= 8)
            {
                int p = x >> s & 255, q = y >> s & 255;
                sb.Append(((int)Math.Round(p + (q - p) * t)).ToString("x2"));
            }
            return sb.ToString();
        }

        static string S(string p, string v) { return "<Setter Property='" + p + "' Value='" + v + "'/>"; }
        static string R(string k) { return "{DynamicResource " + k + "}"; }
        static string Se(string prop, string valor, string sets) { return "<Trigger Property='" + prop + "' Value='" + valor + "'>" + sets + "</Trigger>"; }
        static string Sobre(string sets) { return Se("IsMouseOver", "True", sets); }

        // Botão (ou RadioButton): borda arredondada com o conteúdo; cores e medidas em sets, estados em gat.
        static string Bt(string chave, string tipo, string raio, string sets, string gat = "")
        {
            return "<Style x:Key='" + chave + "' TargetType='" + tipo + "'>" + S("Cursor", "Hand") + S("FocusVisualStyle", "{x:Null}") +
                S("FontFamily", "[INTER]") + sets +
                "<Setter Property='Template'><Setter.Value><ControlTemplate TargetType='" + tipo + "'>" +
                "<Border Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='{TemplateBinding BorderThickness}'" +
                " CornerRadius='" + raio + "' Padding='{TemplateBinding Padding}' SnapsToDevicePixels='True'>" +
                "<ContentPresenter HorizontalAlignment='{TemplateBinding HorizontalContentAlignment}' VerticalAlignment='{TemplateBinding VerticalContentAlignment}'/>" +
                "</Border></ControlTemplate></Setter.Value></Setter>" +
                "<Style.Triggers>" + gat + Se("IsEnabled", "False", S("Opacity", "0.45")) + "</Style.Triggers></Style>";
        }

        static string Tx(string chave, string sets) { return "<Style x:Key='" + chave + "' TargetType='TextBlock'>" + sets + "</Style>"; }

        // Pintura comum dos botões retangulares (Bt, BtIc…): fundo, borda, texto.
        static string Pinta(string fundo, string borda, string frente) { return S("Background", fundo) + S("BorderBrush", borda) + S("BorderThickness", "1") + S("Foreground", frente); }

        static readonly string Regras =
            "<FontFamily x:Key='Titulo'>[OSWALD]</FontFamily>" +
            // Sem estilo próprio: texto, dica flutuante (clara, como no Dialogo) e caixa de texto.
            "<Style TargetType='TextBlock'>" + S("Foreground", R("CorTexto")) + S("FontFamily", "[INTER]") + "</Style>" +
            "<Style TargetType='ToolTip'><Style.Resources><Style TargetType='TextBlock'>" + S("Foreground", R("CorEscuro")) + "</Style></Style.Resources>" +
                S("Background", "#f2f0ec") + S("Foreground", R("CorEscuro")) + S("BorderThickness", "0") + S("Padding", "8,5") + S("FontFamily", "[INTER]") + "</Style>" +
            "<Style TargetType='TextBox'>" + S("Background", R("CorCampo")) + S("Foreground", R("CorTexto")) + S("CaretBrush", R("CorTexto")) +
                S("BorderBrush", R("CorBorda")) + S("SelectionBrush", R("CorLaranja")) + S("Height", "34") + S("Padding", "10,0") +
                S("VerticalContentAlignment", "Center") + S("FontFamily", "[INTER]") + "</Style>" +

            Bt("BtCab", "Button", "8", S("Width", "34") + S("Height", "34") + S("Padding", "5") + S("Background", "Transparent") + S("BorderThickness", "0") + S("Foreground", R("CorSuave")),
                Sobre(S("Background", R("CorCartao")) + S("Foreground", R("CorLaranja")))) +
            Bt("Voltar", "Button", "8", S("Width", "32") + S("Height", "32") + S("Padding", "0") + Pinta(R("CorCartao"), R("CorLinha"), R("CorTexto")),
                Sobre(S("BorderBrush", R("CorLaranja")) + S("Foreground", R("CorLaranja")))) +
            Bt("Quadro", "Button", "10", S("Margin", "4") + S("MinHeight", "88") + S("Padding", "0") + Pinta(R("CorCartao"), R("CorLinha"), R("CorTexto")) +
                S("HorizontalContentAlignment", "Stretch") + S("VerticalContentAlignment", "Stretch"),
                Se("Tag", "breve", S("Opacity", "0.6")) +
                Sobre(S("Background", R("CorLaranjaFundo")) + S("BorderBrush", R("CorLaranja")) + S("Foreground", R("CorLaranja")))) +
            Bt("Link", "Button", "0", S("Background", "Transparent") + S("BorderThickness", "0") + S("Padding", "0") + S("Foreground", R("CorLaranja")) +
                S("HorizontalContentAlignment", "Left"),
                Sobre(S("Foreground", R("CorTexto")))) +
            Bt("Bt", "Button", "8", S("Height", "36") + S("Padding", "12,0") + Pinta(R("CorBotao"), R("CorBorda"), R("CorTexto")),
                Sobre(S("BorderBrush", R("CorLaranja")) + S("Foreground", R("CorLaranja")))) +
            Bt("BtPri", "Button", "8", S("Height", "36") + S("Padding", "12,0") + Pinta(R("CorLaranja"), R("CorLaranja"), SobreLaranja),
                Sobre(S("Opacity", "0.88"))) +
            Bt("BtPerigo", "Button", "8", S("Height", "36") + S("Padding", "12,0") + Pinta(R("CorBotao"), R("CorBorda"), Vermelho),
                Sobre(S("Background", Perigo) + S("BorderBrush", Perigo) + S("Foreground", "#ffffff"))) +
            Bt("BtIc", "Button", "8", S("Width", "36") + S("Height", "36") + S("Padding", "0") + Pinta(R("CorBotao"), R("CorBorda"), R("CorSuave")),
                Sobre(S("BorderBrush", R("CorLaranja")) + S("Foreground", R("CorLaranja")))) +
            Bt("BtIcSel", "Button", "8", S("Width", "36") + S("Height", "36") + S("Padding", "0") + Pinta(R("CorLaranjaFundo"), R("CorLaranja"), R("CorLaranja"))) +
            Bt("CartaoBt", "Button", "10", S("Padding", "12,10") + S("HorizontalContentAlignment", "Stretch") + Pinta(R("CorCartao"), R("CorLinha"), R("CorTexto")),
                Sobre(S("BorderBrush", R("CorLaranja")))) +
            Bt("Passo", "Button", "0", S("Width", "26") + S("Padding", "0") + S("Background", R("CorCampo")) + S("BorderThickness", "0") + S("Foreground", R("CorSuave")),
                Sobre(S("Foreground", R("CorLaranja")))) +
            // Amostra: o fundo é a própria cor (posto no botão); Tag='sel' marca a escolhida.
            Bt("Amostra", "Button", "99", S("Padding", "0") + S("BorderBrush", R("CorBorda")) + S("BorderThickness", "1.5"),
                Sobre(S("BorderBrush", R("CorTexto"))) + Se("Tag", "sel", S("BorderBrush", R("CorLaranja")) + S("BorderThickness", "2.5"))) +
            // Seg (seletor segmentado) e Chip: o marcado vence o realce do mouse (gatilho depois).
            Bt("Seg", "RadioButton", "99", S("Background", "Transparent") + S("BorderThickness", "0") + S("Foreground", R("CorSuave")) + S("Padding", "10,0") +
                S("FontSize", "12") + S("HorizontalContentAlignment", "Center") + S("VerticalContentAlignment", "Center"),
                Sobre(S("Foreground", R("CorTexto"))) + Se("IsChecked", "True", S("Background", R("CorLaranja")) + S("Foreground", SobreLaranja))) +
            Bt("Chip", "RadioButton", "14", S("Margin", "0,0,6,6") + S("Padding", "12,5") + S("FontSize", "12") + Pinta(R("CorCartao"), R("CorLinha"), R("CorTexto")),
                Sobre(S("BorderBrush", R("CorLaranja"))) +
                Se("IsChecked", "True", S("Background", R("CorLaranjaFundo")) + S("BorderBrush", R("CorLaranja")) + S("Foreground", R("CorLaranja")))) +
            // Chave (switch): borda = trilho, Foreground = bolinha, Background = fundo do trilho.
            "<Style x:Key='Chave' TargetType='CheckBox'>" + S("Cursor", "Hand") + S("FocusVisualStyle", "{x:Null}") +
                S("Background", R("CorCampo")) + S("BorderBrush", R("CorBorda")) + S("Foreground", R("CorSuave")) +
                "<Setter Property='Template'><Setter.Value><ControlTemplate TargetType='CheckBox'>" +
                "<Border Width='38' Height='22' CornerRadius='11' Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='1.5'>" +
                "<Ellipse Name='bola' Width='12' Height='12' Margin='4,0' HorizontalAlignment='Left' Fill='{TemplateBinding Foreground}'/></Border>" +
                "<ControlTemplate.Triggers>" + Se("IsChecked", "True", "<Setter TargetName='bola' Property='HorizontalAlignment' Value='Right'/>") +
                "</ControlTemplate.Triggers></ControlTemplate></Setter.Value></Setter>" +
                "<Style.Triggers>" + Se("IsChecked", "True", S("Background", R("CorLaranja")) + S("BorderBrush", R("CorLaranja")) + S("Foreground", SobreLaranja)) +
                "</Style.Triggers></Style>" +

            "<Style x:Key='Cartao' TargetType='Border'>" + S("Background", R("CorCartao")) + S("BorderBrush", R("CorLinha")) + S("BorderThickness", "1") + S("CornerRadius", "10") + "</Style>" +
            "<Style x:Key='Seletor' TargetType='Border'>" + S("Background", R("CorCampo")) + S("BorderBrush", R("CorLinha")) + S("BorderThickness", "1") + S("CornerRadius", "99") + S("Padding", "2,0") + "</Style>" +

            Tx("TituloSecao", S("FontFamily", R("Titulo")) + S("FontSize", "12") + S("FontWeight", "Medium") + S("Foreground", R("CorSuave")) + S("VerticalAlignment", "Center")) +
            Tx("TituloTela", S("FontFamily", R("Titulo")) + S("FontSize", "16") + S("FontWeight", "SemiBold") + S("Foreground", R("CorTexto"))) +
            Tx("Rotulo", S("FontFamily", R("Titulo")) + S("FontSize", "11") + S("FontWeight", "Medium") + S("Foreground", R("CorSuave"))) +
            Tx("Rot", S("FontFamily", "[INTER]") + S("FontSize", "12") + S("FontWeight", "Medium") + S("Foreground", R("CorTexto")) + S("Margin", "0,0,0,6")) +
            Tx("Dica", S("FontFamily", "[INTER]") + S("FontSize", "11.5") + S("Foreground", R("CorSuave")) + S("TextWrapping", "Wrap"));
    }
}
