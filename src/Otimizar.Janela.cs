/*
 * Shows a WPF window for the tool, built once from XAML strings and then reused. Closing only
 * hides it, and the host application's window is set as its owner. Each call moves the shared
 * content into the window, points the status mirror at its status controls, and restores and
 * activates it.
 */
using System;
using System.IO;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        private void AbrirJanela()
        {
            // Only the first call builds the window; later calls just reattach content, rebind the
            // mirror and show it.
            if (janela == null)
            {
                janela = Ui.Parse("<Window xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Title='BriveVo · Impressão' Width='1120' Height='740' MinWidth='820' MinHeight='560' Background='{DynamicResource CorFundo}' WindowStartupLocation='CenterScreen' ShowInTaskbar='False'/>");
                try { janela.Resources.MergedDictionaries.Add(Ui.Parse(Ui.Recursos)); } catch (Exception ex) { Log.Erro("janela recursos", ex); }
                try { janela.Icon = Ui.Parse("<BitmapImage xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' UriSource='" + Path.Combine(Ui.PastaAddon, "rastro.ico") + "'/>"); } catch { }
                dynamic w = janela;
                // Cancelling the close keeps the window alive for the next call, and clearing
                // Espelho stops status updates going to a hidden window.
                w.Closing += new System.ComponentModel.CancelEventHandler(delegate (object o, System.ComponentModel.CancelEventArgs e)
                {
                    e.Cancel = true;
                    try { janela.Hide(); } catch { }
                    Painel.Espelho = null;
                });
                try
                {
                    // The helper type is loaded by reflection, then its Owner is set to the host's
                    // window handle so the window stays tied to the host.
                    Type tipo = Type.GetType("System.Windows.Interop.WindowInteropHelper, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                    object hd = Activator.CreateInstance(tipo, new object[] { janela });
                    tipo.GetProperty("Owner").SetValue(hd, new IntPtr(Convert.ToInt64(Cdr.App.AppWindow.Handle)), null);
                }
                catch (Exception ex) { Log.Erro("janela dono", ex); }
            }
            dynamic janela2 = janela;
            if (conteudo != null && janela2.Content != conteudo)
            {
                try
                {
                    // A WPF element can have only one logical parent, so the content is first
                    // detached from any other host.
                    dynamic pai = conteudo.Parent;
                    if (pai != null && pai != janela2)
                    {
                        pai.Content = null;
                    }
                }
                catch
                {
                }
                janela2.Content = conteudo;
            }
            Painel.Espelho = delegate (string t, string c)
            {
                try
                {
                    El("txStatus").Text = t;
                    El("ptStatus").Fill = Ui.Pincel(c);
                }
                catch
                {
                }
            };
            janela2.Show();
            try
            {
                dynamic wState = janela2.WindowState;
                // In WPF's WindowState, 1 is Minimized and 0 is Normal, so a minimized window is
                // restored before Activate.
                if (Convert.ToInt32(wState) == 1) janela2.WindowState = Enum.ToObject(wState.GetType(), 0);
            }
            catch { }
            janela2.Activate();
        }
    }
}
