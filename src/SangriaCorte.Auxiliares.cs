/*
 * Late-bound helpers read an object's StaticID, Name and center, returning null, "" or false when
 * access or conversion throws.
 */
using System;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
        static string Id(dynamic s) { try { return Convert.ToString(s.StaticID); } catch { return null; } }
        static string Nome(dynamic s) { try { return (string)s.Name ?? ""; } catch { return ""; } }
        /// <summary>
        /// Both axis gaps must be strictly under 1.0: centers (0,0) and (0.9,0.5) match, but (1,0)
        /// does not.
        /// </summary>
        static bool Perto(dynamic a, dynamic b) { try { return Math.Abs((double)a.CenterX - (double)b.CenterX) < 1.0 && Math.Abs((double)a.CenterY - (double)b.CenterY) < 1.0; } catch { return false; } }
    }
}
