using System;
using System.IO;
using System.Text;

namespace BriveVo
{
    /// <summary>
    /// Desenho de arquivos SVG numa camada do programa de desenho vetorial.
    /// </summary>
    internal static partial class Cdr
    {
        /// <summary>
        /// Lê o SVG, escala o desenho para que o maior lado tenha o tamanho pedido e desenha as formas na camada,
        /// com o Y invertido (subindo de baixo para cima). Devolve o resultado de DesenharFormas, ou null se o SVG estiver vazio.
        /// </summary>
        public static object DesenharSvg(object lyr, string arq, double tamanho)
        {
            var e = Svg.Ler(File.ReadAllText(arq, Encoding.UTF8));
            if (e.Vazio)
                return null;
            // k makes the larger side of the extent equal tamanho and keeps the proportions; a 200
            // by 100 extent with tamanho 50 gives k = 0.25, so 50 by 25.
            double k = tamanho / Math.Max(e.X1 - e.X0, e.Y1 - e.Y0), x0 = e.X0, y1 = e.Y1;
            Func<double, double, double[]> aponta = (x, y) =>
                new double[] { (x - x0) * k, (y1 - y) * k };
            return DesenharFormas(lyr, e.Formas, aponta, null, 0, k);
        }

        /// <summary>
        /// Mesma leitura, mas sem escala: desenha nas unidades do próprio SVG, com o Y subindo de baixo para cima.
        /// </summary>
        public static object DesenharSvgNativo(object lyr, string arq)
        {
            var e = Svg.Arquivo(arq);
            if (e.Vazio)
                return null;
            double x0 = e.X0, y1 = e.Y1;
            Func<double, double, double[]> aponta = (x, y) =>
                new double[] { x - x0, y1 - y };
            // Scale 1 is passed because the points stay in SVG units.
            return DesenharFormas(lyr, e.Formas, aponta, null, 0, 1);
        }
    }
}
