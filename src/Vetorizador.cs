using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    /// <summary>
    /// Motor do Vetorize: reduz as cores da imagem, limpa as manchas pequenas, contorna cada cor
    /// na grade dos cantos dos pixels, simplifica o contorno e ajusta curvas. Sem WPF nem
    /// CorelDRAW, porque roda dentro de Task.Run. Coordenadas em pixels da imagem, y para baixo.
    /// </summary>
    internal sealed class Vetorizador
    {
        public sealed class Opcoes
        {
            public int Cores;                   // 0 = automático, senão 2..16
            public bool IgnorarFundoBranco;     // o branco não vira camada
            public double Tolerancia = 0.6;     // quanto (px) o caminho pode fugir das bordas dos pixels
            public int Suavidade = 1;           // 0 Fiel, 1 Normal, 2 Liso
            public double ManchaMin = 12;       // menor mancha mantida, em px²
        }

        /// <summary>Reta, ou curva com C1 saindo do início e C2 chegando ao fim.</summary>
        public sealed class Seg { public double X0, Y0, X1, Y1, C1X, C1Y, C2X, C2Y; public bool Reta; }
        public sealed class Caminho { public List<Seg> Segs = new List<Seg>(); }
        /// <summary>Uma cor: todos os caminhos (furos inclusive) vão numa curva par-ímpar.</summary>
        public sealed class Camada { public int R, G, B, Nos; public List<Caminho> Caminhos = new List<Caminho>(); }

        public Action<double, string> Progresso;

        private readonly byte[] px;   // RGBA, alfa direto, linha de cima primeiro
        private readonly int W, H;
        // L, S, O, N com y para baixo; virar à direita é d + 1
        private static readonly int[] DX = { 1, 0, -1, 0 }, DY = { 0, 1, 0, -1 };
        private const double DistCor = 48;   // no automático, cores mais perto que isso são a mesma

        public Vetorizador(byte[] rgba, int w, int h) { px = rgba; W = w; H = h; }

        private void Passo(double f, string s) => Progresso?.Invoke(f, s);

        public List<Camada> Vetorizar(Opcoes op)
        {
            var r = new List<Camada>();
            Passo(0, "Reduzindo as cores…");
            var pal = Paleta(op, out int[] lab);
            // o rótulo pal.Count é o transparente
            int nl = pal.Count + 1;
            Passo(0.25, "Limpando manchas pequenas…");
            Limpar(lab, nl, op.ManchaMin);
            var area = new int[nl];
            foreach (int l in lab) area[l]++;
            // Empilhadas da maior área para a menor (a primeira fica embaixo). Cada camada avança
            // 2 × Tolerancia px por baixo das que vêm por cima, para não abrir fresta entre cores
            // vizinhas.
            var ordem = Enumerable.Range(0, pal.Count)
                .Where(k => area[k] > 0 && !(op.IgnorarFundoBranco && pal[k].All(v => v >= 230)))
                .OrderByDescending(k => area[k]).ToList();
            var pos = Enumerable.Repeat(-1, nl).ToArray();
            for (int i = 0; i < ordem.Count; i++) pos[ordem[i]] = i;
            int n = W * H, raio = (int)Math.Ceiling(2 * op.Tolerancia);
            var m = new bool[n];
            var prof = new int[n];
            var fila = new int[n];
            for (int i = 0; i < ordem.Count; i++)
            {
                Passo(0.4 + 0.6 * i / ordem.Count, "Contornando a cor " + (i + 1) + " de " + ordem.Count + "…");
                int fim = 0;
                for (int p = 0; p < n; p++) { prof[p] = pos[lab[p]] == i ? 1 : 0; if (prof[p] == 1) fila[fim++] = p; }
                for (int f = 0; f < fim; f++)
                {
                    int p = fila[f], x = p % W, y = p / W;
                    if (prof[p] > raio) continue;
                    for (int d = 0; d < 4; d++)
                    {
                        int nx = x + DX[d], ny = y + DY[d], o = ny * W + nx;
                        if (nx < 0 || ny < 0 || nx >= W || ny >= H || prof[o] > 0 || pos[lab[o]] <= i) continue;
                        prof[o] = prof[p] + 1; fila[fim++] = o;
                    }
                }
                for (int p = 0; p < n; p++) m[p] = prof[p] > 0;
                var c = pal[ordem[i]];
                var cam = new Camada { R = (int)Math.Round(c[0]), G = (int)Math.Round(c[1]), B = (int)Math.Round(c[2]) };
                foreach (var laco in Contornos(m))
                {
                    var cm = Ajustar(laco, op);
                    cam.Caminhos.Add(cm);
                    cam.Nos += cm.Segs.Count;
                }
                r.Add(cam);
            }
            Passo(1, "Pronto");
            return r;
        }

        // --------------------------------------------------------------
        // CORES

        // Histograma de 15 bits. A paleta começa pela cor mais frequente e cresce pela que mais
        // pesa (contagem × distância²) até Cores. No automático, só contam as que ficam longe
        // (DistCor) de todas e não são mistura de duas já escolhidas (o antisserrilhado das
        // bordas), e ela para quando essas não somam uma mancha. Depois, voltas de k-médias.
        private List<double[]> Paleta(Opcoes op, out int[] lab)
        {
            int n = W * H, opacos = 0;
            var cnt = new int[32768];
            var soma = new double[32768 * 3];
            var chave = new int[n];
            for (int i = 0; i < n; i++)
            {
                if (px[i * 4 + 3] < 128) { chave[i] = -1; continue; }
                int k = (px[i * 4] >> 3) << 10 | (px[i * 4 + 1] >> 3) << 5 | px[i * 4 + 2] >> 3;
                chave[i] = k; cnt[k]++; opacos++;
                for (int c = 0; c < 3; c++) soma[k * 3 + c] += px[i * 4 + c];
            }
            var bins = Enumerable.Range(0, 32768).Where(k => cnt[k] > 0).ToArray();
            var cor = bins.Select(k => new[] { soma[k * 3] / cnt[k], soma[k * 3 + 1] / cnt[k], soma[k * 3 + 2] / cnt[k] }).ToArray();
            var q = bins.Select(k => (double)cnt[k]).ToArray();
            var pal = new List<double[]>();
            int max = op.Cores > 0 ? Math.Min(16, op.Cores) : 16;
            double minAuto = Math.Max(op.ManchaMin, opacos * 0.002);
            var d2 = Enumerable.Repeat(double.MaxValue, bins.Length).ToArray();
            int prox = bins.Length == 0 ? -1 : Array.IndexOf(q, q.Max());
            while (prox >= 0 && pal.Count < max)
            {
                pal.Add(cor[prox]);
                prox = -1;
                double melhor = 0, longe = 0;
                for (int b = 0; b < bins.Length; b++)
                {
                    d2[b] = Math.Min(d2[b], Dist2(cor[b], pal[pal.Count - 1]));
                    if (op.Cores == 0 && !(d2[b] > DistCor * DistCor && (q[b] >= opacos * 0.02 || !Mistura(cor[b], pal)))) continue;
                    longe += q[b];
                    if (q[b] * d2[b] > melhor) { melhor = q[b] * d2[b]; prox = b; }
                }
                if (op.Cores == 0 && longe < minAuto) break;
            }
            // As misturas (bordas) ficam com a ponta mais próxima e não puxam os centros.
            var dono = new int[bins.Length];
            var mist = new bool[bins.Length];
            for (int volta = 0; ; volta++)
            {
                for (int b = 0; b < bins.Length; b++) dono[b] = Dono(cor[b], pal, out mist[b]);
                if (volta == 8) break;
                var s = new double[pal.Count * 4];
                for (int b = 0; b < bins.Length; b++)
                {
                    if (mist[b]) continue;
                    for (int c = 0; c < 3; c++) s[dono[b] * 4 + c] += cor[b][c] * q[b];
                    s[dono[b] * 4 + 3] += q[b];
                }
                // um centro que ficou sem cor mantém a posição; sem pixels, não vira camada
                for (int k = 0; k < pal.Count; k++)
                    if (s[k * 4 + 3] > 0) pal[k] = new[] { s[k * 4] / s[k * 4 + 3], s[k * 4 + 1] / s[k * 4 + 3], s[k * 4 + 2] / s[k * 4 + 3] };
            }
            var rot = new int[32768];
            for (int b = 0; b < bins.Length; b++) rot[bins[b]] = dono[b];
            lab = new int[n];
            for (int i = 0; i < n; i++) lab[i] = chave[i] < 0 ? pal.Count : rot[chave[i]];
            return pal;
        }

        private static double Dist2(double[] a, double[] b)
        {
            double r = a[0] - b[0], g = a[1] - b[1], z = a[2] - b[2];
            return r * r + g * g + z * z;
        }

        // distância² de c ao segmento a-b, com t a posição nele; fora do miolo (t em 0..1), infinito
        private static double DistMeio(double[] c, double[] a, double[] b, out double t)
        {
            t = 0;
            for (int k = 0; k < 3; k++) t += (c[k] - a[k]) * (b[k] - a[k]);
            t /= Dist2(a, b);
            if (!(t > 0 && t < 1)) return double.MaxValue;
            double d = 0;
            for (int k = 0; k < 3; k++) d += (c[k] - a[k] - t * (b[k] - a[k])) * (c[k] - a[k] - t * (b[k] - a[k]));
            return d;
        }

        // c fica entre duas cores da paleta, a menos de DistCor/2 do segmento que as une
        private static bool Mistura(double[] c, List<double[]> pal)
        {
            for (int i = 0; i < pal.Count; i++)
                for (int j = i + 1; j < pal.Count; j++)
                    if (DistMeio(c, pal[i], pal[j], out _) < DistCor * DistCor / 4) return true;
            return false;
        }

        // A cor mais próxima. Mas se c não está perto dela (DistCor/2) e fica bem mais perto
        // (menos da metade) da mistura de duas, vai para a ponta mais próxima dessa mistura, e
        // não para uma terceira cor.
        private static int Dono(double[] c, List<double[]> pal, out bool mistura)
        {
            int r = 0;
            for (int k = 1; k < pal.Count; k++) if (Dist2(c, pal[k]) < Dist2(c, pal[r])) r = k;
            double melhor = Dist2(c, pal[r]) < DistCor * DistCor / 4 ? 0 : Dist2(c, pal[r]) / 4;
            mistura = false;
            for (int i = 0; i < pal.Count; i++)
                for (int j = i + 1; j < pal.Count; j++)
                {
                    double d = DistMeio(c, pal[i], pal[j], out double t);
                    if (d < melhor) { melhor = d; r = t < 0.5 ? i : j; mistura = true; }
                }
            return r;
        }

        // --------------------------------------------------------------
        // MANCHAS

        // Manchas (4-vizinhas) menores que min passam para a cor vizinha de maior fronteira, das
        // menores para as maiores. O transparente conta como cor: o que cai nele, ou no branco
        // ignorado, some. Repete enquanto algo muda, até 4 voltas.
        private void Limpar(int[] lab, int nl, double min)
        {
            int n = W * H;
            var comp = new int[n];
            var fila = new int[n];
            for (int volta = 0; volta < 4; volta++)
            {
                for (int i = 0; i < n; i++) comp[i] = -1;
                var ini = new List<int>();
                int fim = 0;
                for (int i = 0; i < n; i++)
                {
                    if (comp[i] >= 0) continue;
                    int c = ini.Count;
                    ini.Add(fim); comp[i] = c; fila[fim++] = i;
                    for (int f = ini[c]; f < fim; f++)
                    {
                        int p = fila[f], x = p % W, y = p / W;
                        for (int d = 0; d < 4; d++)
                        {
                            int nx = x + DX[d], ny = y + DY[d], o = ny * W + nx;
                            if (nx < 0 || ny < 0 || nx >= W || ny >= H || comp[o] >= 0 || lab[o] != lab[p]) continue;
                            comp[o] = c; fila[fim++] = o;
                        }
                    }
                }
                ini.Add(fim);
                bool mudou = false;
                var votos = new int[nl];
                foreach (int c in Enumerable.Range(0, ini.Count - 1).Where(c => ini[c + 1] - ini[c] < min).OrderBy(c => ini[c + 1] - ini[c]))
                {
                    Array.Clear(votos, 0, nl);
                    int l = lab[fila[ini[c]]];
                    for (int f = ini[c]; f < ini[c + 1]; f++)
                    {
                        int p = fila[f], x = p % W, y = p / W;
                        for (int d = 0; d < 4; d++)
                        {
                            int nx = x + DX[d], ny = y + DY[d];
                            if (nx >= 0 && ny >= 0 && nx < W && ny < H && lab[ny * W + nx] != l) votos[lab[ny * W + nx]]++;
                        }
                    }
                    int melhor = Array.IndexOf(votos, votos.Max());
                    // a imagem inteira numa mancha só não tem para onde ir
                    if (votos[melhor] == 0) continue;
                    for (int f = ini[c]; f < ini[c + 1]; f++) lab[fila[f]] = melhor;
                    mudou = true;
                }
                if (!mudou) break;
            }
        }

        // --------------------------------------------------------------
        // CONTORNOS

        // Laços nas arestas dos pixels de m, com m à direita (horário na tela: contorno externo
        // horário, furo anti-horário). Devolve só as quinas, x, y alternados.
        private List<List<int>> Contornos(bool[] m)
        {
            int W1 = W + 1;
            var sai = new byte[W1 * (H + 1)];   // bit d: aresta que sai do canto na direção d
            bool Em(int x, int y) => x >= 0 && y >= 0 && x < W && y < H && m[y * W + x];
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    if (!m[y * W + x]) continue;
                    if (!Em(x, y - 1)) sai[y * W1 + x] |= 1;
                    if (!Em(x + 1, y)) sai[y * W1 + x + 1] |= 2;
                    if (!Em(x, y + 1)) sai[(y + 1) * W1 + x + 1] |= 4;
                    if (!Em(x - 1, y)) sai[(y + 1) * W1 + x] |= 8;
                }
            var r = new List<List<int>>();
            for (int v0 = 0; v0 < sai.Length; v0++)
                while (sai[v0] != 0)
                {
                    int d0 = 0;
                    while ((sai[v0] >> d0 & 1) == 0) d0++;
                    int x0 = v0 % W1, y0 = v0 / W1, x = x0, y = y0, d = d0;
                    var c = new List<int>();
                    while (true)
                    {
                        sai[y * W1 + x] &= (byte)~(1 << d);
                        x += DX[d]; y += DY[d];
                        bool volta = x == x0 && y == y0;
                        int b = sai[y * W1 + x] | (volta ? 1 << d0 : 0);
                        // Direita primeiro: pixels que só se tocam na quina ficam em laços
                        // separados.
                        int nd = (b >> ((d + 1) & 3) & 1) != 0 ? (d + 1) & 3 : (b >> d & 1) != 0 ? d : (d + 3) & 3;
                        if (nd != d) { c.Add(x); c.Add(y); }
                        if (volta && nd == d0) break;
                        d = nd;
                    }
                    r.Add(c);
                }
            return r;
        }

        // --------------------------------------------------------------
        // SIMPLIFICAR E CURVAR

        private static Caminho Ajustar(List<int> c, Opcoes op)
        {
            int n = c.Count / 2;
            // Quina de verdade: os dois degraus que a formam são compridos. As outras são
            // serrilhado e dão lugar ao meio de cada degrau.
            double lmin = Math.Max(3, 3 * op.Tolerancia);
            Func<int, double> deg = i => Math.Abs(c[2 * ((i + 1) % n)] - c[2 * i]) + Math.Abs(c[2 * ((i + 1) % n) + 1] - c[2 * i + 1]);
            var p = new List<double>();
            var fixo = new List<bool>();
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                if (deg((i + n - 1) % n) >= lmin && deg(i) >= lmin) { p.Add(c[2 * i]); p.Add(c[2 * i + 1]); fixo.Add(true); }
                p.Add((c[2 * i] + c[2 * j]) / 2.0); p.Add((c[2 * i + 1] + c[2 * j + 1]) / 2.0); fixo.Add(false);
            }
            // Douglas-Peucker entre quinas de verdade (ou do ponto 0 até ele mesmo, se não há):
            // elas ficam.
            int m = fixo.Count;
            var anc = Enumerable.Range(0, m).Where(i => fixo[i]).DefaultIfEmpty(0).ToList();
            var q = new List<double>();
            var quina = new List<bool>();
            for (int a = 0; a < anc.Count; a++)
            {
                int i0 = anc[a], i1 = a + 1 < anc.Count ? anc[a + 1] : anc[0] + m;
                var tr = new double[2 * (i1 - i0 + 1)];
                for (int i = i0; i <= i1; i++) { tr[2 * (i - i0)] = p[2 * (i % m)]; tr[2 * (i - i0) + 1] = p[2 * (i % m) + 1]; }
                var s = Geo.Simplificar(tr, op.Tolerancia);
                for (int i = 0; i < s.Length - 2; i += 2) { q.Add(s[i]); q.Add(s[i + 1]); quina.Add(i == 0 && fixo[i0]); }
            }
            // um laço fino pode cair numa reta só: fica o contorno sem simplificar
            if (q.Count < 6) { q = p; quina = fixo; }
            int k = q.Count / 2;
            Func<int, int, double> dist = (a, b) => Math.Sqrt((q[2 * a] - q[2 * b]) * (q[2 * a] - q[2 * b]) + (q[2 * a + 1] - q[2 * b + 1]) * (q[2 * a + 1] - q[2 * b + 1]));
            // Suavidade: até que giro um vértice vira curva (as quinas de verdade ficam). O giro se
            // mede com braços de ao menos lmin, para uma ponta feita de lados curtos contar inteira.
            double lim = new[] { 50.0, 65.0, 100.0 }[Math.Max(0, Math.Min(2, op.Suavidade))] * Math.PI / 180;
            var tx = new double[k];
            var ty = new double[k];
            for (int i = 0; i < k; i++)
            {
                int a = i, b = i;
                do a = (a + k - 1) % k; while (a != i && dist(a, i) < lmin);
                do b = (b + 1) % k; while (b != i && dist(b, i) < lmin);
                double ux = q[2 * i] - q[2 * a], uy = q[2 * i + 1] - q[2 * a + 1], vx = q[2 * b] - q[2 * i], vy = q[2 * b + 1] - q[2 * i + 1];
                if (Math.Abs(Math.Atan2(ux * vy - uy * vx, ux * vx + uy * vy)) > lim) quina[i] = true;
                // tangente de Catmull-Rom: o lado mais comprido pesa mais
                a = (i + k - 1) % k; b = (i + 1) % k;
                double ex = q[2 * b] - q[2 * a], ey = q[2 * b + 1] - q[2 * a + 1], t = Math.Sqrt(ex * ex + ey * ey);
                tx[i] = t > 0 ? ex / t : 0; ty[i] = t > 0 ? ey / t : 0;
            }
            var r = new Caminho();
            for (int i = 0; i < k; i++)
            {
                int j = (i + 1) % k;
                var sg = new Seg { X0 = q[2 * i], Y0 = q[2 * i + 1], X1 = q[2 * j], Y1 = q[2 * j + 1], Reta = quina[i] && quina[j] };
                if (!sg.Reta)
                {
                    // Alças de 1/3 da corda: na quina, pela corda; no vértice liso, pela tangente,
                    // encurtadas para a curva não se afastar da corda mais que ~Tolerancia.
                    double dx = sg.X1 - sg.X0, dy = sg.Y1 - sg.Y0, l = Math.Sqrt(dx * dx + dy * dy);
                    Func<int, double> alca = v => Math.Min(l / 3, 2 * op.Tolerancia * l / Math.Max(1e-9, Math.Abs(tx[v] * dy - ty[v] * dx)));
                    sg.C1X = quina[i] ? sg.X0 + dx / 3 : sg.X0 + tx[i] * alca(i); sg.C1Y = quina[i] ? sg.Y0 + dy / 3 : sg.Y0 + ty[i] * alca(i);
                    sg.C2X = quina[j] ? sg.X1 - dx / 3 : sg.X1 - tx[j] * alca(j); sg.C2Y = quina[j] ? sg.Y1 - dy / 3 : sg.Y1 - ty[j] * alca(j);
                }
                r.Segs.Add(sg);
            }
            return r;
        }
    }
}
