/*
 * Checks QrGen against QRCoder as a reference. The contour polygons must reproduce QRCoder's dark
 * modules, the symbol size follows the version, error correction rises as far as the version
 * allows, and oversized text throws. Qrcoder maps Nivel to ECCLevel by member name, so both enums
 * must share names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriveVo;
using QRCoder;
using Xunit;

namespace BriveVo.Tests
{
    public class QrGenTests
    {
        private const string Link = "https://www.exemplo.com.br/produtos/camiseta-azul?cor=azul&tam=G";
        private const string Curto = "https://exemplo.com";   // versão 2: em L já cabe Q, H não

        private static QRCodeData Qrcoder(string texto, QrGen.Nivel nivel)
        {
            return QRCodeGenerator.GenerateQrCode(texto, (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), nivel.ToString()));
        }

        [Fact]
        public void ContornosEmParImparDaoOsModulosEscurosDoQrcoder()
        {
            QrGen q = QrGen.Gerar(Link, QrGen.Nivel.M);
            List<List<int[]>> polis = q.Contornos().ToList();
            // Cada lado é horizontal ou vertical, sem lado nulo (primeiro ponto não repetido).
            foreach (var p in polis)
                for (int i = 0; i < p.Count; i++)
                {
                    int[] a = p[i], b = p[(i + 1) % p.Count];
                    Assert.True((a[0] == b[0]) != (a[1] == b[1]));
                }
            // QRCoder's matrix carries a four-module quiet zone on each side, hence Tamanho + 8
            // and the +4 offsets.
            var m = Qrcoder(Link, q.Correcao).ModuleMatrix;
            Assert.Equal(q.Tamanho + 8, m.Count);
            for (int y = 0; y < q.Tamanho; y++)
                for (int x = 0; x < q.Tamanho; x++)
                {
                    // Raio do centro do módulo para a direita: conta os lados verticais cruzados.
                    double cx = x + 0.5, cy = y + 0.5;
                    // A ray from each module centre counts the vertical edges strictly to its
                    // right that span cy. Half-integer centres never hit integer vertices, and an
                    // odd count means dark under even-odd fill.
                    int cruza = polis.Sum(p => p.Where((a, i) =>
                    {
                        int[] b = p[(i + 1) % p.Count];
                        return a[0] == b[0] && a[0] > cx && Math.Min(a[1], b[1]) < cy && Math.Max(a[1], b[1]) > cy;
                    }).Count());
                    Assert.Equal(m[y + 4][x + 4], cruza % 2 == 1);
                }
        }

        [Fact]
        public void TamanhoCresceComOTexto()
        {
            // A 21-module symbol is version 1, since 17 + 4·1 = 21.
            int curto = QrGen.Gerar("oi", QrGen.Nivel.L).Tamanho;
            Assert.Equal(21, curto);
            Assert.True(QrGen.Gerar(Link + Link, QrGen.Nivel.L).Tamanho > curto);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(2)]
        [InlineData(3)]
        public void CorrecaoSobeAteOMaisAltoQueCabeNoMesmoTamanho(int indice)
        {
            // The comparisons and the +1 rely on Nivel being ordered from weakest to strongest.
            // The chosen level keeps the version of the requested one, and the next level up would
            // need a larger version.
            var nivel = (QrGen.Nivel)indice;   // como o combo da ferramenta
            QrGen q = QrGen.Gerar(Curto, nivel);
            Assert.True(q.Correcao >= nivel);
            int versao = Qrcoder(Curto, nivel).Version;
            Assert.Equal(versao, Qrcoder(Curto, q.Correcao).Version);
            Assert.Equal(17 + 4 * versao, q.Tamanho);
            if (q.Correcao < QrGen.Nivel.H) Assert.True(Qrcoder(Curto, q.Correcao + 1).Version > versao);
        }

        [Fact]
        public void TextoGrandeDemaisDaArgumentException()
        {
            // Cabe em L mas não nos níveis acima: sai em L, sem estourar.
            Assert.Equal(QrGen.Nivel.L, QrGen.Gerar(new string('a', 2900), QrGen.Nivel.L).Correcao);
            // Text beyond the capacity of L throws ArgumentException.
            Assert.Throws<ArgumentException>(() => QrGen.Gerar(new string('a', 3000), QrGen.Nivel.L));
        }
    }
}
