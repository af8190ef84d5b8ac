/*
 * Builds a scaled miniature of one piece and adds it to the logos. It takes the piece's largest
 * cut outline in absolute coordinates and works out a scale so that its longest side fits the
 * requested size minus the bleed on both sides. It then generates the silhouette and border off
 * the UI thread. In the document it duplicates the piece's art and guide objects, clips the art
 * into a filled border, adds a cut line, and groups, scales and places the result to the right of
 * the piece. The group is re-analysed, its object ids are moved into a fresh band from miniSeq,
 * and the largest assembled piece is appended to logos and logosObjs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        /// <summary>
        /// "Mini Plate" desta peça: pega o maior contorno de corte ("c") do miolo, gera silhueta e borda com
        /// MiniPlate.Gerar na escala do tamanho pedido e monta no documento a sangria (com a arte "a" em PowerClip),
        /// as guias ("g") e a linha de corte, ao lado direito da peça. O grupo é analisado e a maior peça resultante
        /// entra nos logos. Devolve false se não houver miolo ou se nada puder ser montado.
        /// </summary>
        private async Task<bool> CriarMini(Peca pc, Dictionary<int, Objeto> byI, double tam, double sang,
            double alisar, double b0, double d)
        {
            // Keeps the "c" subpath with the largest absolute area. At least 6 numbers means three
            // interleaved x,y points. Area is taken as absolute because its sign follows the
            // winding.
            double L = 0; double[] miolo = null;
            foreach (var m in pc.Folhas)
                if (m.Papel == "c") foreach (var s in m.Subs)
                        if (s.Length >= 6) { double a = Math.Abs(Geo.Area(s)); if (a > L) { L = a; miolo = s; } }
            if (miolo == null) return false;
            // Adds pc.X0/pc.Y0 to each interleaved pair to turn piece-relative coordinates into
            // absolute ones.
            var abs = new double[miolo.Length];
            for (int k = 0; k < miolo.Length; k += 2)
            {
                abs[k] = miolo[k] + pc.X0;
                abs[k + 1] = miolo[k + 1] + pc.Y0;
            }   // miolo aqui em mm absoluto
            var cx = Geo.Caixa(abs);
            double miolo1 = Math.Max(cx[2] - cx[0], cx[3] - cx[1]);
            // Example: tam=50, sang=3 and a longest side of 88 give esc=(50-6)/88=0.5. Math.Max(1,
            // …) stops a zero-size outline from dividing by zero.
            double esc = (tam - 2 * sang) / Math.Max(1, miolo1);
            double[][] mp = await Task.Run(() =>
            {
                double[] sl, bo;
                // Smoothing and bleed are divided by esc because the geometry is built at full
                // size and stretched by esc later. With esc=0.5, a bleed of 6 here ends up as 3
                // after the stretch.
                MiniPlate.Gerar(abs, alisar / esc, sang / esc, out sl, out bo);
                return new[] { sl, bo };
            });
            var silh = mp[0]; var borda = mp[1];
            if (silh == null || borda == null) return false;
            // Reports half of this piece's progress span d, counted from b0.
            ProgressoCarga(b0 + d * 0.5); await Respirar();
            dynamic grupo;
            using (new Cdr.Mm())
            using (new Cdr.Desfazer("Mini Plate"))
            {
                // Uses the active page when paginaPecas is null. A failed Activate is ignored.
                dynamic ed = paginaPecas ?? Cdr.App.ActivePage;
                try { ed.Activate(); } catch { }
                dynamic lay = Cdr.App.ActiveLayer;
                var cpa = new List<dynamic>();
                dynamic cor = null;
                double bcc = 0;
                // Visits the piece's objects from the highest ZOrdem value down, duplicating each
                // one that has an "a" role.
                foreach (int oi in pc.Objs.OrderByDescending(i => ZOrdem(byI[i].Shape, i)))
                {
                    var o = byI[oi];
                    if (o.Papeis.IndexOf('a') < 0) continue;
                    dynamic grp = o.Shape.Duplicate(0, 0);
                    var cc = new List<dynamic>();
                    Folhas(grp, cc);
                    // When the leaf count equals the length of Papeis, roles are read by leaf
                    // position. Otherwise each leaf's role is read with PapelDe. A single leaf is
                    // kept as is. Deletion runs backwards through the list.
                    if (cc.Count == o.Papeis.Length)
                    {
                        for (int t2 = cc.Count - 1; t2 >= 0; t2--)
                            if (o.Papeis[t2] != 'a') { try { cc[t2].Delete(); } catch { } }
                    }
                    else if (cc.Count > 1)
                    {
                        for (int t2 = cc.Count - 1; t2 >= 0; t2--)
                            if (PapelDe(cc[t2]) != "a") { try { cc[t2].Delete(); } catch { } }
                    }
                    // Finds the uniform fill (type 1) whose leaf has the largest bounding-box area
                    // across all the art. That colour fills the bleed, and white is used when none
                    // is found.
                    foreach (dynamic f2 in cc) try
                        {
                            if ((int)f2.Fill.Type == 1)
                            {
                                double u, v, bw, bh; Cdr.Caixa(f2, out u, out v, out bw, out bh);
                                if (bw * bh > bcc) { bcc = bw * bh; cor = f2.Fill.UniformColor; }
                            }
                        }
                        catch { }
                    cpa.Add(grp);
                }
                dynamic cu = Curva(lay, borda);
                if (cor != null) cu.Fill.ApplyUniformFill(cor);
                else cu.Fill.ApplyUniformFill(Cdr.App.CreateRGBColor(255, 255, 255));
                cu.Outline.SetNoOutline();
                cu.Name = "Sangria";
                if (cpa.Count > 0)
                {
                    dynamic c_app = Cdr.App.CreateShapeRange();
                    foreach (dynamic c_x in cpa) c_app.Add(c_x);
                    // Tries to clip the whole range into the bleed at once. If that throws, it
                    // clips each duplicate separately and ignores individual failures.
                    try { c_app.AddToPowerClip(cu, 0); } catch { foreach (dynamic c_x in cpa) try { c_x.AddToPowerClip(cu, 0); } catch { } }
                }
                var guias = new List<dynamic>();
                // Guides are filtered the same way but keep only "g" leaves. No colour is
                // collected from them.
                foreach (int oi in pc.Objs.OrderByDescending(i => ZOrdem(byI[i].Shape, i)))
                {
                    var o = byI[oi];
                    if (o.Papeis.IndexOf('g') < 0) continue;
                    dynamic grp = o.Shape.Duplicate(0, 0);
                    var cc = new List<dynamic>();
                    Folhas(grp, cc);
                    if (cc.Count == o.Papeis.Length)
                    {
                        for (int t2 = cc.Count - 1; t2 >= 0; t2--)
                            if (o.Papeis[t2] != 'g') { try { cc[t2].Delete(); } catch { } }
                    }
                    else if (cc.Count > 1)
                    {
                        for (int t2 = cc.Count - 1; t2 >= 0; t2--)
                            if (PapelDe(cc[t2]) != "g") { try { cc[t2].Delete(); } catch { } }
                    }
                    guias.Add(grp);
                }
                dynamic corte = Curva(lay, silh);
                corte.Fill.ApplyNoFill();
                corte.Outline.Type = 1;
                corte.Outline.Color.CopyAssign(corCorte ?? corCorteRef ?? SangriaCorte.CorCutContour());
                corte.Name = "Linha de Corte";
                // Adds the bleed, then the guides, then the cut line to the group. The cut line is
                // then brought to the front.
                dynamic sb = Cdr.App.CreateShapeRange();
                sb.Add(cu);
                foreach (dynamic gg in guias) sb.Add(gg);
                sb.Add(corte);
                grupo = sb.Group(); grupo.Name = "Mini Plate · " + pc.Nome; try { corte.OrderToFront(); } catch { }
                // Scales the whole group by esc in one step, so the border, guides and cut line
                // keep their relative positions.
                grupo.Stretch(esc, esc, false);
                // Sets the cut line's width to Fio after the stretch, so the final value is the
                // one applied.
                try { corte.Outline.Width = Fio; } catch { }
                // Restyles every leaf of each guide with the guideline colour. A leaf that fails
                // is skipped.
                dynamic corGuia = SangriaCorte.CorGuidelines();
                foreach (dynamic gg in guias)
                {
                    var folhasG = new List<dynamic>();
                    Folhas(gg, folhasG);
                    foreach (dynamic fg in folhasG) try { SangriaCorte.EstiloGuia(fg, corGuia); } catch { }
                }
                double cxn, cyn, cwn, chn;
                Cdr.Caixa(grupo, out cxn, out cyn, out cwn, out chn);
                // Places the group's left edge 20 units past the piece's right edge and aligns its
                // y with pc.Y0.
                grupo.Move(pc.X0 + pc.W + 20 - cxn, pc.Y0 - cyn);
            }

            ProgressoCarga(b0 + d * 0.85); await Respirar();
            var an = new Analise { Mini = true };
            using (new Cdr.Mm())
            {
                var c_sel = new List<dynamic>(); c_sel.Add(grupo);
                an.Rodar(c_sel);
            }
            // miniSeq is incremented first, so the first call uses BaseMini+1000, the next
            // BaseMini+2000, and so on.
            int bmn = BaseMini + ++miniSeq * 1000;
            foreach (var o in an.Objs)
            {
                // Shifts both the object id and each leaf's Obj reference by the same amount, so
                // the two stay linked.
                o.I += bmn;
                foreach (var f in o.Folhas) f.Obj += bmn;
            }

            var fs = Encaixe.Montar(an.Objs);
            if (fs.Count == 0) return false;
            // Keeps only the assembled piece with the largest W*H.
            var l = fs.OrderByDescending(p => p.W * p.H).First();
            l.Nome = "Mini " + pc.Nome;
            l.Qtd = 1; l.Incluir = true;
            Encaixe.Preparar(l, false);
            // The new piece goes to logos, and every analysed object goes to logosObjs, including
            // those not in the chosen piece.
            logos.Add(l); logosObjs.AddRange(an.Objs);
            ProgressoCarga(b0 + d);
            return true;
        }
    }
}
