/*
 * Gathers distinct normalized colour strings from a selection. Each selected item is passed with
 * the caller's folhas list to Cdr.Folhas, then every entry of that list contributes its fill and
 * outline colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    internal sealed partial class NumerosMx : Ferramenta
    {
        /// <summary>Reúne as folhas da seleção e devolve, sem repetições, as cores
        /// normalizadas dos preenchimentos uniformes e dos contornos.</summary>
        private static List<string> CoresDe(List<dynamic> sel, List<dynamic> folhas)
        {
            var relat = new List<string>();
            foreach (dynamic n in sel) Cdr.Folhas(n, folhas);
            foreach (dynamic f in folhas)
            {
                try
                {
                    if ((int)f.Fill.Type == 1)
                    {
                        dynamic cor = Svg.Desenho.Norm(Cdr.Hex(f.Fill.UniformColor));
                        // Null results are dropped, and the Contains check keeps first-seen order
                        // without duplicates.
                        if (cor != null && !relat.Contains(cor))
                            relat.Add(cor);
                    }
                }
                catch { }
                // A separate try means an exception while reading the fill still lets the outline
                // be checked.
                try
                {
                    if ((int)f.Outline.Type != 0)
                    {
                        dynamic cor = Svg.Desenho.Norm(Cdr.Hex(f.Outline.Color));
                        if (cor != null && !relat.Contains(cor))
                            relat.Add(cor);
                    }
                }
                catch { }
            }
            return relat;
        }
    }
}
