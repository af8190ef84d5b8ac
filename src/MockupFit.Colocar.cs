/*
 * Places the artwork held inside a target shape onto a mockup shape, bent to fit it. The target
 * and its PowerClip contents are duplicated, grouped with a reference outline, exported to a
 * temporary SVG and then deleted. The parsed SVG shapes are split by stroke colour: shapes stroked
 * with Marca give the reference box, and the rest are the art. The art is mapped from SVG
 * coordinates back into the target's box, passed through the deformer built from R, Mo and pr.T,
 * and drawn on the mockup's layer. Any earlier art named NomeArte is removed from the mockup's
 * PowerClip before the new art is added.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace BriveVo
{
    internal sealed partial class MockupFit : Ferramenta
    {
        /// <summary>
        /// Returns true only when new art was drawn and put into the mockup; false when the SVG
        /// export fails or DesenharFormas returns null.
        /// </summary>
        bool Colocar(MockupGeo.Contorno R, MockupGeo.Contorno Mo, MockupGeo.Par pr)
        {
            dynamic alvo = R.Tag, mockup = Mo.Tag;
            double cx, cy, cw, ch;
            Cdr.Caixa(alvo, out cx, out cy, out cw, out ch);
            double[] box = new double[] { cx, cy, cx + cw, cy + ch };
            string temp = Pastas.Temp;
            // Adding the current ticks to the shape id keeps repeated calls for the same shape
            // from writing to the same file.
            string tmp = Path.Combine(temp, "mk_" + ((int)alvo.StaticID) + "_" + DateTime.Now.Ticks + ".svg");
            dynamic slice = Cdr.App.CreateShapeRange();
            // The PowerClip contents of the duplicate are pulled out and ordered in front of it,
            // so the export includes the art that was clipped inside.
            dynamic marcador = alvo.Duplicate(0, 0);
            List<object> temps = new List<object>();
            if (Cdr.TemPC(marcador))
            {
                try
                {
                    dynamic pi = marcador.PowerClip.ExtractShapes();
                    if (pi != null) foreach (dynamic f in pi) temps.Add(f);
                }
                catch { }
            }
            try { marcador.Outline.SetNoOutline(); } catch { }
            slice.Add(marcador);
            foreach (dynamic t in temps)
            {
                TextosEmCurvas(t);
                try { t.OrderFrontOf(marcador); } catch { }
                slice.Add(t);
            }
            // contorno de referencia: sem preenchimento, traco na cor Marca, na frente
            dynamic contorno = alvo.Duplicate(0, 0);
            // The clipped contents of this second copy are deleted, so it adds only an outline.
            if (Cdr.TemPC(contorno))
            {
                try
                {
                    dynamic interno = contorno.PowerClip.ExtractShapes();
                    if (interno != null) interno.Delete();
                }
                catch { }
            }
            try
            {
                contorno.Fill.ApplyNoFill();
                contorno.Outline.Width = 0.2;
                contorno.Outline.Color.RGBAssign(1, 2, 3);
                contorno.OrderToFront();
            }
            catch { }
            slice.Add(contorno);
            dynamic grupo = slice.Group();
            bool ok = Cdr.ExportarSvg(grupo, tmp);
            // The duplicates are deleted whether or not the export succeeded, so the document
            // keeps only the original shapes.
            try { grupo.Delete(); } catch { }
            if (!ok) { Log.Info("mockup: falhou exportar " + (int)alvo.StaticID); return false; }
            Svg.Desenho dm = Svg.Ler(File.ReadAllText(tmp, System.Text.Encoding.UTF8));
            try { File.Delete(tmp); } catch { }
            // marcador: stroke exato Marca; resto = arte real
            var claros = dm.Formas.Where(f => string.Equals(f.Stroke, Marca, StringComparison.OrdinalIgnoreCase)).ToList();
            double[] mb = Caixa(claros);
            // When no shape carries the Marca stroke, the bounds of the whole SVG drawing are used
            // instead.
            if (mb == null) { Log.Info("mockup: sem marcador " + (int)alvo.StaticID); mb = new double[] { dm.X0, dm.Y0, dm.X1, dm.Y1 }; }
            double sx = box[2] - box[0], sy = box[3] - box[1];
            // Example: a box 100 wide and a marker 50 wide give kx = 2, so x = mb[0] + 10 maps to
            // box[0] + 20. The y axis is flipped, so y = mb[1] maps to box[3]. Max with 1e-9
            // avoids dividing by zero.
            double kx = sx / Math.Max(1e-9, mb[2] - mb[0]), ky = sy / Math.Max(1e-9, mb[3] - mb[1]);
            Func<double, double, double[]> map = (x, y) => new double[] {
                box[0] + (x - mb[0]) * kx,
                box[3] - (y - mb[1]) * ky
            };
            Func<double, double, double[]> deform = MockupGeo.Deformador(R, Mo, pr.T);
            // The stroke width grows with the box size: a 120 by 120 box gives 1, and 0.25 is the
            // smallest value.
            double esp = Math.Max(0.25, Math.Sqrt(sx * sy) / 120.0);
            double mx = (box[0] + box[2]) / 2.0, my = (box[1] + box[3]) / 2.0;
            double dlt = Math.Max(box[2] - box[0], box[3] - box[1]) / 50.0;
            if (dlt <= 0) dlt = 1;
            double[] o0 = deform(mx, my), ox = deform(mx + dlt, my), ov = deform(mx, my + dlt);
            // Finite differences at the box centre, with a step of 1/50 of the larger side,
            // estimate the deformer's linear scale. The identity map gives jac = 1.
            double jac = Math.Sqrt(Math.Abs((ox[0] - o0[0]) * (ov[1] - o0[1]) - (ox[1] - o0[1]) * (ov[0] - o0[0]))) / dlt;
            List<Svg.Forma> artepx = dm.Formas.Where(f => !string.Equals(f.Stroke, Marca, StringComparison.OrdinalIgnoreCase)).ToList();
            dynamic comp = null;
            try { comp = mockup.Layer; } catch { }
            // Falls back to the active layer when the mockup's layer cannot be read.
            if (comp == null) comp = Cdr.Doc.ActiveLayer;
            dynamic mockupI = Cdr.DesenharFormas(comp, artepx, map, deform, esp, jac * (kx + ky) / 2.0);
            if (mockupI == null) return false;
            mockupI.Name = NomeArte;
            // remove arte anterior de dentro do PowerClip do mockup
            if (Cdr.TemPC(mockup))
            {
                List<object> tmpMockup = new List<object>();
                try
                {
                    // Matches are collected first and deleted afterwards, so the PowerClip
                    // collection is not changed while it is being enumerated.
                    foreach (dynamic formaMockup in mockup.PowerClip.Shapes)
                        if ((string)formaMockup.Name == NomeArte) tmpMockup.Add(formaMockup);
                }
                catch { }
                foreach (dynamic formaMockup in tmpMockup)
                {
                    try { formaMockup.Delete(); } catch { }
                }
            }
            // The old art is removed before this step, so each call replaces the earlier placement
            // instead of stacking on top of it.
            mockupI.AddToPowerClip(mockup, 0);
            return true;
        }
    }
}
