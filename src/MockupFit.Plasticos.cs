/*
 * Rebuilds the plastic colour buttons: it gathers up to 40 shapes from MoldesMockup("plast") whose
 * fill type is 1, then fills wpPlast with one button per shape, hiding pnPlast when none match.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
namespace BriveVo
{
    internal sealed partial class MockupFit : Ferramenta
    {
        private List<dynamic> plasticos = new List<dynamic>();
        private void Plasticos()
        {
            plasticos.Clear();
            // Failures on one shape are swallowed so the scan goes on; only errors from the whole
            // scan are logged.
            try { using (new Cdr.Mm()) { foreach (dynamic p in MoldesMockup("plast")) { try { if ((int)p.Fill.Type == 1) plasticos.Add(p); } catch { } if (plasticos.Count >= 40) break; } } } catch (Exception ex) { Log.Erro("plasticos", ex); }
            dynamic pan = El("wpPlast"); pan.Children.Clear(); El("pnPlast").Visibility = plasticos.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // ix copies i because the lambda would otherwise capture the shared loop variable,
            // which ends at plasticos.Count.
            for (int i = 0; i < plasticos.Count; i++) { string cor = "#ffffff"; try { cor = Cdr.Hex(plasticos[i].Fill.UniformColor); } catch { } string nome = ""; try { nome = (string)plasticos[i].Name; } catch { } dynamic borda = Ui.Parse("<Border xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Margin='0,0,8,8'>" + Xb.Cor("pl" + i, cor, 30, string.IsNullOrEmpty(nome) ? "Cor do plástico" : nome, false) + "</Border>"); pan.Children.Add(borda); int ix = i; dynamic b = borda.Child; b.Click += new RoutedEventHandler((s, e) => { Ui.Seguro("plastico", () => { CorPlastico(ix, b); }); }); }
        }
    }
}
