/*
 * Finds the colour for cut contours through a chain of fallbacks, using the host application's
 * object model late-bound through dynamic. Each step swallows its own exceptions, so a failure
 * just moves on to the next step, and only the third step logs an error.
 */
using System;
using System.Drawing;
using System.Windows;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
        // cor do CutContour: procura "CutContour" nas paletas; se nao tiver,
        // cria a cor spot na paleta "BriveVo"; por fim usa CMYK 0,100,0,0.
        internal static object CorCutContour()
        {
            dynamic a = Cdr.App;
            try // 1. procurar no seletor de cores (sem abrir)
            {
                foreach (var pa in a.Palettes)
                {
                    try
                    {
                        int idx = pa.FindColor("CutContour");
                        // only a positive index counts as found, so zero or a negative value moves
                        // on to the next palette; the inner try stops one bad palette from ending
                        // the search
                        if (idx > 0)
                        {
                            dynamic col = pa.Color[idx];
                            if (col != null) return col;
                        }
                    }
                    catch { }
                }
            }
            catch { }
            // reached only when no open palette returned a colour
            try // 2. criar na paleta BriveVo
            {
                dynamic pr = a.CreateSpotColorByName("BriveVo", "CutContour");
                if (pr != null) return pr;
            }
            catch { }
            try // 3. plano B: paleta pronta ao lado do addin
            {
                string dirs = System.IO.Path.Combine(Pastas.Plugin, "BriveVo_CutContour.xml");
                if (System.IO.File.Exists(dirs))
                {
                    // the palette file is opened before creating the spot colour again so the name
                    // can be found in it; if that still fails, the colour is read straight from
                    // the opened palette
                    dynamic pl = a.Palettes.Open(dirs);
                    try
                    {
                        dynamic pr = a.CreateSpotColorByName("BriveVo", "CutContour");
                        if (pr != null) return pr;
                    }
                    catch { }
                    if (pl != null)
                    {
                        int indx = pl.FindColor("CutContour");
                        if (indx > 0) return pl.Color[indx];
                    }
                }
            }
            catch (Exception er) { Log.Erro("paleta", er); }
            // last resort when every step returned null, found nothing or threw: CMYK 0,100,0,0,
            // magenta only
            return a.CreateCMYKColor(0, 100, 0, 0);
        }

        private bool verCorte = true;
        private bool verSang = true;
        private bool redondo = true;

        public SangriaCorte()
        {
        }
    }
}
