/*
 * Shows a small borderless, topmost progress window built from a XAML string and refreshes it
 * while the caller keeps working on the same thread. Abrir builds the window, finds the named bar,
 * text and percentage elements, tries to make the main app window its owner, shows it and pumps
 * the dispatcher. Passo then updates those elements and pumps again. WPF types are reached through
 * reflection and dynamic calls. A null window makes Passo and Dispose do nothing, so callers can
 * keep using the object even after opening failed.
 */
using System;
using System.Collections.Concurrent;
using System.Media;
using System.Security.Cryptography;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Forms = System.Windows.Forms;

namespace BriveVo
{
    internal sealed class Progresso : IDisposable
    {
        /// <summary>
        /// The window and its three named elements; jan is null when the window was never opened or
        /// has been closed.
        /// </summary>
        private dynamic jan, barra, texto, pct;
        /// <summary>
        /// Sets both the panel width and the full bar width, so a fraction of 0.5 gives a bar 130
        /// wide.
        /// </summary>
        private double larg = 260;
        /// <summary>
        /// Time of the last pump; MinValue makes the first Passo call always pump.
        /// </summary>
        private DateTime ultimo = DateTime.MinValue;

        // Abre a janelinha de progresso
        public static Progresso Abrir(string titulo, string msg)
        {
            // Returned even when building fails, in which case jan is null.
            var p = new Progresso();
            try
            {
                p.jan = Ui.Parse(
                    "<Window xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
                    "xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' WindowStyle='None' " +
                    "AllowsTransparency='True' Background='Transparent' ResizeMode='NoResize' " +
                    "ShowInTaskbar='False' SizeToContent='WidthAndHeight' ShowActivated='False' " +
                    "Topmost='True'>" +
                    "<Border Background='#262422' BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' " +
                    "CornerRadius='12' Padding='20,16,20,16' Margin='12'><Border.Effect>" +
                    "<DropShadowEffect BlurRadius='18' ShadowDepth='2' Opacity='0.5'/></Border.Effect>" +
                    "<StackPanel Width='" + Ui.N(p.larg) + "'>" +
                    "<Grid><TextBlock Text='" + Ui.Esc(titulo.ToUpperInvariant()) + "' FontFamily='Oswald, Bahnschrift, Segoe UI' " +
                    "FontSize='13' FontWeight='SemiBold' Foreground='{DynamicResource CorLaranja}'/>" +
                    "<TextBlock Name='pct' HorizontalAlignment='Right' FontSize='11' Foreground='{DynamicResource CorSuave}'/></Grid>" +
                    "<TextBlock Name='texto' Text='" + Ui.Esc(msg) + "' FontSize='12.5' Foreground='#e9e4dc' Margin='0,8,0,10' " +
                    "TextTrimming='CharacterEllipsis'/>" +
                    "<Grid Height='6'><Border Background='{DynamicResource CorLinha}' CornerRadius='3'/>" +
                    "<Border Name='barra' Background='{DynamicResource CorLaranja}' CornerRadius='3' " +
                    "HorizontalAlignment='Left' Width='0'/></Grid></StackPanel></Border></Window>");
                p.barra = Ui.Achar(p.jan, "barra"); p.texto = Ui.Achar(p.jan, "texto"); p.pct = Ui.Achar(p.jan, "pct");
                try
                {
                    // Sets the app window as owner through WindowInteropHelper; if any step
                    // throws, the window is centred on the screen instead.
                    var whImpl = Type.GetType("System.Windows.Interop.WindowInteropHelper, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                    var wh = Activator.CreateInstance(whImpl, new object[] { p.jan });
                    var ownProp = whImpl.GetProperty("Owner");
                    ownProp.SetValue(wh, new IntPtr(Convert.ToInt64(Cdr.App.AppWindow.Handle)), null);
                    p.jan.WindowStartupLocation = (dynamic)Enum.ToObject(((object)p.jan.WindowStartupLocation).GetType(), 2); // CenterOwner
                }
                catch { try { p.jan.WindowStartupLocation = (dynamic)Enum.ToObject(((object)p.jan.WindowStartupLocation).GetType(), 1); } catch { } } // CenterScreen fallback
                p.jan.Show();
                // Pumps once so the window paints before the caller returns to blocking work.
                Bombear();
            }
            catch (Exception e) { Log.Erro("progresso", e); p.jan = null; }
            return p;
        }

        // Avança (0..1) e actualiza o texto; bombeia o dispatcher para a janela repintar
        public void Passo(double fracao, string msg = null)
        {
            if (jan == null) return;
            try
            {
                if (msg != null) texto.Text = msg;
                // A negative fraction changes only the message and leaves the bar and percentage
                // as they were.
                if (fracao >= 0)
                {
                    // Clamped to 0..1, so 0.456 gives a width of 118.56 and "46%".
                    fracao = Math.Max(0, Math.Min(1, fracao));
                    barra.Width = larg * fracao;
                    pct.Text = ((int)Math.Round(fracao * 100)).ToString() + "%";
                }
                // Pumps at most every 50 ms to limit the cost, but always when the message changes
                // so new text is shown.
                if ((DateTime.Now - ultimo).TotalMilliseconds > 50 || msg != null) { ultimo = DateTime.Now; Bombear(); }
            }
            catch { }
        }

        /// <summary>
        /// Runs an empty action synchronously at Background priority on the current thread's
        /// dispatcher, so pending work at higher priority, such as layout and rendering, is
        /// processed first.
        /// </summary>
        public static void Bombear()
        {
            try
            {
                var dp = Type.GetType("System.Windows.Threading.Dispatcher, WindowsBase, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                var pr = Type.GetType("System.Windows.Threading.DispatcherPriority, WindowsBase, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                dynamic disp = dp.GetProperty("CurrentDispatcher").GetValue(null, null);
                disp.Invoke((dynamic)Enum.ToObject(pr, 4 /* Background */), (Delegate)new Action(() => { }));
            }
            catch { }
        }

        /// <summary>
        /// Clearing jan makes later Passo or Dispose calls no-ops, so calling Dispose twice closes
        /// the window only once.
        /// </summary>
        public void Dispose()
        {
            try { if (jan != null) jan.Close(); } catch { }
            jan = null;
        }
    }
}
