/*
 * Adjusts and enlarges RGBA images held as flat byte arrays, four bytes per pixel, row by row.
 * Aplicar works on a copy of the input and runs three optional stages in order: a median denoise,
 * then a per-pixel colour pass (saturation, then contrast and brightness), then an unsharp mask.
 * Ampliar is separate and resizes the image using the bicubic weights from Pesos. The
 * neighbourhood filters run rows in parallel, reading only from their source array and writing to
 * a separate result. Every filter writes its bytes through Sat.
 */
using System;
using System.Threading.Tasks;

namespace BriveVo
{
    // Ajustes de imagem em RGBA. O brilho, o contraste e a saturação ficam em -100..100 e a
    // nitidez, em 0..100. Tudo opera sobre bytes.
    public static class ImagemAjustes
    {
        // Aplica os ajustes em cópia: ruído, depois cor, depois nitidez.
        public static byte[] Aplicar(byte[] rgba, int w, int h, double brilho, double contraste,
                                     double saturacao, double nitidez, double ruido)
        {
            // Cloned so the caller always gets a separate array, even when no stage runs, and so
            // the colour loop below can write in place.
            byte[] s = (byte[])rgba.Clone();
            if (ruido > 0) s = Mediana(s, w, h, ruido);
            if (brilho != 0 || contraste != 0 || saturacao != 0)
            {
                double bias = brilho / 100.0 * 64; // -100..100 desloca a luminância em ±64
                // Example: contrast -100 gives f = 0, so every channel becomes 128 + bias; 0 gives
                // 1 and 100 gives 4.
                double f = Math.Pow((contraste + 100) / 100.0, 2); // contraste avança mais e mais até 100
                double sat = (saturacao + 100) / 100.0; // -100 cinza, 0 original, 100 dobrada
                // Only the first three bytes of each pixel change; alpha at i * 4 + 3 keeps its
                // value.
                for (int i = 0; i < w * h; i++)
                {
                    double r = s[i * 4], g = s[i * 4 + 1], b = s[i * 4 + 2];
                    // Uses the BT.601 luma weights. Saturation scales each channel's distance from
                    // this luminance, so sat 0 turns the pixel grey.
                    double lum = 0.299 * r + 0.587 * g + 0.114 * b;
                    r = lum + (r - lum) * sat;
                    g = lum + (g - lum) * sat;
                    b = lum + (b - lum) * sat;
                    // Contrast stretches the channels around mid-grey 128 after saturation.
                    // Example: with f = 4 and bias 32, a channel of 140 becomes 12 * 4 + 128 + 32
                    // = 208.
                    r = (r - 128.0) * f + 128.0 + bias;
                    g = (g - 128.0) * f + 128.0 + bias;
                    b = (b - 128.0) * f + 128.0 + bias;
                    s[i * 4]     = Sat(r);
                    s[i * 4 + 1] = Sat(g);
                    s[i * 4 + 2] = Sat(b);
                }
            }
            // Maps sharpness 0..100 to a strength of 0..1.5, so 50 gives 0.75.
            if (nitidez > 0) s = Nitidez(s, w, h, nitidez / 100.0 * 1.5);
            return s;
        }

        /// <summary>
        /// Rounds with Math.Round's default, which sends halves to even (2.5 gives 2), then clamps
        /// to 0..255 before the cast, so out-of-range values saturate instead of wrapping.
        /// </summary>
        static byte Sat(double v) { return (byte)Math.Max(0, Math.Min(255, Math.Round(v))); }

        // Máscara de nitidez: acrescenta ao pixel a diferença para o desfoque. As pontas não variam.
        static byte[] Nitidez(byte[] s, int w, int h, double qtd)
        {
            // Cloned so the border pixels and the alpha channel keep their source values; only
            // interior RGB bytes are rewritten.
            byte[] r = (byte[])s.Clone();
            Parallel.For(1, h - 1, y =>
            {
                for (int x = 1; x < w - 1; x++)
                    for (int c = 0; c < 3; c++)
                    {
                        int i = (y * w + x) * 4 + c;
                        // A 3x3 blur weighted 4 at the centre, 2 on the edges and 1 at the
                        // corners, summing to 16. Example: a centre of 200 with all neighbours at
                        // 100 gives media 125, and with qtd 1.5 the result 200 + 75 * 1.5 = 312.5
                        // clamps to 255.
                        double media = (s[i] * 4.0 + s[i - 4] * 2 + s[i + 4] * 2 + s[i - w * 4] * 2
                            + s[i + w * 4] * 2 + s[i - w * 4 - 4] + s[i - w * 4 + 4] + s[i + w * 4 - 4]
                            + s[i + w * 4 + 4]) / 16.0;
                        r[i] = Sat(s[i] + (s[i] - media) * qtd);
                    }
            });
            return r;
        }

        // Mediana do vizinho, misturada na proporção do ruído: 100 troca o pixel pela mediana.
        static byte[] Mediana(byte[] s, int w, int h, double forca)
        {
            byte[] r = (byte[])s.Clone();
            // A strength of 50 blends half the original with half the median; anything above 100
            // caps at full replacement.
            double f = Math.Min(1, forca / 100.0);
            Parallel.For(1, h - 1, y =>
            {
                // Allocated once per row call, so rows running in parallel never share a buffer.
                int[] v = new int[9];
                for (int x = 1; x < w - 1; x++)
                    for (int c = 0; c < 3; c++)
                    {
                        int n = 0;
                        for (int dy = -1; dy <= 1; dy++)
                            for (int dx = -1; dx <= 1; dx++) v[n++] = s[((y + dy) * w + x + dx) * 4 + c];
                        // After the nine neighbourhood values are sorted, v[4] is their median.
                        Array.Sort(v);
                        int i = (y * w + x) * 4 + c;
                        r[i] = Sat(s[i] * (1 - f) + v[4] * f);
                    }
            });
            return r;
        }

        // Reamostragem bicúbica (a=-0,5), repetindo a borda.
        public static byte[] Ampliar(byte[] s, int w, int h, double fator, out int nw, out int nh)
        {
            // The output size is rounded to the nearest integer and never falls below 1.
            nw = Math.Max(1, (int)Math.Round(w * fator));
            nh = Math.Max(1, (int)Math.Round(h * fator));
            byte[] r = new byte[nw * nh * 4];
            int W2 = nw;
            Parallel.For(0, nh, y =>
            {
                // Maps the centre of output row y back into source coordinates. With fator 2, y 0
                // gives -0.25, so y0 is -1 and the weight offset t is 0.75.
                double yo = (y + 0.5) / fator - 0.5;
                int y0 = (int)Math.Floor(yo);
                double[] wy = Pesos(yo - y0);
                for (int x = 0; x < W2; x++)
                {
                    double xo = (x + 0.5) / fator - 0.5;
                    int x0 = (int)Math.Floor(xo);
                    double[] wx = Pesos(xo - x0);
                    // All four channels, alpha included, are resampled.
                    for (int c = 0; c < 4; c++)
                    {
                        double soma = 0;
                        for (int j = 0; j < 4; j++)
                        {
                            // Rows outside the image are clamped to the nearest edge, which
                            // repeats the border; columns are handled the same way below.
                            int yy = Math.Max(0, Math.Min(h - 1, y0 - 1 + j));
                            for (int i = 0; i < 4; i++)
                            {
                                int xx = Math.Max(0, Math.Min(w - 1, x0 - 1 + i));
                                soma += s[(yy * w + xx) * 4 + c] * wx[i] * wy[j];
                            }
                        }
                        r[(y * W2 + x) * 4 + c] = Sat(soma);
                    }
                }
            });
            return r;
        }

        /// <summary>
        /// Cubic convolution weights for the four taps at offsets -1..2 around the floor sample.
        /// They sum to 1 for any t: t 0 gives {0, 1, 0, 0} and t 0.5 gives {-0.0625, 0.5625,
        /// 0.5625, -0.0625}. The negative taps can push a sum outside 0..255, which Sat clamps.
        /// </summary>
        static double[] Pesos(double t)
        {
            double t2 = t * t, t3 = t2 * t;
            return new[] { -0.5 * t3 + t2 - 0.5 * t, 1.5 * t3 - 2.5 * t2 + 1,
                           -1.5 * t3 + 2 * t2 + 0.5 * t, 0.5 * t3 - 0.5 * t2 };
        }
    }
}
