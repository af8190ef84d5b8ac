using System;
using System.IO;

namespace BriveVo
{
    /// <summary>
    /// Ferramenta de Sangria/Corte.
    /// </summary>
    internal sealed partial class SangriaCorte : Ferramenta
    {
        // Cor das guias ("Guidelines"): procura primeiro nas paletas abertas,
        // depois como spot color nomeada, depois na paleta XML do plugin
        // e, por fim, usa uma cor CMYK fixa.
        internal static object CorGuidelines()
        {
            dynamic app = Cdr.App;
            // 1) achar a cor "Guidelines" varrendo Palettes
            try
            {
                foreach (var pal in app.Palettes)
                {
                    // Each palette gets its own try, so one palette that throws does not end the
                    // scan.
                    try
                    {
                        int chave = (int)pal.FindColor("Guidelines");
                        // Only positive keys count as found; zero or negative moves on to the next
                        // palette.
                        if (chave > 0)
                        {
                            var v = pal.Color[chave];
                            if (v != null) return v;
                        }
                    }
                    catch { }
                }
            }
            catch { }
            // 2) spot color nomeada
            try
            {
                var sp = app.CreateSpotColorByName("BriveVo Guias", "Guidelines");
                if (sp != null) return sp;
            }
            catch { }
            // 2b) paleta exportada do plugin (XML)
            try
            {
                string gp = Path.Combine(Pastas.Plugin, "BriveVo_Guidelines.xml");
                if (File.Exists(gp))
                {
                    dynamic pal = app.Palettes.Open(gp);
                    try
                    {
                        // Spot creation is retried once the palette file is open, in case the
                        // named colour only resolves with that palette loaded. A failure here
                        // still falls through to the direct lookup below.
                        var sp = app.CreateSpotColorByName("BriveVo Guias", "Guidelines");
                        if (sp != null) return sp;
                    }
                    catch { }
                    if (pal != null)
                    {
                        // This lookup is confined to the palette just opened.
                        int chave = (int)pal.FindColor("Guidelines");
                        if (chave > 0)
                            return pal.Color[chave];
                    }
                }
                else Log.Info("paleta Guidelines ausente: " + gp);
            }
            catch (Exception e) { Log.Erro("paleta guias", e); }
            // 3) ultimo recurso: CMYK verde fixo
            return app.CreateCMYKColor(73, 0, 47, 30);
        }
    }
}
