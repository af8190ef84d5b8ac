/*
 * Builds drawable paths from a selection of shapes, ordered by descending ZOrdem, and returns the
 * bounding box of those paths through the out parameters. FolhasComRecorte expands each selected
 * shape into leaf shapes, each paired with its clipping shape. Each leaf's geometry then gets
 * fill, stroke, CMYK and gradient data from the shape's fill and outline. When cor is given, it
 * replaces any fill or stroke colour that is present, and the CMYK and gradient data are dropped.
 * A failure on one leaf is logged, and only that leaf is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    internal static partial class Cdr
    {
        internal static List<Caminho> Caminhos(List<dynamic> sel, string cor, out double x0, out double y0, out double x1, out double y1)
        {
            // ZOrdem gets both the shape and its index. OrderByDescending is stable, so equal
            // values keep selection order, and this order sets the order of the returned list.
            var ord = sel.Select((s, i) => new { s, z = ZOrdem(s, i) }).OrderByDescending(a => a.z).Select(a => a.s).ToList();
            var folhas = new List<KeyValuePair<dynamic, dynamic>>();
            foreach (var f in ord)
                Cdr.FolhasComRecorte(f, null, folhas); // cada folha vem junto com o seu recortador (ou null)
            var r = new List<Caminho>();
            var grupos = new Dictionary<int, Caminho>(); // forma recortante (StaticID) -> Caminho, gerado uma unica vez
            // The bounds start inverted so that the first point sets them. If no leaf yields a
            // path, they stay inverted, with x0 greater than x1.
            x0 = double.MaxValue; y0 = double.MaxValue; x1 = double.MinValue; y1 = double.MinValue;
            foreach (var pf in folhas)
            {
                dynamic f = pf.Key, recAqui = pf.Value;
                try
                {
                    dynamic g = Geometria(f);
                    if (g == null) continue;
                    // A property read that throws leaves its values null, so a broken fill or
                    // outline drops only that part of the leaf.
                    string tc = null, tb = null, hex = null, hex2 = null; double w = 0; double[] st = null; List<KeyValuePair<double, string>> paradas = null;
                    try
                    {
                        int tp = f.Fill.Type;
                        if (tp == 1)
                        { // solido
                            tb = Hex(f.Fill.UniformColor);
                            hex = Cmyk(f.Fill.UniformColor);
                        }
                        else if (tp == 2)
                        { // gradiente
                            try
                            {
                                tb = Hex(f.Fill.Fountain.StartColor);
                                hex = Cmyk(f.Fill.Fountain.StartColor);
                            }
                            catch { tb = "#808080"; }
                            // With a forced colour the gradient is not read, so G and Paradas stay
                            // null.
                            if (cor == null)
                                LerDegrade(f, out st, out paradas);
                        }
                        else if (tp != 0) tb = "#808080"; // outros preenchimentos -> cinza de aviso
                    }
                    catch { }
                    try
                    {
                        dynamic o = f.Outline;
                        if (((int)o.Type) != 0)
                        {
                            tc = Hex(o.Color);
                            hex2 = Cmyk(o.Color);
                            w = (double)o.Width;
                        }
                    }
                    catch { }
                    // A leaf with fill type 0 and outline type 0 has nothing to draw.
                    if (tc == null && tb == null) continue;

                    ((dynamic)g).Traco = w;
                    ((dynamic)g).Fill = cor != null && tb != null ? cor : tb;
                    ((dynamic)g).Stroke = cor != null && tc != null ? cor : tc;
                    ((dynamic)g).CmykF = cor != null ? null : hex;
                    ((dynamic)g).CmykS = cor != null ? null : hex2;
                    ((dynamic)g).G = st;
                    ((dynamic)g).Paradas = paradas;
                    // Recorte: anexa a geometria do recortador, gerada uma vez por forma recortante.
                    if (recAqui != null)
                    {
                        int key = 0;
                        try
                        {
                            key = (int)((dynamic)recAqui).StaticID;
                        }
                        catch { }
                        Caminho caminho;
                        // Leaves that share a clipping shape reuse one Caminho instead of
                        // rebuilding its geometry.
                        if (!grupos.TryGetValue(key, out caminho)) { caminho = Geometria(recAqui); grupos[key] = caminho; }
                        ((dynamic)g).Recorte = caminho;
                    }
                    // Each point n is read as [x, y]. Only kept paths widen the bounds, and the
                    // clip geometry does not.
                    foreach (dynamic n in g.Pts)
                    {
                        x0 = Math.Min(x0, n[0]);
                        y0 = Math.Min(y0, n[1]);
                        x1 = Math.Max(x1, n[0]);
                        y1 = Math.Max(y1, n[1]);
                    }
                    r.Add(g);
                }
                catch (Exception e) { Log.Erro("vetores da selecao", e); }
            }
            return r;
        }
    }
}
