/*
 * Builds a single welded shape from a copy of the input, leaving the original untouched. Groups
 * are fully ungrouped, and pieces matching SoLinha are dropped when others remain. Images become
 * rectangles over their bounds, and other pieces are converted to curves before all are welded.
 * Any exception is logged and yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    sealed partial class SangriaCorte : Ferramenta
    {
        internal static dynamic Silhueta(dynamic s)
        {
            try
            {
                dynamic dup = s.Duplicate(0, 0);        // nao mexe no original
                // When Cdr.TemPC holds for the copy, the ungroup and weld path is skipped
                // entirely.
                if (Cdr.TemPC(dup))
                { EsvaziarPC(dup); return SemPC(dup); }
                var parts = new List<dynamic>();
                if (dup.Type == 7)                      // grupo: desagrupa tudo
                { foreach (var h in dup.UngroupAllEx()) parts.Add(h); }
                else parts.Add(dup);
                dynamic layer = dup.Layer;
                if (parts.Count > 1)                    // pecas so de linha saem quando
                {                                       // ha formas de verdade
                    var rs = parts.Where(f => !SoLinha(f)).ToList();
                    // For example, if two of three parts match SoLinha, that pair is deleted and
                    // one remains. If every part matches, nothing is removed.
                    if (rs.Count > 0 && rs.Count < parts.Count)
                    {
                        // Deletion failures are ignored so one bad piece does not abort the
                        // silhouette.
                        foreach (var f in parts) if (!rs.Contains(f))
                                try { f.Delete(); } catch { }
                        parts = rs;
                    }
                }
                for (int i = 0; i < parts.Count; i++)
                {
                    dynamic p = parts[i];
                    if (p.Type == 5)                    // imagem: vira o retangulo do contorno
                    {
                        var r = layer.CreateRectangle(p.LeftX, p.TopY, p.RightX, p.BottomY);
                        p.Delete();
                        // The rectangle replaces the image at the same index so it still takes
                        // part in the weld.
                        parts[i] = r;
                        continue;
                    }
                    // These pieces are emptied but not converted, and they stay in the weld.
                    if (Cdr.TemPC(p)) { EsvaziarPC(p); continue; }
                    try { p.ConvertToCurves(); } catch { }
                }
                // The result of each weld is the input to the next. A single part is returned
                // unwelded.
                dynamic g = parts[0];
                for (int i = 1; i < parts.Count; i++) g = g.Weld(parts[i]);
                return g;
            }
            catch (Exception e) { Log.Erro("silhueta", e); return null; }
        }
    }
}
