/*
 * Creates a background rectangle, optionally round-cornered, fills it with corFundo or zero CMYK,
 * names it and sends it to the back.
 */
using System;
using System.Linq;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        static object Retangulo(dynamic lyr, double rx, double ry, double rw, double rh, Opcoes o)
        {
            dynamic f;
            if (o.Cantos && o.Raio > 0)
            {
                // Caps the radius at half the shorter side: Raio 10 on a 12 by 30 rectangle gives
                // 6.
                double r = Math.Min(o.Raio, Math.Min(rw, rh) / 2.0);
                f = lyr.CreateRectangle2(0, 0, rw, rh, r, r, r, r);
            }
            else
            {
                f = lyr.CreateRectangle2(0, 0, rw, rh);
            }
            // The shape is created at the origin, so its final position comes only from this move.
            f.SetPosition(rx, ry);
            return f;
        }

        void FundoCor(dynamic lyr, double rx, double ry, double rw, double rh, Opcoes o)
        {
            dynamic f = Retangulo(lyr, rx, ry, rw, rh, o);
            try
            {
                // Fill errors are swallowed, so the shape keeps its default fill.
                if (corFundo != null) f.Fill.ApplyUniformFill(corFundo);
                else f.Fill.UniformColor.CMYKAssign(0, 0, 0, 0);
            }
            catch { }
            try { dynamic o2 = f.Outline; o2.Type = 0; } catch { }
            f.Name = "Fundo da cartela";
            try { f.OrderToBack(); } catch { }
        }
    }
}
