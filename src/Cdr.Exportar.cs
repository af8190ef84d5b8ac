/*
 * Static helpers drive a COM document through late-bound dynamic calls to export a shape range as
 * SVG or bitmap, convert pixels to millimetres and read the active view's origin. Both exports
 * clear the document selection, select the given range, run the export filter, call Finish on it,
 * and then judge success by whether the output file exists. Errors are logged or swallowed, and
 * defaults are used in their place.
 */
using System;
using System.IO;

namespace BriveVo
{
    /// <summary>
    /// Ponte COM do CorelDRAW via dynamic (late binding) — independente da versao instalada.
    /// </summary>
    internal static partial class Cdr
    {
        /// <summary>Exporta o ShapeRange informado como SVG.</summary>
        public static bool ExportarSvg(dynamic g, string arq)
        {
            // Removing an earlier file first lets the final File.Exists check reflect this export;
            // delete errors are ignored.
            try { if (File.Exists(arq)) File.Delete(arq); } catch { }
            dynamic doc = ExigirDoc();
            doc.ClearSelection();
            g.CreateSelection();
            try
            {
                dynamic f = doc.ExportEx(arq, 1345, 2);
                if (f != null) f.Finish();
            }
            catch (Exception ex) { Log.Erro("ExportarSvg", ex); }
            doc.ClearSelection();
            // Success is file existence; an export exception is only logged, so it normally yields
            // false here.
            return File.Exists(arq);
        }

        /// <summary>Exporta bitmap de um ShapeRange (para o preview).</summary>
        public static bool ExportarPng(dynamic sr, string arq, int larg, int alt)
        {
            try
            {
                dynamic doc = ExigirDoc();
                doc.ClearSelection();
                sr.CreateSelection();
                dynamic f = doc.ExportBitmap(arq, 802, 2, 4, larg, alt, 96, 96, 1, false, true);
                if (f != null) f.Finish();
                return File.Exists(arq);
            }
            catch (Exception ex) { Log.Erro("ExportarPng", ex); return false; }
        }

        /// <summary>Converte pixels para mm (Resolution em DPI como alternativa).</summary>
        public static double PxParaMm(double px)
        {
            double res;
            try
            {
                dynamic mmObj = Doc.ToUnits(px, 5);
                // The conversion result is used only when positive; zero, negative or a thrown
                // call falls through to the DPI formula.
                if (mmObj > 0) return (double)mmObj;
            }
            catch { }
            res = 96.0;
            try { res = Doc.Resolution; } catch { }
            // The formula is mm = px × 25.4 / dpi, with 96 when the resolution is unreadable or
            // not positive; for example, 96 px at 96 DPI gives 25.4 mm.
            return px * 25.4 / (res > 0 ? res : 96.0);
        }

        /// <summary>Origem da exibicao ativa.</summary>
        public static void CentroTela(out double x, out double y)
        {
            // Zero defaults remain whenever reading the window, view or origin throws.
            x = 0; y = 0;
            try
            {
                dynamic v = App.ActiveWindow.ActiveView;
                x = (double)v.OriginX;
                y = (double)v.OriginY;
            }
            catch { }
        }

        public sealed partial class Mm : IDisposable
        {
            private readonly dynamic d; private readonly int u, r;
        }
    }
}
