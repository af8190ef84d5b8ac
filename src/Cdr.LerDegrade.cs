/*
 * Reads a shape's fountain fill into gradient endpoints and a sorted list of color stops,
 * returning false when the fill is not type 1, cannot be read, or has coincident endpoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    internal static partial class Cdr
    {
        // Lee el degradado Fountain del relleno. Devuelve g = {sx, sy, ex, ey}; paradas = {pos 0..1, color}
        // ordenadas, incluyendo siempre inicio y fin. Las paradas intermedias (pos 1..99) se agregan sin repetir posicion.
        private static bool LerDegrade(dynamic f, out double[] g, out List<KeyValuePair<double, string>> paradas)
        {
            g = null; paradas = null;
            try
            {
                dynamic u = f.Fill.Fountain;
                // Other fountain types return false with both outputs still null.
                if ((int)u.Type != 1) return false;
                g = new double[4];
                g[0] = (double)u.StartX; g[1] = (double)u.StartY;
                g[2] = (double)u.EndX;   g[3] = (double)u.EndY;
                paradas = new List<KeyValuePair<double, string>>();
                paradas.Add(new KeyValuePair<double, string>(0d, Hex(u.StartColor)));
                // A failure reading the color collection is swallowed, so start and end stops are
                // still returned.
                try
                {
                    int n = u.Colors.Count;
                    HashSet<int> vistos = new HashSet<int>();
                    for (int h = 0; h <= n; h++)   // stops intermedios (pos 1..99)
                    {
                        try
                        {
                            dynamic o = Item(u.Colors, h);
                            if (o == null) continue;
                            int pos = (int)o.Position;
                            // Positions 0 and 100 are skipped because the start and end colors
                            // already fill them; position 50 becomes key 0.5.
                            if (pos <= 0 || pos >= 100) continue;
                            if (!vistos.Add(pos)) continue;   // dedupe
                            paradas.Add(new KeyValuePair<double, string>(pos / 100.0, Hex(o.Color)));
                        }
                        catch { }
                    }
                }
                catch { }
                paradas.Add(new KeyValuePair<double, string>(1d, Hex(u.EndColor)));
                paradas = paradas.OrderBy(p => p.Key).ToList();
                // Sum of axis distances; start (10,20) and end (10,20) give 0, returning false
                // with outputs left filled.
                return Math.Abs(g[2] - g[0]) + Math.Abs(g[3] - g[1]) > 1e-6;
            }
            catch { g = null; paradas = null; return false; }
        }
    }
}
