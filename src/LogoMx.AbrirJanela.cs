/*
 * Builds the tool window once and reuses it. Each call reattaches the shared content, routes
 * status updates from Painel.Espelho to the window's status text and dot, then shows, restores and
 * activates it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace BriveVo
{
    internal sealed partial class LogoMx : Ferramenta
    {
        private void AbrirJanela()
        {
            if (janela == null)
            {
                janela = Ui.Parse("<Window xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Title='BriveVo · Logo MX' Width='1120' Height='740' MinWidth='760' MinHeight='520' Background='{DynamicResource CorFundo}' WindowStartupLocation='CenterScreen' ShowInTaskbar='False'/>");
                try { janela.Resources.MergedDictionaries.Add(Ui.Parse(Ui.Recursos)); } catch (Exception ex) { Log.Erro("logo janela recursos", ex); }
                try { janela.Icon = Ui.Parse("<BitmapImage xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' UriSource='" + Path.Combine(Ui.PastaAddon, "rastro.ico") + "'/>"); } catch { }
                // Closing is cancelled and the window only hidden, so it can be reused; clearing
                // Painel.Espelho stops status writes to it.
                janela.Closing += new System.ComponentModel.CancelEventHandler(delegate (object o, System.ComponentModel.CancelEventArgs e) { e.Cancel = true; try { janela.Hide(); } catch { } Painel.Espelho = null; });
                try
                {
                    // The helper is loaded by reflection to make the host application's window the
                    // owner, which keeps this window above it.
                    var tipo = Type.GetType("System.Windows.Interop.WindowInteropHelper, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                    var wih = Activator.CreateInstance(tipo, new object[] { janela });
                    tipo.GetProperty("Owner").SetValue(wih, new IntPtr(Convert.ToInt64(Cdr.App.AppWindow.Handle)), null);
                }
                catch (Exception ex) { Log.Erro("logo janela dono", ex); }
            }
            // A WPF element can have only one parent, so it is detached from its previous host
            // before being assigned here.
            if (conteudo != null && janela.Content != conteudo) { try { var pai = conteudo.Parent; if (pai != null && pai != janela) pai.Content = null; } catch { } janela.Content = conteudo; }
            Painel.Espelho = delegate (string t, string c) { try { El("txStatus").Text = t; El("ptStatus").Fill = Ui.Pincel(c); } catch { } };
            janela.Show();
            // WindowState 1 is Minimized; setting it to 0 (Normal) brings a minimized window back.
            try { object estado = janela.WindowState; if (Convert.ToInt32(estado) == 1) janela.WindowState = (dynamic)Enum.ToObject(estado.GetType(), 0); } catch { }
            janela.Activate();
        }
    }
}
