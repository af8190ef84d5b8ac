/*
 * Builds small borderless modal WPF dialogs from XAML text and shows them, reaching WPF only
 * through reflection and `dynamic`. `Xaml` assembles the window markup. `Abrir` turns it into a
 * window, sets its owner, wires the buttons, keys, dragging and initial focus, then blocks in
 * `ShowDialog` and reports whether OK completed. `Avisar`, `Confirmar` and `EscolherCobertura` are
 * thin wrappers over `Abrir`; `EscolherCobertura` adds radio-button content from `CoberturaXaml`
 * and a callback that tracks the checked item. `Evento` attaches handlers to events looked up by
 * name, routing them through `Ponte` so handler exceptions are logged instead of escaping.
 */
using System;
using System.Collections.Generic;

namespace BriveVo
{
    internal static class Dialogo
    {
        /// <summary>
        /// Finds the event by name and builds a delegate of that event's own handler type bound to
        /// `Ponte.Chamar`. If the event name does not exist, `ev` is null, and the resulting
        /// exception is caught and logged, so no handler is attached.
        /// </summary>
        public static void Evento(object alvo, string nome, Action<object, object> fazer)
        {
            try
            {
                var ev = alvo.GetType().GetEvent(nome);
                var ponte = new Ponte { Fazer = fazer };
                // Binding succeeds for handler types such as `KeyEventHandler` because delegate
                // contravariance lets `Chamar(object, EventArgs)` accept their derived argument
                // types.
                var d = Delegate.CreateDelegate(ev.EventHandlerType, ponte, typeof(Ponte).GetMethod("Chamar"));
                ev.AddEventHandler(alvo, d);
            }
            catch (Exception ex) { Log.Erro("evento " + nome, ex); }
        }

        /// <summary>
        /// `Abrir` looks up the elements named `raiz`, `dlgOk`, `dlgCancelar` and `txErro`.
        /// `conteudo` is inserted verbatim between the message and the error line, so it must
        /// already be valid, escaped XAML. `perigo` switches the border and title colours. `soOk`
        /// yields only an OK button instead of Cancel plus OK.
        /// </summary>
        internal static string Xaml(string titulo, string msg, string conteudo, string ok, string icone, bool perigo, bool soOk)
        {
            return "<Window xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' "
                + "WindowStyle='None' AllowsTransparency='True' Background='Transparent' ResizeMode='NoResize' SizeToContent='Height' "
                + "Width='400' ShowInTaskbar='False' WindowStartupLocation='CenterOwner' Topmost='True'>"
                + "<Border Name='raiz' Tag='BriveVo' Margin='14' Background='#262422' BorderBrush='" + (perigo ? "#e1251b" : "#4a4743") + "' BorderThickness='1' CornerRadius='12' Padding='20,18'>"
                + "<Border.Effect><DropShadowEffect BlurRadius='22' ShadowDepth='4' Opacity='0.55' Color='#000000'/></Border.Effect>"
                + "<StackPanel>"
                + "<TextBlock Text='" + Ui.Esc((titulo ?? "").ToUpperInvariant()) + "' Style='{DynamicResource TituloSecao}' Foreground='" + (perigo ? "#ff6b5e" : "#ff9933") + "' Margin='0,0,0,10'/>"
                + (string.IsNullOrEmpty(msg) ? "" : "<TextBlock Text='" + Ui.Esc(msg) + "' TextWrapping='Wrap' FontSize='12.5' LineHeight='18' Foreground='#ece8e1' Margin='0,0,0,4'/>")
                + conteudo
                + "<TextBlock Name='txErro' Visibility='Collapsed' TextWrapping='Wrap' FontSize='12.5' Foreground='#ff6b5e' Margin='0,10,0,0'/>"
                + (soOk ? Xb.Linha(16, Xb.Bt("dlgOk", ok, "pri", icone)) : Xb.Linha(16, Xb.Bt("dlgCancelar", "Cancelar", "sec"), Xb.Bt("dlgOk", ok, "pri", icone)))
                + "</StackPanel></Border></Window>";
        }

        /// <summary>
        /// Single "Entendi" button with no confirm callback; the result is ignored.
        /// </summary>
        public static void Avisar(string titulo, string msg, string icone = null)
        {
            Abrir(titulo, msg, null, "Entendi", icone, false, null, null, true);
        }

        /// <summary>
        /// Returns true only when OK completes; Cancel, Escape, closing the window or a failure all
        /// give false.
        /// </summary>
        public static bool Confirmar(string titulo, string msg, string ok, string icone, bool perigo = false)
        {
            return Abrir(titulo, msg, null, ok, icone, perigo, null, null);
        }

        // Escolha de cobertura: RadioButtons estilizados empilhados e roláveis.
        public static string CoberturaXaml(System.Collections.Generic.IList<string> nomes, int g)
        {
            // Each radio is named cg plus its index, so the callback in `EscolherCobertura` can
            // find it. Only index `g` starts checked; if `g` is out of range, none is. Each name
            // is escaped into both the label and its tooltip.
            var sb = new System.Text.StringBuilder("<StackPanel>");
            sb.Append("<TextBlock Text='COBERTURA' Style='{DynamicResource TituloSecao}' Margin='0,4,0,8'/>");
            sb.Append("<ScrollViewer MaxHeight='360' VerticalScrollBarVisibility='Auto' HorizontalScrollBarVisibility='Disabled'><StackPanel>");
            for (int i = 0; i < nomes.Count; i++)
            {
                sb.Append("<RadioButton Name='cg" + i + "' GroupName='cobertura' Margin='0,0,0,6' Cursor='Hand'" + (i == g ? " IsChecked='True'" : "") + ">"
                    + "<RadioButton.Template><ControlTemplate TargetType='RadioButton'>"
                    + "<Border Name='bd' Background='{DynamicResource CorCartao}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='1.5' CornerRadius='9' Padding='12,10'>"
                    + "<Grid><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/></Grid.ColumnDefinitions>"
                    + "<Grid Width='16' Height='16' VerticalAlignment='Center' Margin='0,0,10,0'><Ellipse Stroke='" + Estilos.Apagado + "' StrokeThickness='1.5'/><Ellipse Name='pt' Width='8' Height='8' Fill='{DynamicResource CorLaranja}' Visibility='Collapsed'/></Grid>"
                    + "<TextBlock Grid.Column='1' VerticalAlignment='Center' Text='" + Ui.Esc(nomes[i]) + "' FontSize='12.5' FontWeight='SemiBold' Foreground='#e9e4dc' TextWrapping='Wrap' TextTrimming='CharacterEllipsis' MaxHeight='36'>"
                    + "<TextBlock.ToolTip><ToolTip MaxWidth='260' Background='#f2f0ec' Foreground='{DynamicResource CorEscuro}' BorderThickness='0' Padding='8,5'><TextBlock Text='" + Ui.Esc(nomes[i]) + "' TextWrapping='Wrap'/></ToolTip></TextBlock.ToolTip>"
                    + "</TextBlock></Grid></Border>"
                    + "<ControlTemplate.Triggers><Trigger Property='IsChecked' Value='True'><Setter TargetName='bd' Property='BorderBrush' Value='{DynamicResource CorLaranja}'/><Setter TargetName='pt' Property='Visibility' Value='Visible'/></Trigger>"
                    + "<Trigger Property='IsMouseOver' Value='True'><Setter TargetName='bd' Property='Background' Value='#353330'/></Trigger></ControlTemplate.Triggers></ControlTemplate></RadioButton.Template></RadioButton>");
            }
            sb.Append("</StackPanel></ScrollViewer></StackPanel>");
            return sb.ToString();
        }

        // Seleção de cobertura: devolve true e em "grupo" o escolhido; false se cancelar.
        public static bool EscolherCobertura(string produto, System.Collections.Generic.IList<string> nomes, int grupoInicial, out int grupo)
        {
            // Clamps the start index into the list: with 5 names, 9 becomes Min(4,9)=4 and -2
            // becomes 0. With an empty list, Min(-1,…) is at most -1, Max lifts it to 0, no radios
            // exist, and 0 is returned.
            int gEsc = System.Math.Max(0, System.Math.Min(nomes.Count - 1, grupoInicial));
            bool ok = Abrir("Escolha a cobertura", produto, CoberturaXaml(nomes, gEsc), "Abrir no CorelDRAW", "importar", false,
                raiz => {
                    for (int i = 0; i < nomes.Count; i++)
                    {
                        // `k` gives each closure its own copy of the index; capturing the shared
                        // loop variable `i` would make every handler see its final value.
                        int k = i;
                        var rd = Ui.Achar(raiz, "cg" + i);
                        // Each Checked event overwrites the captured `gEsc`, so `grupo` holds the
                        // last radio checked. `grupo` is assigned even when the dialog is
                        // cancelled, so callers must check the return value.
                        if (rd != null) { dynamic d = rd; d.Checked += new System.Windows.RoutedEventHandler((o2, e2) => gEsc = k); }
                    }
                }, null);
            grupo = gEsc;
            return ok;
        }

        public static bool Abrir(string titulo, string msg, string conteudo, string ok, string icone, bool perigo,
            Action<object> ligar, Action<object> confirmar, bool soOk = false)
        {
            // Only the title, message and OK label go through `Idioma.T`; caller-supplied
            // `conteudo` is used as given.
            titulo = Idioma.T(titulo); msg = Idioma.T(msg); ok = Idioma.T(ok);
            dynamic win = null; bool resultado = false;
            try
            {
                win = Ui.Parse(Xaml(titulo, msg, conteudo, ok, icone, perigo, soOk));
                // A failure to merge the shared resources is logged, and the dialog is still
                // shown, just without those styles.
                try { win.Resources.MergedDictionaries.Add(Ui.Parse(Ui.Recursos)); } catch (Exception ex) { Log.Erro("dialogo recursos", ex); }
                var raiz = Ui.Achar(win, "raiz");
                if (perigo)
                    try { dynamic b = Ui.Achar(win, "dlgOk"); b.Background = Ui.Pincel("#c8321f"); } catch { }
                Comuns.Ligar(raiz);
                try
                {
                    // Sets the WPF window's native owner via `WindowInteropHelper` so the modal
                    // stays tied to the host window. If any reflective step fails, it falls back
                    // to `WindowStartupLocation` value 1, which is CenterScreen in WPF, because
                    // CenterOwner needs an owner.
                    var tw = Type.GetType("System.Windows.Interop.WindowInteropHelper, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                    object wih = Activator.CreateInstance(tw, new object[] { win });
                    tw.GetProperty("Owner").SetValue(wih, new IntPtr(Convert.ToInt64(Cdr.App.AppWindow.Handle)), null);
                }
                catch { try { win.WindowStartupLocation = Enum.ToObject(win.WindowStartupLocation.GetType(), 1); } catch { } }
                // Runs after the window is built but before handlers are attached and before it is
                // shown, so callers can wire up their own content.
                if (ligar != null) ligar(raiz);
                var dwin = win;
                Action fechar = () => { try { dwin.Close(); } catch { } };
                // `confirmar` may throw `AvisoException` to keep the dialog open and show its
                // message in txErro. Any other exception is logged and shown with an "Erro: "
                // prefix. `resultado` becomes true only after `confirmar` returns.
                Action okAcao = () => { try { if (confirmar != null) confirmar(raiz); resultado = true; fechar(); }
                    catch (AvisoException av) { var te = Ui.Achar(raiz, "txErro"); te.Text = av.Message; te.Visibility = System.Windows.Visibility.Visible; }
                    catch (Exception err) { Log.Erro("dialogo", err); var te = Ui.Achar(raiz, "txErro"); te.Text = "Erro: " + err.Message; te.Visibility = System.Windows.Visibility.Visible; } };
                Ui.Clique(raiz, "dlgOk", okAcao);
                Ui.Clique(raiz, "dlgCancelar", fechar);
                // Escape closes the dialog. Enter triggers OK only when nothing has focus or a
                // TextBox has focus; with other focused elements the key is left unhandled here.
                Evento(win, "PreviewKeyDown", (Action<object, object>)((o, e) => { dynamic k = e; string tecla = k.Key.ToString();
                    if (tecla == "Escape") { k.Handled = true; fechar(); }
                    else if (tecla == "Return" || tecla == "Enter")
                    { object fo = null; try { fo = System.Type.GetType("System.Windows.Input.Keyboard, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35").GetProperty("FocusedElement").GetValue(null, null); } catch { } if (fo == null || fo.GetType().Name == "TextBox") { k.Handled = true; okAcao(); } }
                }));
                // With WindowStyle None there is no title bar, so pressing the mouse anywhere on
                // the border starts a drag of the window.
                Evento(raiz, "MouseLeftButtonDown", (Action<object, object>)((o, e) => { try { dwin.DragMove(); } catch { } }));
                // If the content provides an element named dlgFoco, it receives focus and its text
                // is selected; otherwise OK gets focus.
                Evento(win, "Loaded", (Action<object, object>)((o, e) => { try { dynamic f = Ui.Achar(raiz, "dlgFoco");
                    if (f != null) { f.Focus(); try { f.SelectAll(); } catch { } } else { dynamic b = Ui.Achar(raiz, "dlgOk"); b.Focus(); } } catch { } }));
                // Blocks until the window closes; `resultado` is set inside `okAcao` during this
                // call.
                win.ShowDialog();
            }
            catch (Exception ex) { Log.Erro("dialogo abrir", ex); }
            // Stays false if anything failed before or while showing, since that exception is
            // caught and logged.
            return resultado;
        }

        /// <summary>
        /// Holds the callback so reflection can bind an instance method. Exceptions thrown by the
        /// callback are logged instead of reaching the code that raised the event.
        /// </summary>
        private sealed class Ponte { public Action<object, object> Fazer; [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")] public void Chamar(object o, EventArgs e) { try { Fazer(o, e); } catch (Exception ex) { Log.Erro("evento", ex); } } }
    }
}
