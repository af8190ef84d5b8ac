/*
 * Builds small vector previews of a shape selection for the before and after panels of the replica
 * tool. Miniatura exports the selection to a temporary SVG, MiniXaml turns that file into a 140x64
 * dark-theme XAML fragment, and Mostrar wraps it in a ContentControl for the Orig or Dest panel.
 * Achar turns ids into shapes, ColetarPC collects shapes that pass Cdr.TemPC, and SemFundo checks
 * for a missing fill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace BriveVo
{
    /// <summary>
    /// Réplica: antes (Original) => depois (Destino), com miniatura vetorial por SVG.
    /// </summary>
    internal sealed partial class ReplicaFit : Ferramenta
    {
        void Mostrar(bool eOrig)
        {
            // The suffix builds the element names, so eOrig true targets infoOrig, imgOrig and
            // vazioOrig. The info text is always set, but the image and placeholder change only
            // when the file exists.
            string suf = eOrig ? "Orig" : "Dest", arq = eOrig ? imgOrig : imgDest;
            ((dynamic)El("info" + suf)).Text = eOrig ? infoOrig : infoDest;
            if (arq != null && File.Exists(arq))
            {
                ((dynamic)El("img" + suf)).Content = Ui.Parse(
                    "<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Focusable='False'>"
                    + MiniXaml(arq) + "</ContentControl>");
                ((dynamic)El("vazio" + suf)).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>SVG da seleção num arquivo temporário; null se falhar ou sair vazio.</summary>
        internal static string Miniatura(List<dynamic> sel, string tipo)
        {
            try
            {
                string arq = Path.Combine(Pastas.Temp,
                    "rf_" + tipo + "_" + System.DateTime.Now.Ticks + ".svg");
                bool ok;
                using (new Cdr.Mm())
                    ok = Cdr.SvgDaSelecao(sel, arq, 100);
                // A path comes back only when the export reports success and the parsed SVG is not
                // empty; any other outcome gives null.
                return ok && !Svg.Arquivo(arq).Vazio ? arq : null;
            }
            catch (Exception ex) { Log.Erro("rf miniatura", ex); return null; }
        }

        /// <summary>SVG => XAML (140x64), tema escuro.</summary>
        internal static string MiniXaml(string arq) { return Svg.Arquivo(arq).Xaml(140, 64, "escuro"); }

        internal static List<dynamic> Achar(List<int> ids)
        {
            var r = new List<dynamic>();
            foreach (int id in ids)
            {
                dynamic s = Cdr.AcharShape(id);
                // Ids with no matching shape are skipped, so the list can be shorter than ids.
                if (s != null) r.Add(s);
            }
            return r;
        }

        internal static void ColetarPC(dynamic s, List<dynamic> col)
        {
            // A shape that passes TemPC is added whole, even a group; shapes of other types are
            // dropped.
            if (Cdr.TemPC(s)) col.Add(s);
            else if ((int)s.Type == 7)                 // grupo → desce
                foreach (dynamic f in s.Shapes) ColetarPC(f, col);
        }

        /// <summary>True se o shape não tem preenchimento; também true se a leitura falhar.</summary>
        internal static bool SemFundo(dynamic s)
        {
            try { return ((int)s.Fill.Type) == 0; }
            catch { return true; }
        }
    }
}
