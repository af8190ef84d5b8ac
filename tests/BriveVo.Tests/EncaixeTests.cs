/*
 * Runs the Encaixe chain (Montar, Preparar, Rodar) and Sobras.Preencher on polygons built by hand.
 * Obj turns a flat coordinate list into an Objeto with a single Folha, and Pecas groups the
 * objects into pieces and prepares each one. Each test then calls Rodar or Preencher and checks
 * the result: which sheets come back, which pieces are listed in Fora, the measured sizes, the
 * placement distances, or the warning thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace BriveVo.Tests {
    // A cadeia da Impressão sem CorelDRAW: Montar, Preparar e Rodar, com o motor de stubs/rastro_nest.
    public class EncaixeTests {
        /// <summary>
        /// The list s holds x,y pairs. The Geo.Caixa result is read as min x, min y, max x, max y,
        /// so W and H are its extents. Papel "c" sets NCorte, "a" sets NArte, and any other value
        /// sets neither.
        /// </summary>
        static Objeto Obj(int i, string papel, params double[] s) {
            var c = Geo.Caixa(s);
            var o = new Objeto { I = i, X0 = c[0], Y0 = c[1], W = c[2] - c[0], H = c[3] - c[1], NCorte = papel == "c" ? 1 : 0, NArte = papel == "a" ? 1 : 0 };
            o.Folhas.Add(new Folha { Obj = i, Papel = papel, Subs = { s } });
            return o;
        }

        /// <summary>
        /// Montar decides the grouping: object 1 lies inside object 0 in the first test and ends up
        /// in the same piece. Every piece is prepared with SangriaPorBaixo before any test calls
        /// Rodar.
        /// </summary>
        static List<Peca> Pecas(Opcoes o, params Objeto[] objs) {
            var P = Encaixe.Montar(objs.ToList());
            foreach (var p in P) Encaixe.Preparar(p, o.SangriaPorBaixo);
            return P;
        }

        [Theory]
        [InlineData(100, 60, true)]    // cartela deitada
        [InlineData(60, 100, true)]    // cartela em pé: gira 90 e troca os eixos
        [InlineData(100, 0, false)]    // rolo: sem limite de comprimento
        public void RodarColocaCadaUnidadeNaCartelaSemEncostar(double w, double h, bool transborda) {
            var o = new Opcoes { W = w, H = h, Mg = 2, Sp = 2, Giro = 2, SangriaPorBaixo = false };
            var P = Pecas(o,
                Obj(0, "c", 0, 0, 40, 0, 40, 30, 0, 30),                     // corte
                Obj(1, "a", 10, 10, 30, 10, 20, 25),                         // arte dentro dele
                Obj(2, "a", 100, 0, 125, 0, 125, 10, 110, 10, 110, 20, 100, 20),
                Obj(3, "a", 200, 0, 230, 0, 200, 15),
                Obj(4, "a", 300, 0, 600, 0, 600, 300, 300, 300));           // maior que a cartela
            // The piece order from Montar is not fixed by the test, so the joined object lists are
            // sorted before they are compared.
            Assert.Equal(new[] { "0,1", "2", "3", "4" }, P.Select(p => string.Join(",", p.Objs)).OrderBy(s => s));
            // This is the 300×300 square, which is larger than the sheet in every row.
            int grande = P.FindIndex(p => p.Objs[0] == 4);
            // Quantities are assigned by piece index after Montar, giving 13 units in total. Which
            // piece gets 4 follows the list order.
            var qtd = new[] { 4, 1, 3, 5 };
            for (int i = 0; i < P.Count; i++) P[i].Qtd = qtd[i];

            var r = Encaixe.Rodar(P, o, 1, CancellationToken.None, null);

            // Fora holds piece indices, and only the oversize piece may be in it.
            Assert.Equal(new[] { grande }, r.Fora);
            Assert.Equal(transborda, r.Cartelas.Count > 1);
            var itens = r.Cartelas.SelectMany(c => c.Itens).ToList();
            // Each placed piece must appear exactly its Qtd times across all sheets, and the
            // oversize piece must not appear at all.
            for (int i = 0; i < P.Count; i++) Assert.Equal(i == grande ? 0 : P[i].Qtd, itens.Count(it => it.Pi == i));
            // Encaixe.Folga gives a small allowance on the far edges. When Rolo is set there is no
            // y bound.
            double xMax = o.W - o.Mg + Encaixe.Folga, yMax = o.Rolo ? double.MaxValue : o.H - o.Mg + Encaixe.Folga;
            foreach (var c in r.Cartelas) {
                // Each item's Pegada is moved by its rotation and position into sheet coordinates
                // before the bounds and distances are checked.
                var f = c.Itens.Select(it => Geo.Transformar(P[it.Pi].Pegada, it.Rot, it.X, it.Y)).ToList();
                foreach (var b in f.Select(Geo.Caixa))
                    Assert.True(b[0] >= o.Mg - 1e-6 && b[1] >= o.Mg - 1e-6 && b[2] <= xMax && b[3] <= yMax, string.Join(" ", b));
                // Each pair on the same sheet must be at least Sp apart, as measured by
                // Geo.Distancia.
                for (int i = 0; i < f.Count; i++)
                    for (int j = i + 1; j < f.Count; j++) Assert.True(Geo.Distancia(f[i], f[j]) >= o.Sp, i + "-" + j);
            }
        }

        [Fact]
        public void LayoutMedeCartelaEAproveitamentoPelaPecaColocada() {
            var o = new Opcoes { W = 100, H = 50, Mg = 1, Giro = 0 };
            var P = Pecas(o, Obj(0, "c", 0, 0, 10, 0, 10, 20, 0, 20));
            var r = Encaixe.Rodar(P, o, 1, CancellationToken.None, null);
            var c = Assert.Single(r.Cartelas);
            // For the 10×20 piece with Mg 1, Rw and Rh are 12 and 22, which is the piece plus Mg
            // on each side. Pw and Ph are expected to be 24 and 108.
            Assert.Equal(new[] { 12.0, 22, 24, 2 * (22 + 12) + 40 }, new[] { c.Rw, c.Rh, c.Pw, c.Ph }.Select(v => Math.Round(v, 6)));
            // Util is the piece area as a percentage of Rw×Rh: 200·100/264 ≈ 75.7576.
            Assert.Equal(200 * 100.0 / (12 * 22), r.Util, 6);
        }

        [Fact]
        public void PararListaComoForaAsUnidadesQueNaoForamEncaixadas() {
            var o = new Opcoes { W = 100, H = 60, Mg = 1, Giro = 0 };
            var P = Pecas(o, Obj(0, "c", 0, 0, 20, 0, 20, 20, 0, 20), Obj(1, "c", 100, 0, 110, 0, 110, 10, 100, 10));
            using (var parar = new CancellationTokenSource()) {
                // Fora lists every piece that was not nested, not just oversize ones, so both
                // indices appear.
                parar.Cancel();   // PARAR antes de a primeira cartela voltar
                var r = Encaixe.Rodar(P, o, 1, parar.Token, null);
                Assert.Empty(r.Cartelas);
                Assert.Equal(new[] { 0, 1 }, r.Fora);
            }
        }

        [Fact]
        public void SobrasNaoPoeOLogoMaisPertoQueOEspacoDeUmObstaculoNaDiagonal() {
            // Logo redondo de raio 40; o obstáculo fica a 41,5 do primeiro lugar da busca, a 22,5°,
            // onde a distância de chanfro mais erra para cima.
            var logo = Enumerable.Range(0, 64).SelectMany(i => new[] { 40 * Math.Cos(i * Math.PI / 32), 40 * Math.Sin(i * Math.PI / 32) }).ToArray();
            double ox = 40 + 41.5 * Math.Cos(Math.PI / 8), oy = 40 + 41.5 * Math.Sin(Math.PI / 8);
            var obst = new[] { ox - 0.5, oy - 0.5, ox + 0.5, oy - 0.5, ox + 0.5, oy + 0.5, ox - 0.5, oy + 0.5 };
            // Preencher must return exactly one placement for the single logo.
            var c = Sobras.Preencher(200, 200, 0, new List<double[]> { obst }, new List<double[]> { logo }, 3, false, false, out _).Single();
            // The obstacle is 41.5 from the first spot at (40,40), which is below 42.5, so that
            // spot must be rejected.
            Assert.True(Math.Sqrt((c.X - ox) * (c.X - ox) + (c.Y - oy) * (c.Y - oy)) >= 42.5);
        }

        [Theory]
        [InlineData(30, false, "margens")]
        [InlineData(2, true, "Nenhuma peça")]
        public void RodarAvisaQuandoNadaCabe(double mg, bool soGrande, string aviso) {
            // With Mg 30 on a 60-high sheet no height is left, so row one expects a warning about
            // the margins. Row two has only the oversize piece and expects "Nenhuma peça".
            var o = new Opcoes { W = 100, H = 60, Mg = mg };
            var objs = new List<Objeto> { Obj(0, "a", 0, 0, 300, 0, 300, 300, 0, 300) };
            if (!soGrande) objs.Add(Obj(1, "a", 400, 0, 410, 0, 410, 10));
            var P = Pecas(o, objs.ToArray());
            var e = Assert.Throws<AvisoException>(() => Encaixe.Rodar(P, o, 1, CancellationToken.None, null));
            Assert.Contains(aviso, e.Message);
        }
    }
}
