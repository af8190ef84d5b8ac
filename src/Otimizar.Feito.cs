/*
 * Shows the "pnFeito" panel, then collapses it after 2.5 seconds through a dispatcher timer;
 * errors while showing are logged, errors while hiding are ignored.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        // mostra o "✓ FEITO!" e recolhe depois de um tempo
        void MostrarFeito()
        {
            try
            {
                El("pnFeito").Visibility = Visibility.Visible;
                var t = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(2500) };
                // stopping on the first tick makes the panel hide once instead of every 2.5
                // seconds.
                t.Tick += (o, e) => { t.Stop(); try { El("pnFeito").Visibility = Visibility.Collapsed; } catch { } };
                t.Start();
            }
            catch (Exception ex) { Log.Erro("feito", ex); }
        }
    }
}
