using System;
using System.Collections.Generic;
using QRCoder;
using QRCoder.Exceptions;

namespace BriveVo
{
    /// <summary>
    /// QR Code em cima do QRCoder, entregue como contornos na grade de módulos:
    /// quem desenha só liga os pontos e preenche em par/ímpar.
    /// </summary>
    internal sealed class QrGen
    {
        /// <summary>Na ordem do combo: 7%, 15%, 25%, 30%.</summary>
        public enum Nivel { L, M, Q, H }

        private static readonly QRCodeGenerator.ECCLevel[] Ecc =
            { QRCodeGenerator.ECCLevel.L, QRCodeGenerator.ECCLevel.M, QRCodeGenerator.ECCLevel.Q, QRCodeGenerator.ECCLevel.H };

        private readonly bool[,] escuro;   // [x, y], sem a zona de silêncio

        /// <summary>Módulos por lado, sem a zona de silêncio.</summary>
        public int Tamanho { get; }

        /// <summary>O nível usado de fato: nunca abaixo do pedido.</summary>
        public Nivel Correcao { get; }

        private QrGen(QRCodeData d, Nivel nivel)
        {
            Correcao = nivel;
            Tamanho = 17 + 4 * d.Version;
            // O ModuleMatrix traz a zona de silêncio (4 módulos) em volta; fica de fora.
            int b = (d.ModuleMatrix.Count - Tamanho) / 2;
            escuro = new bool[Tamanho, Tamanho];
            for (int y = 0; y < Tamanho; y++)
                for (int x = 0; x < Tamanho; x++)
                    escuro[x, y] = d.ModuleMatrix[y + b][x + b];
        }

        /// <summary>
        /// Texto que não cabe em nenhuma versão dá ArgumentException. Se um nível
        /// acima do pedido couber no mesmo tamanho, sai com o mais alto desses.
        /// </summary>
        public static QrGen Gerar(string texto, Nivel nivel)
        {
            using (QRCodeData d = Criar(texto, nivel))
            {
                for (Nivel n = Nivel.H; n > nivel; n--)
                {
                    try
                    {
                        using (QRCodeData a = Criar(texto, n))
                            if (a.Version == d.Version) return new QrGen(a, n);
                    }
                    catch (ArgumentException) { }   // nesse nível nem cabe
                }
                return new QrGen(d, nivel);
            }
        }

        private static QRCodeData Criar(string texto, Nivel nivel)
        {
            try { return QRCodeGenerator.GenerateQrCode(texto, Ecc[(int)nivel]); }
            catch (DataTooLongException e) { throw new ArgumentException(e.Message, "texto", e); }
        }

        private bool Escuro(int x, int y)
        {
            return x >= 0 && y >= 0 && x < Tamanho && y < Tamanho && escuro[x, y];
        }

        /// <summary>
        /// Contornos fechados dos módulos escuros, vértices {x, y} em módulos
        /// (y para baixo, do canto de cima à esquerda), externos e furos juntos,
        /// só as quinas, sem repetir o primeiro ponto.
        /// </summary>
        public IEnumerable<List<int[]>> Contornos()
        {
            // Arestas de borda orientadas com o escuro à direita (horário na tela):
            // sai[v] = direções que partem do vértice v (0 dir, 1 baixo, 2 esq, 3 cima).
            int[] dx = { 1, 0, -1, 0 }, dy = { 0, 1, 0, -1 };
            int w = Tamanho + 1;
            var sai = new List<int>[w * w];
            Action<int, int, int> aresta = (x, y, dir) => (sai[y * w + x] ?? (sai[y * w + x] = new List<int>())).Add(dir);
            for (int y = 0; y < Tamanho; y++)
                for (int x = 0; x < Tamanho; x++)
                {
                    if (!escuro[x, y]) continue;
                    if (!Escuro(x, y - 1)) aresta(x, y, 0);
                    if (!Escuro(x + 1, y)) aresta(x + 1, y, 1);
                    if (!Escuro(x, y + 1)) aresta(x + 1, y + 1, 2);
                    if (!Escuro(x - 1, y)) aresta(x, y + 1, 3);
                }

            for (int v0 = 0; v0 < sai.Length; v0++)
                while (sai[v0] != null && sai[v0].Count > 0)
                {
                    var poli = new List<int[]>();
                    // v0 é o primeiro vértice (linha a linha) com aresta sobrando, logo
                    // uma quina do contorno: começa nele sem repetir ponto.
                    int v = v0, d = -1;
                    do
                    {
                        // Quina em diagonal tem duas saídas: vira à direita, colado no
                        // mesmo módulo, e os dois contornos só se tocam no vértice.
                        List<int> l = sai[v];
                        int e = d >= 0 && l.Contains((d + 1) & 3) ? (d + 1) & 3 : l[0];
                        l.Remove(e);
                        if (e != d) poli.Add(new[] { v % w, v / w });
                        d = e;
                        v += dy[e] * w + dx[e];
                    } while (v != v0);
                    yield return poli;
                }
        }
    }
}
