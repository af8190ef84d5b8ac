using System;
using System.Collections.Generic;

namespace BriveVo
{
    /// <summary>
    /// REPLICAR: copia tudo que esta selecionado e ajusta cada copia ao contorno de um alvo,
    /// encaixado, do tamanho maximo que couber, sem invadir - proporcional, em qualquer angulo.
    ///   1o.  Quando ha perfis de solda entre os alvos, cada perfil com area em comum com um
    ///        alvo puxa a copia desse alvo para esse perfil (seu ponto com mais area em comum
    ///        faz pontaria com o baricentro do perfil) e o alvo joga por cima a parte do
    ///        perfil que ficaria fora: a copia cabe no casco que o perfil faz com o alvo.
    ///   2o.  Para cada copia, escolhe entre ajustar ao contorno dos alvos (cada corte do
    ///        engenho vai ao segmento do contorno mais parecido com o dele: a copia cabe em
    ///        cada reentrancia, fica ao longo de reto com reentrancia, e acompanha o jeito da
    ///        peca em borda curva) e ajustar a cada alvo do seu tamanho - o que encher mais.
    ///   3o.  Encolhe a copia devagar ate caber, zera a rotacao e confere: a ordem decisiva
    ///        e meio zerar contra 180 graus (double no lugar - 1x, que tambem acerta espelho).
    ///   4o.  Encaixa em qualquer angulo - e tambem de cara, no z=0 do plano do talho.
    /// </summary>
    sealed partial class ReplicaFit : Ferramenta
    {
        private static bool CaixaDentro(object host, double x0, double y0, double x1, double y1,
                                        double m)
        {
            // Any exception from the dynamic call counts as outside, so an object without
            // IsOnShape never holds the box.
            try
            {
                x0 -= m; y0 -= m; x1 += m; y1 += m;
                // Samples a 5 by 3 grid over the box grown by m on every side; a zero from
                // IsOnShape at any sample rejects it. Points between samples are not checked.
                for (int i = 0; i <= 4; i++)
                    for (int j = 0; j <= 2; j++)
                        if ((int)((dynamic)host).IsOnShape(x0 + (x1 - x0) * i / 4.0,
                                                           y0 + (y1 - y0) * j / 2.0) == 0)
                            return false;
                return true;
            }
            catch { return false; }
        }

        /// <summary>Dist\u00e2ncia do ponto ao contorno fechado do alvo.</summary>
        private static double Distancia(double[] p, double x, double y)
        {
            double best = double.MaxValue;
            int n = p.Length / 2;
            // j trails i by one vertex, so the last pair closes the outline back to the first
            // point.
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                double ax = p[2 * j], ay = p[2 * j + 1], bx = p[2 * i], by = p[2 * i + 1];
                double vx = bx - ax, vy = by - ay, l2 = vx * vx + vy * vy;
                // The projection is clamped to the segment; a zero-length edge uses its start
                // point.
                double t = l2 > 0 ? Math.Max(0, Math.Min(1, ((x - ax) * vx + (y - ay) * vy) / l2)) : 0;
                double dx = ax + t * vx - x, dy = ay + t * vy - y;
                best = Math.Min(best, dx * dx + dy * dy);
            }
            // An empty array leaves best at MaxValue.
            return Math.Sqrt(best);
        }

        /// <summary>A caixa do objeto inteiro dentro do polig\u00f4no alvo, com folga de margem.</summary>
        private static bool CaixaNoPoly(double[] p, double x0, double y0, double x1, double y1,
                                        double m)
        {
            if (p == null) return false;
            // All 7 by 4 samples must be inside, but only the border samples are held to the
            // margin m.
            for (int i = 0; i <= 6; i++)
                for (int j = 0; j <= 3; j++)
                {
                    double x = x0 + (x1 - x0) * i / 6.0, y = y0 + (y1 - y0) * j / 3.0;
                    if (!Deforma.Dentro(p, x, y)) return false;
                    if (i == 0 || i == 6 || j == 0 || j == 3)
                        if (Distancia(p, x, y) < m) return false;
                }
            return true;
        }

        /// <summary>O ponto mais fundo do polig\u00f4no (pela folga de casca) - o lugar da copia.</summary>
        private static void MaisFolgado(double[] p, double cx, double cy, out double px, out double py, out double folga)
        {
            double x0 = double.MaxValue, y0 = double.MaxValue, x1 = double.MinValue, y1 = double.MinValue;
            for (int i = 0; i < p.Length; i += 2)
            {
                x0 = Math.Min(x0, p[i]); x1 = Math.Max(x1, p[i]);
                y0 = Math.Min(y0, p[i + 1]); y1 = Math.Max(y1, p[i + 1]);
            }
            px = cx; py = cy; folga = 0;
            // Only the inner 39 by 39 grid is tried; the bounding box edges are skipped.
            for (int i = 1; i < 40; i++)
                for (int j = 1; j < 40; j++)
                {
                    double x = x0 + (x1 - x0) * i / 40.0, y = y0 + (y1 - y0) * j / 40.0;
                    if (!Deforma.Dentro(p, x, y)) continue;
                    // Each unit of distance from (cx, cy) costs 0.002 of clearance, so near-equal
                    // spots favour the one nearest that centre: 100 units away costs 0.2.
                    double f = Distancia(p, x, y) - 0.002 * Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
                    if (f > folga) { folga = f; px = x; py = y; }
                }
            // The reported clearance is the plain distance, without the penalty. If no sample
            // scored above zero, the point stays at (cx, cy), inside or not.
            folga = Distancia(p, px, py);
        }

        /// <summary>True se o objeto é sólido no ponto (x, y).</summary>
        private static bool Dentro(object s, double x, double y)
        {
            try
            {
                return (int)((dynamic)s).IsOnShape(x, y) != 0;
            }
            catch { return false; }
        }

        /// <summary>
        /// Amostras do contorno externo (o maior loop de cada parte) - só para escolher
        /// qual parte tem o tamanho mais parecido com o do fio aceso.
        /// </summary>
        private static List<double[]> PontosContorno(List<object> partes, int porParte)
        {
            var o = new List<double[]>();
            foreach (object pa in partes)
            {
                List<double[]> cs = Analise.Contorno((dynamic)pa);
                double[] melhor = null; double area = 0;
                foreach (var p in cs)
                {
                    // Loops under three points are skipped; the absolute area makes the pick
                    // independent of winding.
                    if (p.Length < 6) continue;
                    double a = Math.Abs(Geo.Area(p));
                    if (a > area) { area = a; melhor = p; }
                }
                // A part with no usable loop adds no samples, so the list can hold fewer than
                // partes.Count times porParte points.
                if (melhor == null) continue;

                int n = melhor.Length / 2;
                // L[i] is the arc length up to vertex i; L[n] includes the closing edge.
                var L = new double[n + 1];
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    L[i + 1] = L[i] + Math.Sqrt(Math.Pow(melhor[2 * j] - melhor[2 * i], 2)
                                                + Math.Pow(melhor[2 * j + 1] - melhor[2 * i + 1], 2));
                }
                int k = 0;
                for (int m = 0; m < porParte; m++)
                {
                    // Samples are evenly spaced by arc length from the first vertex: a perimeter
                    // of 40 with porParte 4 gives 0, 10, 20, 30. k only moves forward because s
                    // grows.
                    double s = L[n] * m / porParte;
                    while (k < n - 1 && L[k + 1] < s) k++;
                    int j = (k + 1) % n;
                    double dd = L[k + 1] - L[k];
                    double t = dd > 0 ? (s - L[k]) / dd : 0;
                    o.Add(new[] { melhor[2 * k] + (melhor[2 * j] - melhor[2 * k]) * t,
                                  melhor[2 * k + 1] + (melhor[2 * j + 1] - melhor[2 * k + 1]) * t });
                }
            }
            return o;
        }
    }
}
