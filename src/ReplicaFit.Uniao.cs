/*
 * Helpers over dynamic shape objects: one merges the boxes of a collection into a single bounding
 * box, and two walk type-7 shapes recursively through their Shapes to test for a listed StaticID
 * or for any fill.
 */
using System;
using System.Collections.Generic;

namespace BriveVo
{
    internal sealed partial class ReplicaFit : Ferramenta
    {
        private static void Uniao(List<object> col, out double x0, out double y0, out double x1, out double y1)
        {
            // Seeded with extremes so the first box replaces them; an empty list leaves x0 above
            // x1.
            x0 = y0 = double.MaxValue; x1 = y1 = double.MinValue;
            foreach (dynamic c in col) { double x, y, w, h; Cdr.Caixa(c, out x, out y, out w, out h); x0 = Math.Min(x0, x); y0 = Math.Min(y0, y); x1 = Math.Max(x1, x + w); y1 = Math.Max(y1, y + h); }
        }
        private static bool ContemBase(dynamic s, HashSet<int> bases)
        {
            if (bases.Contains((int)s.StaticID)) return true;
            // Only type 7 recurses; any matching descendant returns true.
            if ((int)s.Type == 7) foreach (dynamic f in s.Shapes) if (ContemBase(f, bases)) return true;
            return false;
        }
        private static bool TemPreench(dynamic s)
        {
            int t = s.Type;
            if (t == 7) { foreach (dynamic f in s.Shapes) { if (TemPreench(f)) return true; } return false; }
            // Types 6 and 5 count as filled outright; others need Cdr.TemPC or a false SemFundo.
            return (t == 6 || t == 5) || Cdr.TemPC(s) || !SemFundo(s);
        }
    }
}
