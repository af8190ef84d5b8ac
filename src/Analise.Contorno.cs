/*
 * Turns a late-bound drawing shape into a list of flat coordinate arrays (x0, y0, x1, y1, …), one
 * per subpath. It reads the shape's curve directly, or else converts a temporary duplicate to
 * curves and reads that, deleting the duplicate when done. Each segment adds its start point, and
 * type 1 segments are also sampled along their length. The points then pass through
 * Geo.Simplificar with tolerance 0.02. Errors during traversal are logged, and any subpaths
 * collected before the error are still returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    internal sealed partial class Analise
    {
        // late-bound: s é um Shape COM do aplicativo de desenho.
        internal static List<double[]> Contorno(dynamic s, bool repetirInicio)
        {
            // The result stays empty when no curve can be obtained at all.
            var r = new List<double[]>();
            dynamic geo = null;
            dynamic tmp = null;
            try { geo = s.Curve; } catch { }
            if (geo == null)
            {
                try
                {
                    // The duplicate is converted instead of s, so the caller's shape is left
                    // unchanged; tmp is kept so the finally block can delete it.
                    tmp = s.Duplicate(0, 0);
                    tmp.ConvertToCurves();
                    geo = tmp.Curve;
                }
                catch { geo = null; }
            }
            try
            {
                if (geo == null) return r;
                foreach (dynamic path in (IEnumerable)geo.SubPaths)
                {
                    var pts = new List<double>();
                    dynamic ult = null;
                    foreach (dynamic seg in (IEnumerable)path.Segments)
                    {
                        double x = 0, y = 0;
                        // GetPointPositionAt passa param por referencia (ref).
                        seg.GetPointPositionAt(ref x, ref y, 0.0, 2);
                        // Only each segment's start point is added here; its end comes from the
                        // next segment's start, or from the open-path step below.
                        pts.Add(x); pts.Add(y);
                        int typ = (int)seg.Type;
                        if (typ == 1) // tipo 1 -> amostrar ao longo do segmento
                        {
                            double comp = 0;
                            try { comp = (double)seg.Length; } catch { }
                            // When Length is missing or not positive, it is estimated as the
                            // summed length of 16 chords taken from the start point.
                            if (comp <= 0)
                            {
                                double xa = x, ya = y;
                                for (int p = 1; p <= 16; p++)
                                {
                                    double px = 0, py = 0;
                                    seg.GetPointPositionAt(ref px, ref py, p / 16.0, 2);
                                    comp += Math.Sqrt((px - xa) * (px - xa) + (py - ya) * (py - ya));
                                    xa = px; ya = py;
                                }
                            }
                            // This gives about one sample per 0.5 units, clamped to the range 4 to
                            // 600. For example, comp 10 gives ceil(20) = 20, and the loop then
                            // adds the 19 interior points for k = 1..19.
                            int n = Math.Max(4, Math.Min(600, (int)Math.Ceiling(comp / 0.5)));
                            for (int k = 1; k < n; k++)
                            {
                                double px = 0, py = 0;
                                seg.GetPointPositionAt(ref px, ref py, k / (double)n, 2);
                                pts.Add(px); pts.Add(py);
                            }
                        }
                        ult = seg;
                    }
                    // subpath aberto: acrescenta o ponto final do ultimo segmento
                    var fechado = true;
                    // If Closed cannot be read, the path counts as closed, so no end point is
                    // appended and the start may be repeated.
                    try { fechado = (bool)path.Closed; } catch { }
                    if (!fechado && ult != null)
                    {
                        double ex = 0, ey = 0;
                        ult.GetPointPositionAt(ref ex, ref ey, 1.0, 2);
                        pts.Add(ex); pts.Add(ey);
                    }
                    // Subpaths with fewer than two points (4 values) are dropped.
                    if (pts.Count >= 4)
                    {
                        var a = Geo.Simplificar(pts.ToArray(), 0.02);
                        // For closed paths, when requested, the first point is appended again so
                        // the polyline ends where it began.
                        if (repetirInicio & fechado && a.Length >= 4)
                        {
                            var b = new double[a.Length + 2];
                            Array.Copy(a, b, a.Length);
                            b[a.Length] = a[0]; b[a.Length + 1] = a[1];
                            a = b;
                        }
                        r.Add(a);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Erro("poligono", ex);
            }
            finally
            {
                // Errors from Delete are swallowed so cleanup cannot replace the returned result.
                try { if (tmp != null) tmp.Delete(); } catch { }
            }
            return r;
        }
    }
}
