using System;
using System.Windows;
using System.Windows.Media;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
        /// <summary>
        /// Faixa de sangria: duplica o corte, converte em curvas, aplica contorno
        /// preto com o dobro da medida, converte o contorno em objeto e solda
        /// esse anel com o duplicado. Retorna o objeto soldado; em caso de falha,
        /// recorre ao contorno externo.
        /// </summary>
        internal static object CriarSangria(dynamic corte, double mm)
        {
            dynamic faixa = null;
            dynamic anel = null;
            try
            {
                faixa = corte.Duplicate(0, 0);
                // A failed conversion is ignored and the duplicate is used as is.
                try { faixa.ConvertToCurves(); } catch { }
                faixa.Fill.ApplyUniformFill(Cdr.App.CreateRGBColor(0, 0, 0));
                faixa.Outline.Type = 1;
                // The stroke straddles the path, so doubling it gives the requested bleed outside
                // the edge: 3 mm becomes a 6 mm stroke reaching 3 mm out.
                faixa.Outline.Width = mm * 2.0;
                faixa.Outline.LineJoin = 1;
                faixa.Outline.Color.RGBAssign(0, 0, 0);
                anel = faixa.Outline.ConvertToObject();
                if (anel == null) throw new Exception("sem anel");
                faixa.Outline.SetNoOutline();
                dynamic combinado = anel.Weld(faixa);
                if (combinado == null) throw new Exception("sem uniao");
                return combinado;
            }
            catch
            {
                // Remove partial copies before falling back, so a failed attempt leaves no stray
                // shapes beside the contour.
                try { if (faixa != null) faixa.Delete(); } catch { }
                try { if (anel != null) anel.Delete(); } catch { }
                return ContornoExterno(corte, mm);
            }
        }
    }
}
