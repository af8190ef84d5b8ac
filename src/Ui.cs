using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace BriveVo {
    /// <summary>
    /// Utilitarios de interface. A interface e declarada em XAML e interpretada com XamlReader.Parse,
    /// que lida com recursos dinamicos (DynamicResource) e gatilhos.
    /// </summary>
    static class Ui {
        public const string NS = "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'";

        /// <summary>
        /// Interpreta um trecho XAML (ja traduzido) e devolve o objeto raiz.
        /// </summary>
        public static dynamic Parse(string xaml) {
            // Translation runs before parsing, so translated text must still be valid XAML.
            return System.Windows.Markup.XamlReader.Parse(Idioma.Traduzir(xaml));
        }

        /// <summary>
        /// Acha um elemento, pelo nome, dentro do XAML interpretado (FindName so
        /// funciona dentro de uma janela registrada no nome; LogicalTreeHelper funciona sempre).
        /// </summary>
        public static dynamic Achar(object raiz, string nome) {
            DependencyObject alvo = LogicalTreeHelper.FindLogicalNode((DependencyObject)raiz, nome);
            if (alvo == null) Log.Info("Ui: elemento nao encontrado: " + nome);
            return alvo;
        }

        /// <summary>
        /// Liga o evento Click de um elemento achado pelo nome; a acao roda protegida por Seguro.
        /// </summary>
        public static void Clique(object raiz, string nome, Action a) {
            dynamic c = Achar(raiz, nome);
            if (c == null) return;
            c.Click += new RoutedEventHandler(delegate(object s, RoutedEventArgs e) { Seguro(nome, a); });
        }

        /// <summary>Menu de contexto (botao direito).</summary>
        public static void Menu(object alvo, IList<Tuple<string, string, Action, bool>> itens) {
            dynamic a = alvo;
            // An empty or null list removes the menu. The catch covers a target with no
            // ContextMenu member.
            if (itens == null || itens.Count == 0) { try { a.ContextMenu = null; } catch { } return; }
            StringBuilder xml = new StringBuilder(
                "<ContextMenu " + NS + " Background='{DynamicResource CorCartao}' BorderBrush='{DynamicResource CorBorda}' BorderThickness='1' Padding='4' HasDropShadow='True'>" +
                "<ContextMenu.Template><ControlTemplate TargetType='ContextMenu'><Border Background='{DynamicResource CorCartao}' BorderBrush='{DynamicResource CorBorda}' BorderThickness='1' CornerRadius='8' Padding='4'><StackPanel IsItemsHost='True'/></Border></ControlTemplate></ContextMenu.Template>");
            for (int i = 0; i < itens.Count; i++) {
                var it = itens[i];
                string cor = it.Item4 ? "#ff6b5e" : "#ece8e1";
                // The names mi0, mi1 and so on let the click handlers be found by index after
                // parsing.
                xml.Append("<MenuItem Name='mi" + i + "' Cursor='Hand'>" +
                    "<MenuItem.Template><ControlTemplate TargetType='MenuItem'><Border Name='bd' Background='Transparent' CornerRadius='5' Padding='10,7,16,7'><StackPanel Orientation='Horizontal'>" +
                    (it.Item2 != null ? "<Border Margin='0,0,9,0' VerticalAlignment='Center'>" + Icones.Xaml(it.Item2, 15, cor, "#2d2b28") + "</Border>" : "") +
                    "<TextBlock Text='" + Esc(it.Item1) + "' Foreground='" + cor + "' FontSize='12.5' VerticalAlignment='Center'/></StackPanel></Border>" +
                    "<ControlTemplate.Triggers><Trigger Property='IsHighlighted' Value='True'><Setter TargetName='bd' Property='Background' Value='{DynamicResource CorLaranjaFundo}'/></Trigger></ControlTemplate.Triggers></ControlTemplate></MenuItem.Template></MenuItem>");
            }
            xml.Append("</ContextMenu>");
            dynamic menu = Parse(xml.ToString());
            for (int i = 0; i < itens.Count; i++) {
                // These are copied into locals because the loop's i is shared, so a handler
                // reading itens[i] later would see the final value.
                Action acao = itens[i].Item3; string nome = itens[i].Item1;
                dynamic mi = Achar(menu, "mi" + i);
                if (mi == null) continue;
                mi.Click += new RoutedEventHandler(delegate(object s, RoutedEventArgs e) { Seguro(nome, acao); });
            }
            a.ContextMenu = menu;
        }

        /* ------------------------------------------------------------------ *
         * Thread da tela: callbacks que chegam de outras threads precisam
         * voltar para a thread que criou os controles. O dispatcher guardado
         * em GuardarTela e usado para isso; sem ele, a acao roda direto.
         * ------------------------------------------------------------------ */
        static object tela; // Dispatcher da thread da janela
        public static void GuardarTela() { try { tela = System.Windows.Threading.Dispatcher.CurrentDispatcher; } catch { } }
        // NAO-INLINE em WPF: o JIT resolve o tipo do campo dispatcher no metodo que chamar.
        public static void NaTela(string onde, Action a) {
            // Without a stored dispatcher, the action runs on the calling thread.
            if (tela == null) { try { a(); } catch (Exception ex) { Log.Erro(onde, ex); } return; }
            try { NaTelaWpf(onde, a); } catch (Exception ex) { Log.Erro(onde + " (voltar para a tela)", ex); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void NaTelaWpf(string onde, Action a) {
            System.Windows.Threading.Dispatcher d = (System.Windows.Threading.Dispatcher)tela;
            // On the window thread the action runs at once; from other threads it is queued
            // without waiting, and its errors are reported inside Seguro.
            if (d.CheckAccess()) Seguro(onde, a); else d.BeginInvoke((Action)(delegate { Seguro(onde, a); }));
        }

        public static void Seguro(string onde, Action a) {
            // AvisoException messages are shown without being logged. Other errors are logged and
            // shown with an "Erro: " prefix.
            try { a(); }
            catch (AvisoException ax) { Painel.Aviso(ax.Message, false); }
            catch (Exception ex) { Log.Erro(onde, ex); Painel.Aviso("Erro: " + ex.Message, false); }
        }

        /* ------------------------------------------------------------------ *
         * So para trechos pequenos montados no codigo (cor solida, ponto).
         * ------------------------------------------------------------------ */
        public static dynamic Pincel(string cor) {
            return Parse("<SolidColorBrush " + NS + " Color='" + cor + "'/>");
        }

        /* ------------------------------------------------------------------ *
         * Pecas auxiliares
         * ------------------------------------------------------------------ */
        public static string Esc(string t) { return SecurityElement.Escape(t ?? ""); }
        /// <summary>
        /// The invariant culture keeps the decimal point for XAML, so 12.5 becomes "12.5" and never
        /// "12,5".
        /// </summary>
        public static string N(double v) { return v.ToString(CultureInfo.InvariantCulture); }
        // double.Parse(t) rebenta com FormatException em campo de texto parcial
        // ("" ao limpar, "-" a meio caminho, "12,5" num pt-BR): parse defensivo com cultura invariante.
        public static double Num(string t, double padrao = 0) {
            double v;
            // The comma becomes a dot, so "12,5" gives 12.5. "1.234,5" becomes "1.234.5", which
            // fails and returns padrao.
            if (double.TryParse(((t ?? "").Trim()).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return v;
            return padrao;
        }
        /// <summary>
        /// Formats in Brazilian style, so 1234.5 with "N2" gives "1.234,50".
        /// </summary>
        public static string Br(double v, string fmt) { return v.ToString(fmt, new CultureInfo("pt-BR")); }

        /* ------------------------------------------------------------------ *
         * Fontes: se existir a pasta "fonts" ao lado da DLL, a familia aponta
         * para ela; senao fica so o nome, com a reserva depois.
         * ------------------------------------------------------------------ */
        public static string PastaAddon {
            get { try { return Path.GetDirectoryName(typeof(Ui).Assembly.Location); } catch { return ""; } }
        }
        public static string Fonte(string familia, string reserva) {
            string pasta = Path.Combine(PastaAddon, "fonts");
            string origem = familia;
            // The folder path ends with a separator so the URI names a folder, and "#" plus the
            // family picks that face inside it. The plain name comes first and the fallback list
            // last, so the installed font, the bundled copy and then the fallback are tried in
            // that order.
            if (Directory.Exists(pasta)) origem = familia + ", " + new Uri(pasta + Path.DirectorySeparatorChar).AbsoluteUri + "#" + familia;
            origem += ", " + reserva;
            Log.Info("fonte " + familia + ": " + origem);
            return origem;
        }
        // Recursos do tema: o XAML de Estilos com as marcas [OSWALD]/[INTER] trocadas pelas fontes.
        static string recursos;
        /// <summary>
        /// The value is built on the first read and kept until LimparRecursos clears it.
        /// </summary>
        public static string Recursos { get { return recursos ?? (recursos = MontarRecursos()); } }
        public static void LimparRecursos() { recursos = null; } // tema mudou: remonta na proxima vez
        static string MontarRecursos() {
            // Fonte's result is escaped because it is placed inside XAML attribute values in the
            // theme text.
            return Estilos.Xaml
                .Replace("[OSWALD]", Esc(Fonte("Oswald", "Bahnschrift SemiCondensed, Segoe UI")))
                .Replace("[INTER]", Esc(Fonte("Inter", "Segoe UI")));
        }
    }
}
