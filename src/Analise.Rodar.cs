using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    sealed partial class Analise
    {
        // Classifica as linhas da seleção em papéis: 'c' corte, 'g' guia, 'a' arte.
        // O corte vem do nome da camada, do magenta sem tracejado ou de linhas fechadas que
        // contornam a arte; a guia é a camada mais tracejada ou, sem tracejado, a verde.
        public void Rodar(List<object> sel)
        {
            // A lone selected item of Type 7 with more than one child and no Cdr.TemPC is replaced
            // by its children, so each child becomes its own object.
            if (sel.Count == 1 && (int)((dynamic)sel[0]).Type == 7 && !Cdr.TemPC((dynamic)sel[0]) && (int)((dynamic)sel[0]).Shapes.Count > 1)
            {
                var g = new List<object>();
                foreach (dynamic x in ((dynamic)sel[0]).Shapes) g.Add(x);
                sel = g;
            }
            int n = 0;
            foreach (dynamic s in sel)
            {
                var o = new Objeto { I = ++n, Shape = s };
                // Resolve uma vez por objeto: caixa guardada.
                double x0, y0, w, h;
                Cdr.Caixa(s, out x0, out y0, out w, out h);
                o.X0 = x0; o.Y0 = y0; o.W = w; o.H = h;
                Objs.Add(o); Coletar(o, s);
            }

            // 1) Conta as linhas de cada camada (LKey): total e tracejadas.
            var cat = new Dictionary<string, int[]>(); // [0]=fragmentos [1]=tracejados
            var catNome = new Dictionary<string, string>();
            var catRgb = new Dictionary<string, int[]>();
            foreach (var f in folhas.Where(f => f.SoLinha))
            {
                int[] v;
                if (!cat.TryGetValue(f.LKey, out v)) { v = new int[2]; cat[f.LKey] = v; catNome[f.LKey] = f.LNome; catRgb[f.LKey] = f.L; }
                v[0]++; if (f.Dash) v[1]++;
            }
            // Picks the matching layer with the most lines, or null when none matches, which lets
            // the ?? chain below fall through to the next rule.
            Func<Func<string, bool>, string> best = cond =>
                cat.Keys.Where(cond).OrderByDescending(k => cat[k][0]).FirstOrDefault();
            // Uma camada contorna a arte quando ao menos metade das suas linhas é fechada e
            // cobre 60% ou mais da caixa do objeto a que pertence.
            Func<string, bool> contorna = k =>
            {
                var dos = folhas.Where(f => f.SoLinha && f.LKey == k).ToList();
                if (dos.Count == 0) return false;
                int amb = 0;
                foreach (var c in dos)
                    if (!Aberta(c.S) && (c.X1 - c.X0) * (c.Y1 - c.Y0) >= 0.6 * Math.Max(1e-6, c.O.W * c.O.H)) amb++;
                // Ties count as enclosing, so 2 closed lines out of 4 are enough.
                return amb * 2 >= dos.Count;
            };
            // CORTE, escolha em CAMADAS, da mais para a menos específica:
            //  1) NOME: o nome da camada diz que é corte.
            //  2) COR: magenta sem nenhum tracejado.
            //  3) ESTRUTURAL (fora do modo logo): pouco tracejado e linhas que CONTORNAM a arte.
            // A guia é a camada com mais tracejado; sem tracejado, a verde.
            CutKey = best(k => NomeEhCorte(catNome[k]))
                  ?? best(k => Magenta(k) && cat[k][1] == 0)
                  ?? (Logo ? "" : best(k => cat[k][1] * 2 < cat[k][0] && contorna(k)))
                  ?? "";
            GuiaKey = cat.Keys.Where(k => k != CutKey && cat[k][1] > 0)
                .OrderByDescending(k => cat[k][1]).FirstOrDefault()
                ?? best(k => k != CutKey && Verde(catRgb[k]))
                ?? "";
            // Corte envelopando outro (desenho explodido de várias peças) -> só a peça-raiz.
            HashSet<Leaf> laser = null;
            if (Mini)
            {
                var leaves = folhas.Where(f => f.SoLinha).ToList();
                var caixa = new Dictionary<Leaf, double[]>();
                var fech = new HashSet<Leaf>();
                foreach (var l in leaves)
                {
                    double x0, y0, w, h;
                    // A line whose box throws is never added to caixa, so it can never reach laser
                    // and ends up as guide.
                    try { Cdr.Caixa(l.S, out x0, out y0, out w, out h); } catch { continue; }
                    caixa[l] = new[] { x0, y0, x0 + w, y0 + h, w * h };
                    if (!Aberta(l.S)) fech.Add(l);
                }
                // The outer box must have a strictly larger area and contain the inner one within
                // 0.5 on every side, so two equal boxes never wrap each other and both stay.
                Func<Leaf, Leaf, bool> envolve = (o, f) => caixa.ContainsKey(o) && caixa.ContainsKey(f)
                    && caixa[o][4] > caixa[f][4]
                    && caixa[o][0] <= caixa[f][0] + 0.5 && caixa[o][1] <= caixa[f][1] + 0.5
                    && caixa[o][2] >= caixa[f][2] - 0.5 && caixa[o][3] >= caixa[f][3] - 0.5;
                laser = new HashSet<Leaf>(fech.Where(f => caixa.ContainsKey(f)
                    && !fech.Any(o => !ReferenceEquals(o, f) && envolve(o, f))));
            }
            foreach (var f in folhas)
            {
                f.Role = "a";
                if (laser != null)
                {
                    // In Mini mode the layer keys are ignored, and every line becomes either cut
                    // or guide, never art.
                    if (f.SoLinha) f.Role = laser.Contains(f) ? "c" : "g";
                }
                else if (f.SoLinha)
                {
                    if (CutKey.Length > 0 && f.LKey == CutKey) f.Role = "c";
                    else if (NomeEhCorte(f.LNome)) f.Role = "c";
                    else if (!Logo || (GuiaKey.Length > 0 && f.LKey == GuiaKey) || f.Dash || Verde(f.L))
                        f.Role = "g";
                }
                // A primeira linha de corte e a primeira de guia dão a cor de referência.
                if (f.Role == "c" && CorteRef == null) { try { CorteRef = Cdr.App.CreateCMYKColor(0, 0, 0, 0); CorteRef.CopyAssign(f.S.Outline.Color); } catch { CorteRef = null; } }
                if (f.Role == "g" && GuiaRef == null) { try { GuiaRef = Cdr.App.CreateCMYKColor(0, 0, 0, 0); GuiaRef.CopyAssign(f.S.Outline.Color); } catch { GuiaRef = null; } }
                if (f.Role == "g") GuiasShapes.Add(f.S);
            }
            // por objeto: papéis das folhas e contagem por papel
            foreach (var o in Objs)
            {
                var grp = folhas.Where(f => ReferenceEquals(f.O, o)).ToList();
                o.Papeis = string.Concat(grp.Select(f => f.Role));
                o.NCorte = grp.Count(f => f.Role == "c"); o.NGuia = grp.Count(f => f.Role == "g"); o.NArte = grp.Count(f => f.Role == "a");
                // depois de 60 folhas de arte, as demais colapsam num só retângulo do envelope.
                int fits = 0; double fx0 = double.MaxValue, fy0 = double.MaxValue, fx1 = double.MinValue, fy1 = double.MinValue; bool cola = false;
                foreach (var f in grp)
                {
                    // Cut and guide lines always get a full outline. Art lines past the sixtieth
                    // only widen the shared envelope.
                    if (f.Role == "a" && fits >= 60) { fx0 = Math.Min(fx0, f.X0); fy0 = Math.Min(fy0, f.Y0); fx1 = Math.Max(fx1, f.X1); fy1 = Math.Max(fy1, f.Y1); cola = true; continue; }
                    var cA = Contorno(f.S, f.Role == "g");
                    // An empty outline falls back to the line's own box, given as four corners.
                    if (cA.Count == 0) { cA.Add(new[] { f.X0, f.Y0, f.X1, f.Y0, f.X1, f.Y1, f.X0, f.Y1 }); }
                    if (f.Role == "a") fits++;
                    o.Folhas.Add(new Folha { Obj = o.I, Papel = f.Role, Desenha = true, Tracejado = f.Dash, Fill = f.F, Line = f.L, Subs = cA, Sangria = f.Sangria });
                }
                if (cola) o.Folhas.Add(new Folha { Obj = o.I, Papel = "a", Desenha = false, Subs = new List<double[]> { new[] { fx0, fy0, fx1, fy0, fx1, fy1, fx0, fy1 } } });
            }
        }
    }
}
