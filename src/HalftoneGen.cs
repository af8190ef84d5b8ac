using System;
using System.Collections.Generic;

namespace BriveVo
{
    /// <summary>
    /// Gera padrões a partir do escurecimento de uma imagem. Clara = pontos
    /// pequenos, escura = pontos grandes. Devolve números brutos, sem saber nada de
    /// CorelDRAW nem de desenho: de onde eles saem vira pixels, um objeto de cada
    /// um, ou um objeto só partido em pedaços, fica a encargo de quem usa.
    /// A imagem entra como escurecimento 0..1 (1 = preto). Só o contraste e o
    /// brilho entram aqui.
    /// </summary>
    public sealed class HalftoneGen
    {
        public enum Forma { Circulo, Quadrado, Losango, Linha }

        /// <summary>
        /// One grid mark; X, Y and Tam are all in image pixels.
        /// </summary>
        public sealed class Ponto
        {
            public double X, Y;     // centro, em pixels da imagem
            public double Tam;      // diâmetro (círculo) ou lado (quadrado), em pixels
        }

        /// <summary>Uma linha da malha, já achatada em poligonal.</summary>
        public sealed class Faixa
        {
            /// <summary>
            /// Cima and Baixo are the two edges of one strip, filled together so they always have
            /// the same count; each entry is {x, y}.
            /// </summary>
            public List<double[]> Cima = new List<double[]>();
            public List<double[]> Baixo = new List<double[]>();
        }

        private readonly float[] escuro;
        private readonly int W, H;
        private readonly double[] integral;   // soma acumulada, pra média de área em tempo constante

        /// <summary>
        /// escuro is read row-major as y*w+x, so it must hold at least w*h values, each 0..1.
        /// </summary>
        public HalftoneGen(float[] escuro, int w, int h)
        {
            this.escuro = escuro;
            W = w;
            H = h;
            // +1 em cada eixo pra não precisar garantir chão antes de subtrair.
            integral = new double[(w + 1) * (h + 1)];
            // Row 0 and column 0 of integral stay zero, so cell (x+1, y+1) holds the sum of every
            // pixel up to x and y inclusive.
            for (int y = 0; y < h; y++)
            {
                double linha = 0.0;
                for (int x = 0; x < w; x++)
                {
                    linha += escuro[y * w + x];
                    // The running sum of this row plus the cell above gives the whole rectangle
                    // from the origin.
                    integral[(y + 1) * (w + 1) + x + 1] = integral[y * (w + 1) + x + 1] + linha;
                }
            }
        }

        /// <summary>
        /// Média do escurecimento num quadrado de lado <paramref name="r"/>*2
        /// centrado em (cx, cy): 0 = tudo branco, 1 = tudo preto. Divide pela
        /// área inteira do quadrado: o que cai fora da imagem conta como branco.
        /// </summary>
        public double Media(double cx, double cy, double r)
        {
            // Bounds widen to whole pixels and are clipped to the image. With cx=cy=10 and r=2,
            // the box is pixels 8..11 on each axis: 16 pixels over an area of 16.
            int x0 = (int)Math.Max(0, Math.Floor(cx - r));
            int y0 = (int)Math.Max(0, Math.Floor(cy - r));
            int x1 = (int)Math.Min(W, Math.Ceiling(cx + r));
            int y1 = (int)Math.Min(H, Math.Ceiling(cy + r));
            // A square lying entirely outside the image reads as white.
            if (x1 <= x0 || y1 <= y0)
                return 0.0;
            // Four-corner lookup, so any rectangle sum takes constant time.
            double soma = integral[y1 * (W + 1) + x1] - integral[y0 * (W + 1) + x1]
                        - integral[y1 * (W + 1) + x0] + integral[y0 * (W + 1) + x0];
            return soma / (4.0 * r * r);
        }

        /// <summary>Os pontos da malha girada (círculo usa diâmetro, as demais formas o lado).</summary>
        public List<Ponto> Pontos(Forma forma, double celula, double angulo,
                                  double minimo, double maximo,
                                  double contraste = 1.0, double brilho = 0.0)
        {
            var outPontos = new List<Ponto>();
            double a = angulo * Math.PI / 180.0;
            double cos = Math.Cos(a), sen = Math.Sin(a);
            double diagonal = Math.Sqrt((double)W * W + (double)H * H);
            double cx0 = W / 2.0, cy0 = H / 2.0;
            // Half the diagonal in cells, plus one, reaches every corner at any angle. A 300x400
            // image with celula 10 gives 26 steps each side, so 53x53 nodes.
            int passos = (int)Math.Ceiling(diagonal / celula / 2.0) + 1;
            double teto = celula * Math.Min(1.0, maximo);

            for (int j = -passos; j <= passos; j++)
            for (int i = -passos; i <= passos; i++)
            {
                // ponto da malha, sem rotação, relativo ao centro
                double dx0 = i * celula, dy0 = j * celula;
                // rotação
                double x = cx0 + dx0 * cos - dy0 * sen;
                double y = cy0 + dx0 * sen + dy0 * cos;
                // One cell of margin keeps marks whose centre is just off the image but whose cell
                // still overlaps it.
                if (x < -celula || y < -celula || x > W + celula || y > H + celula)
                    continue; // fora da imagem, nao conta

                double escuroMedio = AplicarContraste(Media(x, y, celula / 2.0), contraste, brilho);
                // Near-white cells produce no mark.
                if (escuroMedio <= 0.001)
                    continue;
                // o tamanho escala com a RAIZ do escurecimento: o que manda na
                // percepcao de tom e a area do ponto, nao o diametro ou o lado.
                double tam = forma == Forma.Circulo
                    ? 2.0 * celula * Math.Sqrt(escuroMedio / Math.PI)
                    : celula * Math.Sqrt(escuroMedio);
                // Full black with celula 10 gives a circle of about 11.3, wider than the cell, so
                // teto caps it. A square at darkness 0.25 gets side 5.
                tam = Math.Min(tam, teto);
                if (tam < minimo)
                    continue;
                outPontos.Add(new Ponto { X = x, Y = y, Tam = tam });
            }

            return outPontos;
        }

        /// <summary>Aplica contraste e brilho numa média de escurecimento, mantendo 0..1.</summary>
        private static double AplicarContraste(double d, double contraste, double brilho)
        {
            // Contrast pivots around 0.5, and a positive brilho lightens: d 0.7 with contraste 2
            // and brilho 0.1 gives 0.8.
            d = (d - 0.5) * contraste + 0.5 - brilho;
            return Math.Max(0.0, Math.Min(1.0, d));
        }

        /// <summary>
        /// Faixas paralelas da malha girada, com a grossura acompanhando o
        /// escurecimento. Onde a grossura fica abaixo do mínimo, a faixa se parte.
        /// </summary>
        public List<Faixa> Linhas(double celula, double angulo, double minimo,
                                  double maximo, double contraste = 1.0, double brilho = 0.0)
        {
            var outLinhas = new List<Faixa>();
            double angRad = angulo * Math.PI / 180.0;
            double cos = Math.Cos(angRad), sen = Math.Sin(angRad);
            double diagonal = Math.Sqrt((double)W * W + (double)H * H);
            double cx0 = W / 2.0, cy0 = H / 2.0;
            int passos = (int)Math.Ceiling(diagonal / celula / 2.0) + 1;

            // passo ao longo da faixa: meia celula, nunca menos de um pixel
            double grosseza = Math.Max(1.0, celula / 2.0);

            for (int j = -passos; j <= passos; j++)
            {
                Faixa faixa = null;
                // Samples run along the strip every grosseza pixels, over the same span the grid
                // uses across strips.
                for (double t = -passos * celula; t <= passos * celula; t += grosseza)
                {
                    double dx0 = t;
                    double dy0 = j * celula;
                    double x = cx0 + dx0 * cos - dy0 * sen;
                    double y = cy0 + dx0 * sen + dy0 * cos;
                    // fora da imagem a grossura e zero
                    double espessura = (x < 0 || y < 0 || x > W || y > H)
                        ? 0.0
                        : Math.Min(celula * maximo, celula * AplicarContraste(Media(x, y, celula / 2.0), contraste, brilho));
                    // Thickness is linear in darkness here, unlike the square-root sizing in
                    // Pontos. A sample below minimo, or of no thickness, ends the current piece.
                    if (espessura <= 0 || espessura < minimo)
                    {
                        // faixa que sumiu (branco demais) quebra o retalho em dois
                        if (faixa != null && faixa.Cima.Count > 1)
                            outLinhas.Add(faixa);
                        faixa = null;
                    }
                    else
                    {
                        if (faixa == null)
                            faixa = new Faixa();
                        // metade da grossura pra cada lado, na normal da faixa
                        double normX = -sen, normY = cos;
                        // (-sen, cos) is perpendicular to the strip direction (cos, sen), so the
                        // two edges sit delta to either side of the centre line.
                        double delta = espessura / 2.0;
                        faixa.Cima.Add(new[] { x + normX * delta, y + normY * delta });
                        faixa.Baixo.Add(new[] { x - normX * delta, y - normY * delta });
                    }
                }
                // A piece with a single sample has no length and is dropped, both here and at a
                // break.
                if (faixa != null && faixa.Cima.Count > 1)
                    outLinhas.Add(faixa);
            }

            return outLinhas;
        }
    }
}
