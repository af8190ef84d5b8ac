/*
 * Builds a Leaf from a dynamic shape and appends it to folhas. Each property read sits in its own
 * try/catch, so a missing member leaves that field at its default and the leaf is still added.
 */
using System;
using System.IO.Compression;

namespace BriveVo
{
    internal sealed partial class Analise
    {
        private void NovaFolha(Objeto o, dynamic s)
        {
            var f = new Leaf { O = o, S = s };
            try { string sg = ((string)s.Name ?? "").ToLowerInvariant();
                  f.Sangria = sg.Contains("sangria") || sg.Contains("bleed"); } catch { }
            // cor do preenchimento
            try {
                int tp = 0;
                // Type 0 leaves F null. Type 1 takes the uniform color. Any other type gets gray
                // with key "x".
                try { tp = (int)s.Fill.Type; } catch { }
                string uk; int[] rgb;
                if (tp != 0) {
                    if (tp == 1) { f.FKey = ChaveCor(s.Fill.UniformColor, out rgb, out uk); f.F = rgb; }
                    else { f.F = new[]{128,128,128}; f.FKey = "x"; }   // gradiente/padrão
                }
            } catch { }
            try {
                if ((int)s.Outline.Type == 1) {
                    f.LKey = ChaveCor(s.Outline.Color, out int[] rgb2, out string uk2); f.L = rgb2; f.LNome = uk2;
                    try { f.Dash = (int)s.Outline.Style.DashCount > 0; } catch { }   // tracejado
                }
            } catch { }
            // When Aberta(s) holds, a shape with both fill and outline keeps only the outline, so
            // SoLinha becomes true.
            if (f.F != null && f.L != null && Aberta(s)) { f.F = null; f.FKey = ""; }
            f.SoLinha = (f.F == null && f.L != null);
            try { f.X0 = (double)s.PositionX; f.Y0 = (double)s.PositionY;
                  // X1 is X0 plus width, so X0 10 with width 5 gives 15. If a read fails midway,
                  // the later bounds stay at their defaults.
                  f.X1 = f.X0 + (double)s.SizeWidth; f.Y1 = f.Y0 + (double)s.SizeHeight; } catch { }
            folhas.Add(f);
        }
    }
}
