using System;
using System.Linq;
using System.Windows;
using System.Security.AccessControl;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Controls.Primitives;
using System.Security.Cryptography;

namespace BriveVo
{
    // ============================================================
    // Comuns - o que os controles compartilham
    // (botão "+", botão "-" e a dica dos campos), pra ligar tudo em um lugar so
    // ============================================================
    static class Comuns
    {
        // percorre TODO o painel e liga o que estiver marcado:
        //  Tag "menos|Campo|passo|min" / "mais|Campo|passo|min" -> diminui/aumenta o campo
        //  TextBox com um elemento "<Nome>Dica" -> a dica so aparece com o campo vazio
        // Os controles sao acessados via dynamic.
        public static void Ligar(object raiz)
        {
            foreach (object achado in Todos(raiz))
            {
                // Matches the exact runtime type name, so subclasses of Button or TextBox are not
                // wired.
                string tipo = achado.GetType().Name;
                if (tipo == "Button")
                {
                    string marca = null;
                    // A Tag that is not a string becomes null through "as", and the button is
                    // skipped.
                    try { marca = ((dynamic)achado).Tag as string; } catch { }
                    if (marca != null && (marca.StartsWith("menos|") || marca.StartsWith("mais|")))
                    {
                        string[] v = marca.Split('|');
                        string alvo = v[1];
                        // The step defaults to 1 and is negated for "menos". For example, Tag
                        // "menos|Largura|5|1" gives a step of -5 and a minimum of 1.
                        double passo = (v.Length > 2 ? Ui.Num(v[2], 1) : 1) * (v[0] == "menos" ? -1 : 1);
                        double min = (v.Length > 3 && v[3] != "") ? Ui.Num(v[3], 0) : 0;
                        dynamic soltar = achado;
                        RoutedEventHandler h = delegate(object s, RoutedEventArgs e)
                        {
                            Ui.Seguro("passo", delegate()
                            {
                                // The target field is looked up by name at click time, not while
                                // wiring; if it is not found, the click does nothing.
                                dynamic b = Ui.Achar(raiz, alvo);
                                if (b == null) return;
                                // Rounds to three decimals to drop floating-point drift, then
                                // clamps to the minimum. With the tag above, a text of "3" gives
                                // -2, which is clamped to 1.
                                double novo = Math.Max(min, Math.Round((Ui.Num((string)b.Text, 0) + passo) * 1000) / 1000);
                                b.Text = Ui.Br(novo, "0.####");
                            });
                        };
                        soltar.Click += h;
                    }
                }
                else if (tipo == "TextBox")
                {
                    string nome = ((dynamic)achado).Name;
                    if (!string.IsNullOrEmpty(nome))
                    {
                        // The hint is found by naming convention, so a text box named Largura
                        // pairs with an element named LarguraDica anywhere under the root.
                        dynamic dica = LogicalTreeHelper.FindLogicalNode((DependencyObject)raiz, nome + "Dica");
                        if (dica != null)
                        {
                            dynamic caixa = achado;
                            TextChangedEventHandler t = delegate(object s, TextChangedEventArgs e)
                            {
                                // Runs only when the text changes, so the hint's initial
                                // visibility is left as it is.
                                dica.Visibility = string.IsNullOrEmpty((string)caixa.Text) ? Visibility.Visible : Visibility.Collapsed;
                            };
                            caixa.TextChanged += t;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Depth-first walk with an explicit stack that yields the root first. Children are popped
        /// in reverse order, non-DependencyObject children are dropped, and a failing GetChildren
        /// call counts as having no children.
        /// </summary>
        public static IEnumerable<object> Todos(object raiz)
        {
            var pilha = new Stack<object>();
            pilha.Push(raiz);
            while (pilha.Count > 0)
            {
                object o = pilha.Pop();
                yield return o;
                DependencyObject d = o as DependencyObject;
                if (d == null) continue;
                IEnumerable filhos = null;
                try { filhos = LogicalTreeHelper.GetChildren(d); } catch { }
                if (filhos == null) continue;
                foreach (object c in filhos)
                    if (c is DependencyObject) pilha.Push(c);
            }
        }
    }

    // ============================================================
    // Painel - o ponto unico pelo qual qualquer tela avisa o que esta acontecendo:
    // vai para a barra do docker E para a janela espelho ao mesmo tempo.
    // ============================================================
    static class Painel
    {
        /// <summary>
        /// Screen object reached through dynamic; it must provide MostrarAviso, MostrarStatus,
        /// MostrarFerramenta and MostrarInicio.
        /// </summary>
        public static dynamic Atual;
        public static CorelHost Corel;
        public static Action<string, string> Espelho;   // (texto, cor) -> janela espelho

        /// <summary>
        /// The text passes through Idioma.T before it reaches either target. For the mirror colour,
        /// a null ok maps to Suave, true to Verde and false to Vermelho.
        /// </summary>
        public static void Aviso(string t, bool? ok = null)
        {
            t = Idioma.T(t);
            if (Atual != null) Atual.MostrarAviso(t, ok);
            if (Espelho != null)
            {
                // Exceptions from the mirror are swallowed so that a failing mirror does not
                // interrupt the caller.
                try { Espelho(t, ok == true ? Estilos.Verde : (ok == false ? Estilos.Vermelho : Estilos.Suave)); }
                catch { }
            }
        }

        /// <summary>
        /// Unlike Aviso, the text is not passed through Idioma.T.
        /// </summary>
        public static void Status(string t, string cor, bool fixo = false)
        {
            if (Atual != null) Atual.MostrarStatus(t, cor, fixo);
            if (Espelho != null) { try { Espelho(t, cor); } catch { } }
        }

        /// <summary>
        /// Does nothing while Atual is null.
        /// </summary>
        public static void Abrir(Ferramenta f)
        {
            if (Atual != null) Atual.MostrarFerramenta(f);
        }

        // volta para a tela inicial
        public static void Inicio()
        {
            if (Atual != null) Atual.MostrarInicio();
        }
    }


}
