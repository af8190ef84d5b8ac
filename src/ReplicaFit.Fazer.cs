/*
 * Builds a preview that copies the artwork inside the marked source pieces into the marked target
 * pieces. It reads both selections and records each piece's bounding box. It extracts copies of
 * the clipped artwork, and optionally copies of loose items, then positions them in one of three
 * ways: the deforming fitter, the whole-set fitter, or its own per-box scaling. In auto mode each
 * logo then looks for room inside its target piece's outline, away from logos already placed. Each
 * remaining item is clipped into a target piece, and the target fills and IDs go into the shared
 * preview lists. It finishes by setting temPrevia, ready for confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    internal sealed partial class ReplicaFit : Ferramenta
    {
        // Encaixa a arte da origem nas peças do destino: escala pela razão de tamanho das peças e,
        // no modo auto, cada logo procura lugar dentro do contorno da peça. Deixa a prévia montada

        private string Fazer(string modo, double esc, double offX, double offY, bool copiarFundo, bool soltos, bool espelhar)
        {
            List<dynamic> origem = BasesDe(orig, true);
            List<dynamic> destino = BasesDe(dest, false);
            if (origem.Count == 0) throw new AvisoException("Origem não encontrada. Marque de novo.");
            if (destino.Count == 0) throw new AvisoException("Destino não encontrado. Marque de novo.");
            var idsO = new HashSet<int>(origem.Select(o => (int)o.StaticID));
            // Sharing a StaticID between the two sets means the same piece was marked twice, so
            // the run stops here.
            if (destino.Any(o => idsO.Contains((int)o.StaticID))) throw new AvisoException("Origem e destino são a mesma peça.");
            // Pairing only holds when both sets have the same count; source piece i then belongs
            // with target piece i, in the order Ordem returns.
            bool pares = origem.Count == destino.Count;
            origem = Ordem(origem, false);            // origem na ordem natural
            destino = Ordem(destino, espelhar);       // destino pode entrar espelhado
            // Row 0 holds the union box of all pieces and rows 1..n hold one box per piece, each
            // as left, top, left+width, top+height. An index of 0 in origens therefore means "use
            // the union box".
            double[,] O = new double[origem.Count + 1, 4];
            double[,] D = new double[destino.Count + 1, 4];
            double EO, tO, eO, iO, EA, tA, eA, iA;
            Uniao(origem, out EO, out tO, out eO, out iO);
            O[0, 0] = EO; O[0, 1] = tO; O[0, 2] = eO; O[0, 3] = iO;
            Uniao(destino, out EA, out tA, out eA, out iA);
            D[0, 0] = EA; D[0, 1] = tA; D[0, 2] = eA; D[0, 3] = iA;
            double x, y, x2, y2;
            for (int i = 0; i < origem.Count; i++)
            {
                Cdr.Caixa(origem[i], out x, out y, out x2, out y2);
                O[i + 1, 0] = x; O[i + 1, 1] = y; O[i + 1, 2] = x + x2; O[i + 1, 3] = y + y2;
            }
            for (int i = 0; i < destino.Count; i++)
            {
                Cdr.Caixa(destino[i], out x, out y, out x2, out y2);
                D[i + 1, 0] = x; D[i + 1, 1] = y; D[i + 1, 2] = x + x2; D[i + 1, 3] = y + y2;
            }
            var arte = new List<dynamic>();
            // 0 means the item is measured against the union box, and k > 0 means against source
            // piece k.
            var origens = new List<int>();                 // de que origem veio cada logo
            for (int i = 0; i < origem.Count; i++)
            {
                var log = origem[i];
                if (!Cdr.TemPC(log)) continue;             // só peça com arte dentro
                // The shapes are extracted from a duplicate, so the source piece keeps its own
                // content; the emptied duplicate is deleted afterwards.
                var copia = log.Duplicate(0, 0);
                foreach (dynamic ln in copia.PowerClip.ExtractShapes())
                {
                    arte.Add(ln);
                    origens.Add(pares ? i + 1 : 0);   // pareado: logo com logo
                }
                copia.Delete();
            }
            if (soltos)
            {
                var avulsos = new List<dynamic>();
                // Loose items are duplicated as well. When paired, an item belongs to the first
                // source piece that contains its centre, and to 0 when no piece does.
                foreach (dynamic peca in Achar(orig)) ColetarSoltos(peca, idsO, avulsos);
                foreach (dynamic item in avulsos)
                {
                    var copia = item.Duplicate(0, 0);
                    arte.Add(copia);
                    int dono = 0;
                    if (pares)
                    {
                        double sx0, sy0, sw, sh;
                        Cdr.Caixa(copia, out sx0, out sy0, out sw, out sh);
                        for (int j = 0; j < origem.Count; j++)
                            if (Dentro(origem[j], sx0 + sw / 2.0, sy0 + sh / 2.0)) { dono = j + 1; break; }
                    }
                    origens.Add(dono);
                }
            }
            if (arte.Count == 0) throw new AvisoException("Sem arte na origem.");

            double gL, gT, gR, gB;
            Uniao(origem, out gL, out gT, out gR, out gB);
            // The reference size is the union area divided by the piece count, with a divisor of
            // at least 1. For example, a 300×200 union over 3 pieces gives 20000.
            AgruparLogos(arte, origens, (gR - gL) * (gB - gT) / Math.Max(1, origem.Count));   // ~área de um logo
            // Filled either by the fitters or by the per-box loop below; only items marked here
            // take part in the auto placement search.
            bool[] itensLogo = new bool[arte.Count];
            Func<double, double, double[]> movs = null;
            // The deforming fitter is only tried in auto mode. When it applies, items are no
            // longer tied to one piece, so pairing is dropped and every origin is reset to the
            // union box.
            bool aplico = modo == "auto" && AjustarDeformando(origem, destino, arte, itensLogo, esc, offX, offY, espelhar);
            if (aplico) { pares = false; for (int i = 0; i < origens.Count; i++) origens[i] = 0; }
            // When deforming does not apply, auto mode tries the whole-set fitter, which may also
            // return movs for the matching. ok being false sends every item through the per-box
            // scaling below.
            bool ok = aplico || (modo == "auto" && AjustarConjunto(origem, destino, arte, itensLogo, esc, offX, offY, espelhar, out movs));
            // Starts as identity: target piece col takes its fill from source piece col unless a
            // matching replaces it.
            int[] fundoDe = Enumerable.Range(0, destino.Count).ToArray();   // origem pareada de cada peça do destino
            if (ok && !aplico)
            {
                // qual[k] is the target index matched to source k. A null result drops pairing, so
                // items fall back to the union box and to overlap tests.
                var qual = pares ? Correspondencia(O, D, origem.Count, movs) : null;   // cada logo obedece o contorno dele
                if (qual == null) { pares = false; for (int i = 0; i < origens.Count; i++) origens[i] = 0; }
                else
                {
                    for (int i = 0; i < origens.Count; i++)
                        if (origens[i] > 0) origens[i] = qual[origens[i] - 1] + 1;
                    // This is the inverse map, so each target copies the fill of the source
                    // matched to it.
                    for (int k = 0; k < origem.Count; k++) fundoDe[qual[k]] = k;
                }
            }
            if (!ok)
            {
                // Mirroring flips the horizontal offset from the box centre, so positions are
                // reflected even where the shape itself is not flipped.
                double fx = espelhar ? -1 : 1;                 // o espelho vale na escala também
                for (int i = 0; i < arte.Count; i++)
                {
                    var obj = arte[i];
                    int novo = origens[i];
                    // Scale is target width over source width times esc percent. For example, a
                    // source box 100 wide, a target 150 wide and esc 100 give sx 1.5. The same row
                    // index novo is read from both O and D.
                    double sx = (D[novo, 2] - D[novo, 0]) / (O[novo, 2] - O[novo, 0]) * esc / 100.0;
                    double sy = (D[novo, 3] - D[novo, 1]) / (O[novo, 3] - O[novo, 1]) * esc / 100.0;
                    // Prop mode uses the larger of the two ratios on both axes.
                    if (modo == "prop") sy = sx = Math.Max(sx, sy);
                    double x0, y0, x2b, y2b;
                    Cdr.Caixa(obj, out x0, out y0, out x2b, out y2b);
                    // An item counts as a logo if it has text or its box is under 6% of the
                    // reference box area. For example, against a 100×100 reference, a 20×25 item
                    // has area 500, which is below 600.
                    bool logo = TemTexto(obj) || x2b * y2b < 0.06 * (O[novo, 2] - O[novo, 0]) * (O[novo, 3] - O[novo, 1]);
                    itensLogo[i] = logo;
                    // The item centre keeps its offset from the reference box centre, scaled and
                    // mirrored, then moved by the user offset.
                    double cx = (D[novo, 0] + D[novo, 2]) / 2.0 + ((x0 + x2b / 2.0) - (O[novo, 0] + O[novo, 2]) / 2.0) * sx * fx + offX;
                    double cy = (D[novo, 1] + D[novo, 3]) / 2.0 + ((y0 + y2b / 2.0) - (O[novo, 1] + O[novo, 3]) / 2.0) * sy + offY;
                    int tipo = obj.Type;
                    // Logos and objects of types 5 and 6 are scaled uniformly so they are not
                    // distorted.
                    if (logo || tipo == 6 || tipo == 5)
                    {
                        double m = Math.Min(sx, sy);
                        if (modo == "prop") m = sx;
                        // Auto mode reaches this loop only when both fitters fail; its logo size
                        // comes from TamanhoLogo.
                        if (modo == "auto") m = TamanhoLogo(sx, sy) * esc / 100.0;
                        obj.Stretch(m, m, true);
                    }
                    else obj.Stretch(sx, sy, true);
                    // Only non-logo items are flipped; logos keep their orientation and only their
                    // position is mirrored through fx.
                    if (espelhar && !logo) obj.Flip(1);
                    // The box is read again because stretching and flipping change it; the move
                    // puts the new centre on cx, cy.
                    Cdr.Caixa(obj, out x0, out y0, out x2b, out y2b);
                    obj.Move(cx - (x0 + x2b / 2.0), cy - (y0 + y2b / 2.0));
                }
            }

            int ajustados = 0;
            // Stays -1 for items the search below does not reach, such as non-logos or logos
            // skipped by the time limit.
            int[] pecaDe = Enumerable.Repeat(-1, arte.Count).ToArray();   // peça do destino de cada item (-1: pela sobreposição)
            if (modo == "auto")
            {
                var polys = new double[destino.Count][];
                var folga = new double[destino.Count];
                for (int i = 0; i < destino.Count; i++)
                {
                    // The outline source is chosen in order: the cut line with margin 2, then the
                    // guide with margin 0.5, then the piece itself with margin 3.
                    var guia = CorteDe(destino[i], dest);
                    double margem = 2.0;
                    if (guia == null) { guia = GuiaDe(destino[i], dest); margem = 0.5; }
                    if (guia == null) { guia = destino[i]; margem = 3.0; }
                    double[] poly = null;
                    double maiorA = 0.0;
                    try
                    {
                        // Only the largest-area contour is kept; contours with fewer than six
                        // values are skipped. An exception leaves poly null and falls through to
                        // ContornosDe.
                        foreach (dynamic cont in Analise.Contorno(guia))
                        {
                            if (cont.Length < 6) continue;
                            var area = Math.Abs(Geo.Area(cont));
                            if (area > maiorA) { maiorA = area; poly = cont; }
                        }
                    }
                    catch { }
                    if (poly == null)
                    {
                        var sozinho = new List<dynamic>();
                        sozinho.Add(destino[i]);
                        var contornos = ContornosDe(sozinho);
                        if (contornos.Count > 0) { poly = contornos[0]; margem = 3.0; }
                    }
                    // A piece whose poly is still null is never a candidate for logo placement.
                    if (poly != null) poly = Geo.Simplificar(poly, 0.3);
                    polys[i] = poly;
                    folga[i] = margem;
                }
                var caixas = new List<double[]>();             // caixas dos logos já postos
                // The candidate shrink factors; each one is costed by how far it is from 1.
                double[] escalas = { 1.0, 0.95, 0.9, 0.85, 0.8, 0.7, 0.6, 0.5, 0.42, 0.35 };
                var desvios = new List<double[]>();            // centro e deslocamento de cada logo já posto
                // Eight directions, with diagonals at 0.7 so every step is roughly the same
                // length.
                double[] dirX = { 1.0, 0.7, 0.0, -0.7, -1.0, -0.7, 0.0, 0.7 };
                double[] dirY = { 0.0, 0.7, 1.0, 0.7, 0.0, -0.7, -1.0, -0.7 };
                // The search stops after 30 seconds; logos not reached keep their position and
                // piece -1.
                DateTime inicio = DateTime.Now;
                // Only logo items are placed, largest area first, so big logos claim room before
                // small ones.
                var ordem = Enumerable.Range(0, arte.Count).Where(n => itensLogo[n]).OrderByDescending(n => (double)Cdr.Area(arte[n])).ToList();
                foreach (int idx in ordem)
                {
                    if ((DateTime.Now - inicio).TotalSeconds > 30.0) break;
                    var logo = arte[idx];
                    double lx, ly0, lw, lh;
                    Cdr.Caixa(logo, out lx, out ly0, out lw, out lh);
                    double cx0 = lx + lw / 2.0, cy0 = ly0 + lh / 2.0;
                    var cands = new List<int>();
                    var custo = new double[destino.Count];
                    // A paired logo may only use its own target. Otherwise the candidates are the
                    // pieces whose outline contains its centre at cost 0, then the others by
                    // distance. The nearest is taken at its distance if the list is still empty;
                    // any further piece is taken only within 60, at cost 20 plus distance. For
                    // example, with distances 10, 50 and 80 the costs are 10 and 70, and the third
                    // piece is skipped.
                    if (pares && origens[idx] > 0) cands.Add(origens[idx] - 1);
                    else
                    {
                        for (int j = 0; j < destino.Count; j++)
                            if (polys[j] != null && Deforma.Dentro(polys[j], cx0, cy0)) cands.Add(j);
                        foreach (int j in Enumerable.Range(0, destino.Count).Where(n => polys[n] != null && !cands.Contains(n)).OrderBy(n => Distancia(polys[n], cx0, cy0)))
                        {
                            double dist = Distancia(polys[j], cx0, cy0);
                            if (cands.Count == 0 || dist < 60.0)
                            {
                                cands.Add(j);
                                custo[j] = cands.Count > 1 ? 20.0 + dist : dist;
                            }
                        }
                    }
                    if (cands.Count == 0) continue;
                    pecaDe[idx] = cands[0];
                    double[] vizinho = null;                   // logo vizinho já posto: segue o mesmo deslocamento
                    // The nearest placed logo whose original centre lies within 30 pulls this one
                    // toward the same shift, so neighbouring logos move together.
                    double perto = 30.0;
                    foreach (double[] dv in desvios)
                    {
                        double dd = Math.Sqrt((dv[0] - cx0) * (dv[0] - cx0) + (dv[1] - cy0) * (dv[1] - cy0));
                        if (dd < perto) { perto = dd; vizinho = dv; }
                    }
                    double melhor = 1e30, escolha = 1.0, dx = 0.0, dy = 0.0;
                    foreach (int j in cands)
                        foreach (double fator in escalas)
                        {
                            double nw = lw * fator, nh = lh * fator;
                            // Spiral search of 41 rings spaced 2.5 apart; ring 0 tests only the
                            // centre.
                            for (int passo = 0; passo <= 40; passo++)
                                for (int dir = 0; dir <= (passo == 0 ? 0 : 7); dir++)
                                {
                                    double ncx = cx0 + dirX[dir] * passo * 2.5;
                                    double ncy = cy0 + dirY[dir] * passo * 2.5;
                                    // Cost is distance moved plus 400·|ln factor| plus the piece
                                    // cost. For example, a factor of 0.9 adds about 42, as much as
                                    // moving about 17 rings.
                                    double custoT = passo * 2.5 + 400.0 * Math.Abs(Math.Log(fator)) + custo[j];
                                    if (vizinho != null)
                                        custoT += 0.6 * Math.Sqrt(Math.Pow(ncx - cx0 - vizinho[2], 2.0) + Math.Pow(ncy - cy0 - vizinho[3], 2.0));
                                    // The cheap cost check comes first. A spot is accepted only if
                                    // the resized box fits the outline with that piece's margin
                                    // and overlaps no logo box already placed.
                                    if (!(custoT >= melhor)
                                        && CaixaNoPoly(polys[j], ncx - nw / 2.0, ncy - nh / 2.0, ncx + nw / 2.0, ncy + nh / 2.0, folga[j])
                                        && !caixas.Any(cb => ncx - nw / 2.0 < cb[2] && ncx + nw / 2.0 > cb[0] && ncy - nh / 2.0 < cb[3] && ncy + nh / 2.0 > cb[1]))
                                    {
                                        melhor = custoT;
                                        escolha = fator;
                                        dx = ncx - cx0;
                                        dy = ncy - cy0;
                                        pecaDe[idx] = j;
                                    }
                                }
                        }
                    // When no spot is found, the logo goes to the roomiest point of its first
                    // candidate. Its scale is the room left (radius minus margin, at least 0.5)
                    // over half its diagonal, capped at 1. For example, radius 20, margin 2 and a
                    // 30×40 logo give 18/25 = 0.72.
                    if (melhor >= 1e30)
                    {
                        int alvo = cands[0];
                        double fx2, fy2, raio;
                        MaisFolgado(polys[alvo], cx0, cy0, out fx2, out fy2, out raio);
                        double cabe = Math.Max(0.5, raio - folga[alvo]);
                        double red = Math.Min(1.0, cabe / Math.Max(1e-6, Math.Sqrt(lw * lw + lh * lh) / 2.0));
                        escolha = red;
                        dx = fx2 - cx0;
                        dy = fy2 - cy0;
                        pecaDe[idx] = alvo;
                        Log.Info("replica: logo sem lugar, foi para o ponto mais folgado (" + ((int)(red * 100.0)).ToString() + "%)");
                    }
                    if (escolha != 1.0) logo.Stretch(escolha, escolha, true);
                    Cdr.Caixa(logo, out lx, out ly0, out lw, out lh);
                    // The box is read again after stretching, so the move lands the centre exactly
                    // on the original centre plus the chosen shift.
                    logo.Move(cx0 + dx - (lx + lw / 2.0), cy0 + dy - (ly0 + lh / 2.0));
                    if (escolha != 1.0 || Math.Abs(dx) > 0.01 || Math.Abs(dy) > 0.01) ajustados++;
                    // The shift is recorded for later neighbours, and the final box is recorded
                    // for later overlap tests.
                    desvios.Add(new[] { cx0, cy0, dx, dy });
                    Cdr.Caixa(logo, out lx, out ly0, out lw, out lh);
                    caixas.Add(new[] { lx, ly0, lx + lw, ly0 + lh });
                }
            }

            // sem pareamento: item pequeno vai para a peça que cobre mais pontos dele
            if (!pares && destino.Count > 1 && !aplico)
            {
                double largT = D[0, 2] - D[0, 0], altT = D[0, 3] - D[0, 1];
                for (int i = 0; i < arte.Count; i++)
                {
                    if (pecaDe[i] >= 0) continue;
                    double ax, ay, aw, ah;
                    Cdr.Caixa(arte[i], out ax, out ay, out aw, out ah);
                    if (aw > 0.35 * largT || ah > 0.35 * altT) continue;
                    var votos = new int[destino.Count];
                    for (int gx = 1; gx <= 5; gx++)
                        for (int gy = 1; gy <= 5; gy++)
                        {
                            double px = ax + aw * gx / 6.0, py = ay + ah * gy / 6.0;
                            if (!Dentro(arte[i], px, py)) continue;
                            for (int j = 0; j < destino.Count; j++)
                                if (Dentro(destino[j], px, py)) votos[j]++;
                        }
                    int mais = Array.IndexOf(votos, votos.Max());
                    if (votos[mais] > 0) pecaDe[i] = mais;
                }
            }

            var colocado = new bool[arte.Count];
            // Stays null only if no source piece has positive area, and then no fill is copied.
            object maior = null;                           // maior peça da origem: fonte do fundo sem pareamento
            double maiorArea = 0.0;
            foreach (var bo in origem)
            {
                var area = Cdr.Area(bo);
                if (area > maiorArea) { maiorArea = area; maior = bo; }
            }
            int partes = 0;
            for (int col = 0; col < destino.Count; col++)
            {
                var con = destino[col];
                // The target's fill as it stands before any copy below is stored in fundoTipo and
                // fundoCor, in the same order as prevBases. A failed read leaves type 2 with no
                // colour.
                int tipoFundo = 2;                             // 0 sem fundo, 1 sólido, 2 outro
                dynamic corFundo = null;
                try
                {
                    int tf = con.Fill.Type;
                    if (tf == 0) tipoFundo = 0;
                    else if (tf == 1) { tipoFundo = 1; corFundo = Cdr.Copia(con.Fill.UniformColor); }
                }
                catch { }
                fundoTipo.Add(tipoFundo);
                fundoCor.Add(corFundo);
                prevBases.Add((int)con.StaticID);
                double bx, by, bw, bh;
                Cdr.Caixa(con, out bx, out by, out bw, out bh);
                var grupo = Cdr.App.CreateShapeRange();
                for (int i = 0; i < arte.Count; i++)
                {
                    double ix, iy, iw, ih;
                    Cdr.Caixa(arte[i], out ix, out iy, out iw, out ih);
                    // The piece is chosen from pecaDe if set, otherwise from the paired origin,
                    // otherwise by the item's box overlapping this target's box.
                    bool entra = pecaDe[i] >= 0 ? pecaDe[i] == col
                        : pares && origens[i] > 0 ? origens[i] == col + 1
                        : ix < bx + bw && ix + iw > bx && iy < by + bh && iy + ih > by;
                    if (!entra) continue;
                    // An item already clipped into an earlier piece is duplicated, so each piece
                    // gets its own shape.
                    if (colocado[i]) grupo.Add(arte[i].Duplicate(0, 0));   // já está noutra peça: vai uma cópia
                    else { grupo.Add(arte[i]); colocado[i] = true; }
                }
                if ((int)grupo.Count > 0)
                {
                    // IDs are recorded before the shapes are moved into the powerclip.
                    foreach (var sh in grupo) prevIds.Add((int)sh.StaticID);
                    grupo.AddToPowerClip(con, 0);
                    partes++;
                }
                if (copiarFundo)
                {
                    // A uniform fill is copied by colour and other non-empty fills are copied
                    // whole; an empty source fill leaves the target as it is.
                    var fonte = pares ? origem[fundoDe[col]] : maior;
                    if (fonte != null)
                    {
                        try
                        {
                            int tipo = fonte.Fill.Type;
                            if (tipo == 1) con.Fill.ApplyUniformFill(fonte.Fill.UniformColor);
                            else if (tipo != 0) con.Fill.CopyAssign(fonte.Fill);
                        }
                        catch { }
                    }
                }
            }
            // Items that went into no piece are deleted, so nothing is left loose on the page.
            for (int i = 0; i < arte.Count; i++)
            {
                if (colocado[i]) continue;
                try { arte[i].Delete(); }                  // o que não caiu em peça nenhuma sai
                catch { }
            }
            temPrevia = true;
            // The count covers only target pieces that received artwork.
            return "Replicado em " + partes.ToString() + (partes > 1 ? " partes" : " parte")
                + (ajustados > 0 ? " · " + ajustados.ToString() + " logo(s) ajustado(s)" : "")
                + ". Confira e clique em Confirmar.";
        }
    }
}
