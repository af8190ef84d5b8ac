using System;
using System.Windows;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
        // Linhas abertas ou formas sem preenchimento (sem imagem nem PowerClip).
        private static bool SoLinha(dynamic f)
        {
            // Any failure reading these properties yields false.
            try
            {
                if ((int)f.Type == 5 || Cdr.TemPC(f)) return false;
                // Open curves count even if they have a fill.
                if ((int)f.Type == 3 && !(bool)f.Curve.Closed) return true;
                return (int)f.Fill.Type == 0;
            }
            catch { return false; }
        }

        // Extrai o conteúdo do PowerClip da forma e o apaga.
        internal static void EsvaziarPC(dynamic s)
        {
            // A null extraction is skipped; any error is swallowed.
            try { dynamic extraidos = s.PowerClip.ExtractShapes(); if (extraidos != null) extraidos.Delete(); } catch { }
        }
    }
}
