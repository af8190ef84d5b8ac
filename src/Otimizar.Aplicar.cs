/*
 * Applies a finished nesting result to the CorelDRAW page. Each sheet is laid out side by side
 * below the pieces, to the right of whatever earlier applications left on the same layers. Its
 * pieces are copied into the print, guide and cut layers according to the role letters of their
 * objects. Leftover-area logos are added when the leftover plan belongs to this result, and pieces
 * that did not fit are stacked in a column to the right. All drawing runs in a millimetre scope
 * and one undo group; afterwards guide visibility is set, the view is fitted and a summary is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BriveVo {
    /// <summary>Planeja a colocação dos desenhos em cartelas para impressão ou corte.</summary>
    internal sealed partial class Otimizar : Ferramenta {
        private void Aplicar() {
            // Precondition: a nesting result with at least one sheet must exist; otherwise the
            // user gets a warning and nothing is touched.
            if (res == null || res.Cartelas.Count == 0) throw new AvisoException("Encaixe antes de aplicar.");
            Cdr.ExigirDoc();
            var op = LerOpcoes();
            cutKeyAtual = cutKey ?? "";
            guiaKeyAtual = guiaKey ?? "";
            // Maps object index to object; logo objects then overwrite any entry with the same
            // index, so later lookups by index resolve to the logo.
            var byI = objs.ToDictionary(x => x.I);
            foreach (var l in logosObjs) byI[l.I] = l;
            int nSobras = 0;
            // Cut outlines default to CMYK 0/100/0/0, but the colour is passed to the cut layer
            // only when a cut colour was actually found; otherwise null is passed.
            dynamic corC = Cdr.App.CreateCMYKColor(0, 100, 0, 0);
            bool corDetetada = false;
            if (corCorte != null) { corC.CopyAssign(corCorte); corDetetada = true; }
            else if (corCorteRef != null) { corC.CopyAssign(corCorteRef); corDetetada = true; }
            dynamic col = Cdr.App.CreateCMYKColor(60, 0, 100, 0);
            // If no guide colour can be copied, the default green stays and the error is ignored.
            try { col.CopyAssign(corGuia ?? SangriaCorte.CorGuidelines()); } catch { }
            bool ocultarGuias = !VerGuias;
            bool temGuias = objs.Any(x => x.NGuia > 0);
            int semDuplo = 0, nPecas = 0;
            try { janela.Hide(); Painel.Espelho = null; } catch { }
            Painel.Status("Montando as cartelas no CorelDRAW…", Estilos.Laranja, true);
            // NaN marks "no shape measured yet" for the bounding box that later drives the view
            // fit.
            double minx = double.NaN, maxy = double.NaN, maxx = double.NaN, miny = double.NaN;
            using (new Cdr.Mm()) using (new Cdr.Desfazer("Impressão")) {
                try { Cdr.App.Optimization = true; } catch { }
                try {
                    dynamic p = paginaPecas ?? Cdr.App.ActivePage;
                    try { p.Activate(); } catch { }
                    dynamic cI = Camada(p, C_IMP);
                    dynamic cG = temGuias ? Camada(p, C_GUIAS) : null;
                    dynamic cK = Camada(p, C_CORTE);
                    dynamic cM = Camada(p, C_MARCAS);
                    // desloca as cartelas para o lado do que já ocupa a página (para não tapar as peças)
                    Ocupado(new object[] { cI, cG, cK, cM }, out double ocupadoX, out int anteriores);
                    double x0 = objs.Min(x => x.X0), y0 = objs.Min(x => x.Y0);
                    int n = res.Cartelas.Count;
                    double[] ux = new double[n], uy = new double[n];
                    // With nothing occupied, sheets start at the leftmost piece; otherwise they
                    // start 80 mm past the occupied edge, but never left of that piece.
                    double xx = double.IsNaN(ocupadoX) ? x0 : Math.Max(x0, ocupadoX + 80);
                    double x1 = xx;
                    // Sheets sit 60 mm below the pieces with 40 mm gaps; e.g. widths 300 and 200
                    // give offsets xx and xx+340. xx ends 40 mm past the last sheet, where the
                    // overflow column goes.
                    for (int j = 0; j < n; j++) { ux[j] = xx; uy[j] = y0 - 60 - res.Cartelas[j].Ph; xx += res.Cartelas[j].Pw + 40; }
                    // Counts earlier applications found on the layers, so repeated runs are
                    // numbered in sequence.
                    numeroAplicacao = anteriores + 1;
                    Etiqueta(cM, x1, y0 - 60 + 14, "Encaixe " + numeroAplicacao + " · " + Ui.Br(op.W / 10, "0.#") + " × " + (op.H > 0 ? Ui.Br(op.H / 10, "0.#") + " cm" : "rolo") + " · " + n + (n == 1 ? " cartela" : " cartelas") + " · aproveitamento " + Ui.Br(res.Util, "0.0") + "%");
                    for (int i = 0; i < n; i++) {
                        // gx/gy locate the print copy of the sheet; gx2/gy2 locate the separate
                        // cut copy.
                        var c = res.Cartelas[i]; double gx = c.Ix + ux[i], gy = c.Iy + uy[i], gx2 = c.Cx + ux[i], gy2 = c.Cy + uy[i];
                        if (op.Fundo) FundoCor(cI, gx, gy, c.Rw, c.Rh, op);
                        if (op.Marcas) MarcasL(cM, gx, gy, c.Rw, c.Rh);
                        if (op.CorteCart) CorteCartela(cI, gx, gy, c.Rw, c.Rh, op, corC);
                        if (op.Sep) {
                            if (op.Marcas) MarcasL(cM, gx2, gy2, c.Rw, c.Rh);
                            if (op.CorteCart) CorteCartela(cK, gx2, gy2, c.Rw, c.Rh, op, corC);
                        }
                        foreach (Colocado it in c.Itens) {
                            // Concatenates the role letters of every object in the piece; each
                            // letter found sends the piece to its matching layer.
                            Peca pe = pecas[it.Pi]; string papeis = string.Concat(pe.Objs.Select(ix => byI[ix].Papeis));
                            double px = it.X + c.Dx + ux[i], py = it.Y + c.Dy + uy[i];
                            if (papeis.Contains("a")) Colocar(cI, pe, byI, "a", px, py, it.Rot, null, ref semDuplo);        // impressão, em cima
                            if (papeis.Contains("g") && cG != null) Colocar(cG, pe, byI, "g", px, py, it.Rot, col, ref semDuplo);
                            // With separation on, the cut copy is shifted by the sheet's Cdy so it
                            // lines up with the cut sheet instead of the print one.
                            if (papeis.Contains("c")) Colocar(cK, pe, byI, "c", px, py + (op.Sep ? c.Cdy : 0), it.Rot, corDetetada ? corC : null, ref semDuplo);
                            nPecas++;
                        }
                        // Leftover placements are used only if they were computed for this exact
                        // result instance, so a stale plan is ignored.
                        if (sobras != null && ReferenceEquals(sobrasDe, res) && sobras.TryGetValue(i, out List<Sobras.Colocacao> scs)) {
                            foreach (Sobras.Colocacao km in scs) {
                                Peca kmP = logos[km.Logo];
                                string kmPap = string.Concat(kmP.Objs.Select(ix => byI[ix].Papeis));
                                double kmx = km.X + c.Ix + ux[i], kmy = km.Y + c.Iy + uy[i];
                                // A scale of zero or less means unscaled.
                                double kmSc = km.Escala > 0 ? km.Escala : 1;
                                if (kmPap.Contains("a")) Colocar(cI, kmP, byI, "a", kmx, kmy, km.Rot, null, ref semDuplo, kmSc);
                                if (kmPap.Contains("g") && cG != null) Colocar(cG, kmP, byI, "g", kmx, kmy, km.Rot, col, ref semDuplo, kmSc);
                                if (kmPap.Contains("c")) Colocar(cK, kmP, byI, "c", kmx, kmy + (op.Sep ? c.Cdy : 0), km.Rot, corDetetada ? corC : null, ref semDuplo, kmSc);

                                nSobras++;
                            }
                        }
                    }
                    // Área que as cartelas ocupam, para poder ajustar a vista depois.
                    try {
                        foreach (var iC in new[] { cI, cG, cK, cM }) {
                            if (iC != null) foreach (dynamic sh in (System.Collections.IEnumerable)iC.Shapes) {
                                double sx = (double)sh.LeftX;
                                // Shapes starting more than 30 mm left of the first sheet are
                                // excluded, so the originals and earlier applications do not
                                // enlarge the area.
                                if (sx < x1 - 30) continue;
                                minx = double.IsNaN(minx) ? sx : Math.Min(minx, sx);
                                maxx = double.IsNaN(maxx) ? (double)sh.RightX : Math.Max(maxx, (double)sh.RightX);
                                maxy = double.IsNaN(maxy) ? (double)sh.TopY : Math.Max(maxy, (double)sh.TopY);
                                miny = double.IsNaN(miny) ? (double)sh.BottomY : Math.Min(miny, (double)sh.BottomY);
                            }
                        }
                    } catch (Exception ex) { Log.Erro("área das cartelas", ex); }
                    double xr = xx, yAc = y0 - 60;
                    // Unplaced pieces go on the print layer with all roles, unrotated, centred in
                    // a column starting at xr and 10 mm apart. They are placed after the
                    // measurement, so they are outside the fitted view.
                    foreach (int oi in res.Fora) { Peca pe = pecas[oi]; Colocar(cI, pe, byI, "acg", xr + pe.W / 2.0, yAc - pe.H / 2.0, 0, null, ref semDuplo); yAc -= pe.H + 10; }
                } finally {
                    // Runs even if placement throws, so CorelDRAW is not left in optimization
                    // mode.
                    try { Cdr.App.Optimization = false; } catch { }
                    try { Cdr.App.ActiveWindow.Refresh(); } catch { }
                }
                // A camada das guias fica visível e imprimível conforme a opção de ver as guias.
                if (temGuias) {
                    try {
                        dynamic pg = paginaPecas ?? Cdr.App.ActivePage;
                        for (int li = 1; li <= (int)pg.Layers.Count; li++) {
                            dynamic ly = Cdr.Item(pg.Layers, li);
                            // Both visibility and printability follow the show-guides option.
                            if ((string)ly.Name == C_GUIAS) { ly.Visible = !ocultarGuias; try { ly.Printable = !ocultarGuias; } catch { } }
                        }
                        Cdr.App.ActiveWindow.Refresh();
                    } catch (Exception ex) { Log.Erro("ocultar guias", ex); }
                }
                // Ajusta a vista à área medida acima, com uma margem à volta.
                if (!double.IsNaN(minx)) {
                    try {
                        // The margin is 6% of each extent, but at least 20 mm; e.g. a 1000 mm
                        // width gives 60 mm, while 200 mm gives 20 mm.
                        double mX = Math.Max(20, (maxx - minx) * 0.06), mY = Math.Max(20, (maxy - miny) * 0.06);
                        Cdr.App.ActiveWindow.ActiveView.ToFitArea(minx - mX, maxy + mY, maxx + mX, miny - mY);
                    } catch (Exception ex) { Log.Erro("centralizar cartelas", ex); }
                }
            }
            var sf = "Encaixe " + numeroAplicacao + ": " + res.Cartelas.Count + " cartela(s) · " + nPecas + " peça(s)" + (op.Sep ? " · impressão em cima, corte embaixo" : "") + (numeroAplicacao > 1 ? " · ao lado do anterior" : "");
            if (nSobras > 0) sf += " · " + nSobras + " logo(s) nas sobras";
            // Counts pieces whose cut and artwork could not be separated, reported as a warning at
            // the end of the summary.
            if (semDuplo > 0) sf += " · " + semDuplo + " peça(s) não separaram corte e arte";
            Painel.Status(sf, Estilos.Verde, false);
        }
    }
}
