/*
 * Shows the tool's content in a reusable window and mirrors status text and colour into it. The
 * window is built once from XAML with resources, an icon and a native owner, and closing it only
 * hides it and clears the mirror. Later calls reattach the content, reinstall the mirror, then
 * show, restore and activate the window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo {
    internal sealed partial class NumerosMx : Ferramenta {

        private void AbrirJanela() {
            // The window lives in a field, so this setup runs only on the first call.
            if (janela == null) {
                janela = Ui.Parse(
                    "<Window xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
                    "Title='BriveVo · Number MX' Width='1120' Height='740' MinWidth='760' MinHeight='520' " +
                    "Background='{DynamicResource CorFundo}' WindowStartupLocation='CenterScreen' ShowInTaskbar='False'/>");
                try { janela.Resources.MergedDictionaries.Add(Ui.Parse(Ui.Recursos)); } catch (Exception e) { Log.Erro("numeros janela recursos", e); }
                try { janela.Icon = Ui.Parse("<BitmapImage xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' UriSource='" + Path.Combine(Ui.PastaAddon, "rastro.ico") + "'/>"); } catch { }
                // Cancelling the close keeps the window for reuse; clearing Painel.Espelho stops
                // status updates to a hidden window.
                janela.Closing += new System.ComponentModel.CancelEventHandler((o, e) => { e.Cancel = true; try { janela.Hide(); } catch { } Painel.Espelho = null; });
                try { var t = Type.GetType("System.Windows.Interop.WindowInteropHelper, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"); object o2 = Activator.CreateInstance(t, new object[] { janela }); t.GetProperty("Owner").SetValue(o2, new IntPtr(Convert.ToInt64(Cdr.App.AppWindow.Handle)), null); } catch (Exception e) { Log.Erro("numeros janela dono", e); }
            }
            if (conteudo != null && janela.Content != conteudo) {
                // An element can have only one parent, so conteudo is first detached from any
                // other host.
                try { var orf = conteudo.Parent; if (orf != null && orf != janela) orf.Content = null; } catch { }
                janela.Content = conteudo;
            }
            Painel.Espelho = (t, c) => { try { El("txStatus").Text = t; El("ptStatus").Fill = Ui.Pincel(c); } catch { } };

            janela.Show();
            // WindowState 1 is Minimized, and it is set back to 0 (Normal).
            try { object estado = janela.WindowState; if (Convert.ToInt32(estado) == 1) janela.WindowState = (dynamic)Enum.ToObject(estado.GetType(), 0); } catch { }
            janela.Activate();
        }
    }
}
