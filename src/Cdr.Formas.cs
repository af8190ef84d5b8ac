/*
 * Finds Corel shapes by id across the open document's pages, reads their bounding boxes through
 * late-bound COM calls, and flattens groups and PowerClip contents into leaf shapes. Area is width
 * times height from Caixa, and Folhas calls itself for each child.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Reflection;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Drawing.Imaging;
using System.Windows.Controls;
using System.Windows.Forms;

namespace BriveVo
{
    /// <summary>Chamada tardia para Corel COM.</summary>
    internal static partial class Cdr
    {
        public static object AcharShape(int id)
        {
            // Id 0 or no open document returns null without touching Doc.
            if (id == 0 || !TemDoc) return null;
            foreach (dynamic pg in Doc.Pages)
            {
                try
                {
                    // Errors on a page are swallowed so the search moves on, and the first page
                    // with a match wins.
                    dynamic s = pg.FindShape(Missing.Value, Missing.Value, id, true);
                    if (s != null) return s;
                } catch { }
            }
            return null;
        }
        public static void Caixa(dynamic s, out double x, out double y, out double w, out double h)
        {
            double ox = 0, oy = 0, ow = 0, oh = 0;
            try { s.GetBoundingBox(out ox, out oy, out ow, out oh, false); }
            catch { s.GetBoundingBox(out ox, out oy, out ow, out oh); }
            x = ox; y = oy; w = ow; h = oh;
        }
        public static double Area(object s) { double x, y, w, h; Caixa(s, out x, out y, out w, out h); return w * h; }
        public static void Folhas(dynamic s, System.Collections.Generic.List<object> l)
        {
            // Desce em grupos e PowerClips: cada folha vira área, e o grupo nunca vira rastro.
            try
            {
                // Type 7 is handled as a group: only its children are added, never the group.
                if (s.Type == 7) { foreach (dynamic c in s.Shapes) Folhas(c, l); } else { l.Add(s); }
                // A shape with a PowerClip is added and its clipped contents are added too.
                if (TemPC(s)) { foreach (dynamic d in s.PowerClip.Shapes) Folhas(d, l); }
            } catch { }
        }
    }
}
