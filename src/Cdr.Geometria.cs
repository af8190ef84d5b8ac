/*
 * Turns a CorelDRAW shape into lists of path commands and points, reading the shape's own curve
 * when it can and otherwise converting a temporary duplicate, which is deleted afterwards.
 */
namespace BriveVo
{
    /// <summary>Entrada do CorelDRAW. Geometria: Shape.Curve.SubPaths[].Segments[].</summary>
    internal static partial class Cdr
    {
        /// <summary>
        /// Returns null for shape types 7 and 5, on any logged error, or when no segment was read.
        /// </summary>
        private static Caminho Geometria(dynamic f)
        {
            dynamic tmp = null;
            try
            {
                int tipo = f.Type;
                if (tipo == 7 || tipo == 5) return null;
                dynamic cur = null;
                if (tipo == 3) { try { cur = f.Curve; } catch { } }
                if (cur == null)
                {
                    // Converting a duplicate leaves f unconverted; the finally block deletes the
                    // duplicate.
                    tmp = f.Duplicate(0, 0);
                    if (TemPC(tmp))
                    {
                        try { dynamic pc = tmp.PowerClip.ExtractShapes(); if (pc != null) pc.Delete(); } catch { }
                    }
                    tmp.ConvertToCurves();
                    cur = tmp.Curve;
                }
                var pts = new System.Collections.Generic.List<double[]>();
                var cmd = new System.Collections.Generic.List<string>();
                // Each subpath starts with M at its first start node, then each segment adds C
                // with three points (two control points and the end) or L with one.
                foreach (dynamic sp in cur.SubPaths)
                {
                    bool abriu = true;
                    foreach (dynamic s in sp.Segments)
                    {
                        double qx = (double)s.StartNode.PositionX, qy = (double)s.StartNode.PositionY;
                        double rx = (double)s.EndNode.PositionX, ry = (double)s.EndNode.PositionY;
                        if (abriu) { cmd.Add("M"); pts.Add(new double[] { qx, qy }); abriu = false; }
                        if ((int)s.Type == 1)
                        { cmd.Add("C"); pts.Add(new double[] { (double)s.StartingControlPointX, (double)s.StartingControlPointY }); pts.Add(new double[] { (double)s.EndingControlPointX, (double)s.EndingControlPointY }); pts.Add(new double[] { rx, ry }); }
                        else { cmd.Add("L"); pts.Add(new double[] { rx, ry }); }
                    }
                    // An unreadable Closed counts as closed; Z adds no point and needs at least
                    // one segment.
                    bool fecha = true; try { fecha = (bool)sp.Closed; } catch { }
                    if (!abriu && fecha) cmd.Add("Z");
                }
                // Example: an open two-line subpath gives M,L,L and three points.
                return pts.Count > 0 ? new Caminho { Pts = pts, Cmd = cmd } : null;
            }
            catch (System.Exception ex) { Log.Erro("geometria", ex); return null; }
            finally { if (tmp != null) { try { tmp.Delete(); } catch { } } }
        }
    }
}
