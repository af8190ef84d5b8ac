/*
 * Groups shapes into columns: sorted by left edge, each joins the open cluster only if its overlap
 * with the cluster's span exceeds half the narrower width, else it starts a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    internal sealed partial class NumerosMx : Ferramenta
    {
        private static List<List<object>> Clusters(List<object> sel)
        {
            var items = sel.Select(s => { dynamic ds = s; double l, t, wd, h; Cdr.Caixa(ds, out l, out t, out wd, out h); return new { s = ds, x = l, w = wd }; })
                           .OrderBy(o => o.x).ToList();
            var clusters = new List<List<object>>();
            List<object> cur = null;
            double cmin = 0, cmax = 0;
            foreach (var it in items)
            {
                if (cur == null) { cur = new List<object> { it.s }; cmin = it.x; cmax = it.x + it.w; continue; }
                var ov = Math.Min(it.x + it.w, cmax) - Math.Max(it.x, cmin);
                var wmin = Math.Min(it.w, cmax - cmin);
                // Example: span 0–10 and an item at x=6, w=10 overlap by 4, not above 5, so a new
                // cluster opens.
                if (ov > 0.5 * wmin) { cur.Add(it.s); if (it.x + it.w > cmax) cmax = it.x + it.w; }
                else { clusters.Add(cur); cur = new List<object> { it.s }; cmin = it.x; cmax = it.x + it.w; }
            }
            // Adds the last open cluster, so an empty selection yields an empty list.
            if (cur != null) clusters.Add(cur);
            return clusters;
        }
    }
}
