/*
 * Resizes a page through up to three successive attempts and logs the size it ends with. Each
 * attempt sits in its own try, so a failure is only logged and the next attempt still runs.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows;
using WF = System.Windows.Forms;

namespace BriveVo {
  /// <summary>Página de prova de cor.</summary>
  internal sealed partial class ProvaCor : Ferramenta {

    static void TamanhoPagina(dynamic doc, dynamic pag, double w, double h) {
      try { pag.SetSize((double)w, (double)h); } catch (Exception e) { Log.Info("SetSize: " + e.Message); }
      try {
        // Only the height is compared, with a 0.5 tolerance, to decide whether the direct size
        // properties are needed.
        if (Math.Abs((double)pag.SizeHeight - h) > 0.5) {
          pag.SizeWidth = w;
          pag.SizeHeight = h;
        }
      } catch (Exception e) { Log.Info("SizeWidth/Height: " + e.Message); }
      try {
        // If the height is still off, the master page is resized first and then the page again.
        if (Math.Abs((double)pag.SizeHeight - h) > 0.5) {
          doc.MasterPage.SetSize((double)w, (double)h);
          pag.SetSize((double)w, (double)h);
        }
      } catch (Exception e) { Log.Info("MasterPage.SetSize: " + e.Message); }
      try {
        string[] partes = { "prova de cor: página ", Ui.N((double)pag.SizeWidth), " x ", Ui.N((double)pag.SizeHeight), " mm" };
        Log.Info(string.Concat(partes));
      } catch {
      }
    }

    /// <summary>
    /// Cuts s to n characters, the last being "…": "abcdef" with n=4 gives "abc…". If n is below 1
    /// and s is longer than n, Substring throws.
    /// </summary>
    static string Curto(string s, int n) {
      return s.Length <= n ? s : s.Substring(0, n - 1) + "…";
    }
  }
}
