/*
 * Copies one piece's objects onto a target layer, keeping only the leaf shapes whose role letters
 * appear in the requested set. The copies are grouped, optionally scaled and rotated about the
 * piece centre, and recoloured or restyled by role. Finally the group is moved so that centre
 * lands on the requested point. Piece coordinates are turned into copy coordinates through the
 * offset measured on the first copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        // Coloca uma peça na folha, mantendo só os traços dos papéis pedidos.
        private static void Colocar(object lyr, Peca pc, Dictionary<int, Objeto> byI, string manter,
            double px, double py, double rot, object cor, ref int desalinhou, double escala = 1.0)
        {
            var copias = new List<object>();
            bool refDone = false; double dx = 0, dy = 0;
            // Copies run from highest ZOrder down, with the original list position breaking ties.
            foreach (int i in pc.Objs.Select((v, k) => new { i = v, k, z = byI[v].Shape.ZOrder }).OrderByDescending(t => t.z).ThenBy(t => t.k).Select(t => t.i).ToList())
            {
                Objeto o = byI[i];
                if (!o.Papeis.Any(ch => manter.IndexOf(ch) >= 0)) continue;
                dynamic cp = o.Shape.CopyToLayer(lyr);
                if (!refDone)
                {
                    // This offset from the first copy converts every piece coordinate below; for
                    // example, a stored X0 of 10 with the copy at 12 gives a dx of 2.
                    dx = (double)cp.PositionX - o.X0; dy = (double)cp.PositionY - o.Y0; refDone = true;
                }
                List<object> folhas = new List<object>(); Folhas(cp, folhas);
                // When the leaf count matches the role string, leaf k is judged by role k.
                // Otherwise the object counts as misaligned, and each leaf's role is read back
                // with PapelDe, unless there is only one leaf, which is then kept.
                if (folhas.Count != o.Papeis.Length)
                {
                    desalinhou++;
                    if (folhas.Count > 1)
                        for (int k = folhas.Count - 1; k >= 0; k--)
                            if (manter.IndexOf(PapelDe(folhas[k])) < 0) { try { ((dynamic)folhas[k]).Delete(); } catch { } }
                }
                else
                    for (int k = folhas.Count - 1; k >= 0; k--)
                        if (manter.IndexOf(o.Papeis[k]) < 0) { try { ((dynamic)folhas[k]).Delete(); } catch { } }   // esse papel nesse papel não existe: tira
                copias.Add(cp);
            }
            // If no object had a kept role, nothing is placed or moved.
            if (copias.Count == 0) return;
            dynamic shp;
            if (copias.Count == 1) shp = copias[0];
            else { dynamic sr = Cdr.App.CreateShapeRange(); foreach (var c in copias) sr.Add(c); shp = sr.Group(); }
            if (System.Math.Abs(escala - 1.0) > 1e-6)
            {
                // Scaling is anchored at the piece centre, so the rotation and the final move
                // below still use that same point.
                double bx = pc.X0 + pc.W / 2.0 + dx, by = pc.Y0 + pc.H / 2.0 + dy;
                try { shp.StretchEx(bx, by, escala, escala, true); }
                catch { double gxb=0,gyb=0,gwb=0,ghb=0; Cdr.Caixa(shp, out gxb, out gyb, out gwb, out ghb);
                    double cx=gxb+gwb/2.0, cy=gyb+ghb/2.0; shp.Stretch(escala, escala, true); double gx2,gy2,gw2,gh2;
                    // The group is shifted so its centre sits where scaling about the anchor would
                    // put it, at bx+(cx-bx)*escala.
                    Cdr.Caixa(shp, out gx2, out gy2, out gw2, out gh2); shp.Move(bx+(cx-bx)*escala-(gx2+gw2/2), by+(cy-by)*escala-(gy2+gh2/2)); }
            }
            if (cor != null)
            {
                List<object> vetores = new List<object>(); Folhas(shp, vetores);
                foreach (dynamic v in vetores) { try { v.Outline.Color.CopyAssign(cor); } catch { } }
            }
            if (manter == "g")
            {
                List<object> traces = new List<object>(); Folhas(shp, traces);
                foreach (object v in traces) { try { SangriaCorte.EstiloGuia(v, null); } catch { } }
            }
            if (manter == "c")
            {   List<object> traces = new List<object>(); Folhas(shp, traces);
                foreach (dynamic v in traces) { try { v.Outline.Width = Fio; } catch { } }
            }
            if (System.Math.Abs(rot) > 0.001)
            {
                double cx = pc.X0 + pc.W / 2.0 + dx, cy = pc.Y0 + pc.H / 2.0 + dy;
                try { shp.RotateEx(rot, cx, cy); } catch { try { shp.Rotate(rot); } catch { } }
            }
            // With X0 10, W 20 and dx 2 the centre is 22, so a px of 100 moves the group by 78.
            shp.Move(px - (pc.X0 + pc.W / 2.0 + dx), py - (pc.Y0 + pc.H / 2.0 + dy));
        }
    }
}
