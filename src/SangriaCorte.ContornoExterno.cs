/*
 * Offsets a duplicate of the shape outward by mm, splits the contour result into pieces and
 * returns the piece with the largest bounding box after deleting the others; any failure is logged
 * and yields null.
 */
using System;
using System.Drawing.Imaging;
using static BriveVo.K.cdrContourDirection;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
        // ---------------- contorno externo via CreateContour ----------------
        internal static dynamic ContornoExterno(dynamic shp, double mm)
        {
            try
            {
                dynamic desenho = shp.Duplicate(0, 0);
                dynamic inf = desenho.CreateContour(cdrContourOutside, mm, 1);
                dynamic subs = inf.Separate();
                dynamic maior = null;
                double area = 0;
                foreach (dynamic s in subs)
                {
                    // Pieces are ranked by bounding-box width times height, not true area: a 10 by
                    // 2 piece (20) beats a 4 by 4 piece (16).
                    dynamic produto = s.SizeWidth * s.SizeHeight;
                    // Strictly greater keeps the first piece on ties.
                    if (produto > area)
                    {
                        area = (double)produto;
                        maior = s;
                    }
                }
                // Deletion waits for a second pass so no piece is removed before the largest is
                // known; one failed delete doesn't stop the rest.
                foreach (dynamic s in subs)
                {
                    if (s != maior)
                    {
                        try { s.Delete(); } catch { }
                    }
                }
                return maior;
            }
            catch (Exception ex)
            {
                Log.Erro("contorno", ex);
                // Callers must handle null.
                return null;
            }
        }
    }
}
