/*
 * Returns the largest shape, gathered as leaves from the objects Achar yields for lista, that is
 * not bse, passes SemFundo and Cdr.Fechada, has a dashed outline, fits inside the box of bse and
 * covers at least 35% of its area; returns null if none qualifies.
 */
using System.Collections.Generic;
using System.Windows.Forms;
namespace BriveVo
{
    internal sealed partial class ReplicaFit : Ferramenta
    {
        private static object GuiaDe(object bse, List<int> lista)
        {
            double baseX = default;
            double baseY = default;
            double baseW = default;
            double baseH = default;
            double itemX = default;
            double itemY = default;
            double itemW = default;
            double itemH = default;
            List<object> list = new List<object>();
            foreach (dynamic item in Achar(lista))
            {
                Cdr.Folhas(item, list);
            }
            Cdr.Caixa((dynamic)bse, out baseX, out baseY, out baseW, out baseH);
            object result = null;
            double num = 0.0;
            foreach (dynamic item2 in list)
            {
                try
                {
                    // Comparing StaticID keeps bse itself from being chosen when it is also among
                    // the leaves.
                    if ((int)item2.StaticID == (int)((dynamic)bse).StaticID || !SemFundo(item2) || !Cdr.Fechada(item2))
                    {
                        continue;
                    }
                    bool value = false;
                    // If the outline style cannot be read, the shape is treated as not dashed and
                    // skipped.
                    try
                    {
                        value = (int)item2.Outline.Style.DashCount > 0;
                    }
                    catch { }
                    if (!value)
                    {
                        continue;
                    }
                    Cdr.Caixa(item2, out itemX, out itemY, out itemW, out itemH);
                    // For a 100×50 base, the item's area must be at least 1750 and each edge may
                    // overhang by up to 1.0; only a strictly larger area replaces the current
                    // pick.
                    if (itemW * itemH >= 0.35 * baseW * baseH && itemX >= baseX - 1.0 && itemY >= baseY - 1.0 && itemX + itemW <= baseX + baseW + 1.0 && itemY + itemH <= baseY + baseH + 1.0 && itemW * itemH > num)
                    {
                        num = itemW * itemH;
                        result = item2;
                    }
                }
                catch { }
            }
            return result;
        }
    }
}
