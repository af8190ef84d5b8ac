/*
 * Exercises the geometric fitting code: thin-plate spline warps built from point pairs, matching
 * of reference outlines against mockup outlines, undo in the replicate tool, and a number parser.
 * Ret builds rectangles, Mover scales, rotates, translates and optionally mirrors point lists, and
 * Perto compares arrays element by element within a tolerance. Point lists are flat arrays of x, y
 * pairs throughout. Private members of ReplicaFit and CustoFit are reached by reflection by name,
 * so renaming them breaks these tests only when they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace BriveVo.Tests
{
    public class FitTests
    {
        /// <summary>
        /// Corners go (x0,y0), (x1,y0), (x1,y1), (x0,y1), which is counter-clockwise with y up;
        /// Ret(0,0,10,10) gives 0,0,10,0,10,10,0,10.
        /// </summary>
        static double[] Ret(double x0, double y0, double x1, double y1) { return new[] { x0, y0, x1, y0, x1, y1, x0, y1 }; }

        // L de braços 3 e 2 (sem simetria), escalado por 10
        static readonly double[] L = { 0, 0, 30, 0, 30, 10, 10, 10, 10, 20, 0, 20 };

        // escala, gira (graus) e desloca; espelho vira x antes
        static double[] Mover(double[] p, double esc, double ang, double tx, double ty, bool espelho = false)
        {
            // The scale is folded into cos and sin, so each point becomes (c·x − s·y + tx, s·x +
            // c·y + ty); with scale 2 and 90 degrees, (2,2) becomes (−4+tx, 4+ty).
            double c = Math.Cos(ang * Math.PI / 180) * esc, s = Math.Sin(ang * Math.PI / 180) * esc;
            var r = new double[p.Length];
            for (int i = 0; i < p.Length; i += 2)
            {
                // Negating x before rotating mirrors across the source's own vertical axis, and
                // the translation is added afterwards.
                double x = espelho ? -p[i] : p[i], y = p[i + 1];
                r[i] = c * x - s * y + tx; r[i + 1] = s * x + c * y + ty;
            }
            return r;
        }

        /// <summary>
        /// Turns the out-parameter Map into a two-element array so Perto can compare it.
        /// </summary>
        static double[] Map(Deforma.Tps t, double x, double y) { double u, v; t.Map(x, y, out u, out v); return new[] { u, v }; }

        static void Perto(double[] esperado, double[] real, double tol)
        {
            Assert.Equal(esperado.Length, real.Length);
            // The message names the index and both values, so a failing element is easy to find.
            for (int i = 0; i < real.Length; i++) Assert.True(Math.Abs(esperado[i] - real[i]) <= tol, "[" + i + "] " + real[i] + " ≠ " + esperado[i]);
        }

        [Fact]
        public void Replica_leva_o_contorno_da_origem_ao_destino_em_dobro()
        {
            // Two touching 10×10 squares are merged with tolerance 3.0 into one source outline;
            // each destination square is doubled and moved by (100,50).
            var o = new List<double[]> { Ret(0, 0, 10, 10), Ret(10, 0, 20, 10) };
            var d = o.Select(p => Mover(p, 2, 0, 100, 50)).ToList();
            var t = Deforma.Conjunto(MiniPlate.Uniao(o, 3.0), MiniPlate.Uniao(d, 3.0), 200, 10, false);
            // (15,5) doubled and shifted is (130,60); the tolerance is loose because the warp is
            // fitted, not exact.
            Perto(new double[] { 130, 60 }, Map(t, 15, 5), 0.2);
            // The first four values are the linear part (pure doubling here) and the last two are
            // the image of the box centre (5,5): 2·5+100 = 110 and 2·5+50 = 60.
            Perto(new double[] { 2, 0, 0, 2, 110, 60 }, t.AfimLocal(2, 2, 8, 8), 0.05);
        }

        // Molde do CorelDRAW com o fundo que Limpar devolve, e o documento onde AcharShape o procura.
        public class RFundo { public string Cor; public void ApplyNoFill() { Cor = null; } public void ApplyUniformFill(object c) { Cor = (string)c; } }
        /// <summary>
        /// A shape with a static id, a fill whose colour is a plain string, and a PowerClip slot.
        /// </summary>
        public class RMolde { public int StaticID; public RFundo Fill = new RFundo(); public object PowerClip; }
        /// <summary>
        /// Finds a shape by StaticID only, ignoring the other arguments, and returns null when no
        /// shape matches.
        /// </summary>
        public class RPagina : List<RMolde> { public RMolde FindShape(object n, object t, int id, bool rec) { return Find(m => m.StaticID == id); } }
        /// <summary>
        /// Adds a page list to FDoc so shapes can be found by id.
        /// </summary>
        public class RDoc : FDoc { public List<RPagina> Pages = new List<RPagina>(); }

        // O que Fazer anota de cada destino (ReplicaFit.Fazer.cs): a base, o tipo e a cor do fundo de antes.
        static void Passada(ReplicaFit r, RMolde m, int tipo, string cor)
        {
            // GetField returns null for an unknown name, so a renamed private list shows up here
            // as a NullReferenceException.
            Func<string, System.Collections.IList> lista = n => (System.Collections.IList)typeof(ReplicaFit).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(r);
            // The three lists are appended together, so index i in each one describes the same
            // destination.
            lista("prevBases").Add(m.StaticID); lista("fundoTipo").Add(tipo); lista("fundoCor").Add(cor);
            // Setting temPrevia makes the instance act as if a preview were pending.
            typeof(ReplicaFit).GetField("temPrevia", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(r, true);
            // The fill is overwritten so that a restore is visible: after undo the colour should
            // return to the recorded one.
            m.Fill.Cor = "copiado";
        }

        [Fact]
        public void Replica_desfazer_depois_de_confirmar_devolve_o_fundo_do_molde_certo()
        {
            var r = new ReplicaFit();
            RMolde vazio = new RMolde { StaticID = 1 }, vermelho = new RMolde { StaticID = 2 };
            // Both shapes sit on one page of the active document, where FindShape can reach them
            // by id.
            var app = new FApp { ActiveDocument = new RDoc { Pages = { new RPagina { vazio, vermelho } } } };
            using (new ComApp(app))
            {
                Passada(r, vazio, 0, null);
                // Confirming after the first pass should make that pass permanent, so the later
                // undo must leave vazio alone.
                typeof(ReplicaFit).GetMethod("Confirmar", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(r, null);
                Passada(r, vermelho, 1, "vermelho");
                typeof(ReplicaFit).GetMethod("Desfazer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(r, null);
            }
            // Only the second pass is undone: vermelho gets its recorded colour back, while vazio
            // keeps "copiado".
            Assert.Equal("vermelho", vermelho.Fill.Cor);
            Assert.Equal("copiado", vazio.Fill.Cor);
            // Grupos records one undo group opened under that name ("+") and then closed ("-").
            Assert.Equal(new[] { "+Replica fit - desfazer", "-" }, app.ActiveDocument.Grupos);
        }

        [Fact]
        public void Tps_passa_pelos_pares_sem_rigidez_e_vira_afim_com_muita()
        {
            // The corners of a 10×10 square plus its centre; only the centre moves, to (6,7).
            var src = new double[] { 0, 0, 10, 0, 10, 10, 0, 10, 5, 5 };
            var dst = new double[] { 0, 0, 10, 0, 10, 10, 0, 10, 6, 7 };
            // With rigidity 0 the spline interpolates, so every source point lands exactly on its
            // pair.
            var t = Deforma.Tps.Ajustar(src, dst, 0);
            Perto(new double[] { 6, 7 }, Map(t, 5, 5), 1e-9);
            Perto(new double[] { 10, 0 }, Map(t, 10, 0), 1e-9);
            // rígido: sobra o afim de mínimos quadrados, a média do deslocamento
            Perto(new double[] { 5.2, 5.4 }, Map(Deforma.Tps.Ajustar(src, dst, 1e6), 5, 5), 1e-3);
            // pares de um afim: o afim sai inteiro mesmo com rigidez
            var afim = Deforma.Tps.Ajustar(src, Mover(src, 2, 90, 3, 4), 10);
            // Mover with scale 2 and 90 degrees maps (x,y) to (−2y+3, 2x+4), so (2,2) goes to
            // (−1,8); this holds even with rigidity 10 because an affine map has no bending.
            Perto(new double[] { -1, 8 }, Map(afim, 2, 2), 1e-6);
        }

        [Fact]
        public void Tps_degenerado_da_nulo_e_caixa_chata_da_identidade()
        {
            // Three pairs and four collinear pairs are both rejected with null.
            Assert.Null(Deforma.Tps.Ajustar(new double[] { 0, 0, 1, 0, 0, 1 }, new double[] { 0, 0, 1, 0, 0, 1 }, 0));
            Assert.Null(Deforma.Tps.Ajustar(new double[] { 0, 0, 1, 0, 2, 0, 3, 0 }, new double[] { 0, 0, 1, 0, 2, 0, 3, 0 }, 0));
            // A null source outline makes Conjunto return null instead of throwing.
            Assert.Null(Deforma.Conjunto(null, Ret(0, 0, 1, 1), 200, 10, false));
            var t = Deforma.Tps.Ajustar(Ret(0, 0, 10, 10), Mover(Ret(0, 0, 10, 10), 2, 0, 1, 1), 0);
            // For the zero-size box (5,2)-(5,2) the linear part falls back to the identity, and
            // the centre maps to (2·5+1, 2·2+1) = (11,5).
            Perto(new double[] { 1, 0, 0, 1, 11, 5 }, t.AfimLocal(5, 2, 5, 2), 1e-6);
        }

        [Fact]
        public void Conjunto_espelhado_leva_a_esquerda_da_origem_para_a_direita()
        {
            var o = new double[] { 0, 0, 20, 0, 0, 10 };
            // The destination is mirrored, moved by 40, and lists its vertices from a different
            // start, so Conjunto with mirroring on has to find the vertex correspondence itself.
            var d = Mover(new double[] { 20, 0, 0, 10, 0, 0 }, 1, 0, 40, 0, true);   // começa noutro vértice
            // (2,2) mirrored is (−2,2), and shifted by 40 that is (38,2).
            Perto(new double[] { 38, 2 }, Map(Deforma.Conjunto(o, d, 200, 1, true), 2, 2), 0.5);
        }

        [Fact]
        public void Mockup_casa_o_molde_girado_e_leva_a_arte_junto()
        {
            // The references are L and a 25×20 rectangle; the only mockup is L scaled by 0.8,
            // turned 30 degrees and moved.
            var R = new List<MockupGeo.Contorno> { MockupGeo.Prep(L), MockupGeo.Prep(Ret(0, 0, 25, 20)) };
            var M = new List<MockupGeo.Contorno> { MockupGeo.Prep(Mover(L, 0.8, 30, 100, 50)) };
            // Exactly one pair comes back: reference 0 with mockup 0, not mirrored, scale 0.8 and
            // near-zero error.
            var par = Assert.Single(MockupGeo.CasarTudo(R, M));
            Assert.Equal(new[] { 0, 0 }, new[] { par.Ri, par.Mi });
            Assert.True(par.Ok && !par.Esp);
            Assert.Equal(0.8, par.Esc, 3);
            Assert.True(par.E < 1e-3);
            // The deformer built from the pair's transform sends the origin to the translation
            // (100,50) and (30,10) to the same place Mover sends it.
            var f = MockupGeo.Deformador(R[0], M[0], par.T);
            Perto(new double[] { 100, 50 }, f(0, 0), 0.05);
            Perto(Mover(new double[] { 30, 10 }, 0.8, 30, 100, 50), f(30, 10), 0.05);
        }

        [Fact]
        public void Registrar_acha_o_espelhado_e_marca()
        {
            var R = MockupGeo.Prep(L);
            // Mirrored, scaled by 1.5 and turned −20 degrees.
            var M = MockupGeo.Prep(Mover(L, 1.5, -20, 10, 10, true));
            var p = MockupGeo.Registrar(R, M);
            Assert.True(p.Esp);
            Assert.True(p.E < 1e-3);
            Assert.Equal(1.5, p.Esc, 3);
            // With 0 as the third argument the best fit has an error above 0.03, so the near-zero
            // error found above depends on that argument.
            Assert.True(MockupGeo.Registrar(R, M, 0).E > 0.03);
            // The Nota of this mirrored pair is its error plus exactly 0.01.
            Assert.Equal(p.E + 0.01, Assert.Single(MockupGeo.CasarTudo(new List<MockupGeo.Contorno> { R }, new List<MockupGeo.Contorno> { M })).Nota, 9);
        }

        [Fact]
        public void Prep_recusa_contorno_sem_area_e_poe_no_sentido_anti_horario()
        {
            // Two points, and then three collinear points, both have zero area and give null.
            Assert.Null(MockupGeo.Prep(new double[] { 0, 0, 1, 1 }));
            Assert.Null(MockupGeo.Prep(new double[] { 0, 0, 1, 0, 2, 0 }));
            var anti = MockupGeo.Prep(L);
            var hor = new double[L.Length];
            // hor lists the L's vertices in reverse order, making it clockwise.
            for (int i = 0; i < L.Length; i += 2) { hor[i] = L[L.Length - 2 - i]; hor[i + 1] = L[L.Length - 1 - i]; }
            var h = MockupGeo.Prep(hor);
            // The area of L is 30·10 + 10·10 = 400.
            Assert.Equal(400, h.A, 9);
            // Q is identical for both orientations, so Prep normalises the winding.
            Assert.Equal(anti.Q.SelectMany(q => q), h.Q.SelectMany(q => q));
            // Box is min x, min y, max x, max y.
            Assert.Equal(new double[] { 0, 0, 30, 20 }, h.Box);
            // The centroid weights the 300-area bar at (15,5) and the 100-area bar at (5,15):
            // (4500+500)/400 = 12.5 and (1500+1500)/400 = 7.5.
            Assert.Equal(new[] { 12.5, 7.5 }, new[] { Math.Round(h.Cx, 9), Math.Round(h.Cy, 9) });
        }

        [Fact]
        public void CasarTudo_prefere_powerclip_e_recusa_repetido_escala_fora_da_comum_e_molde_grande_demais()
        {
            var R = new List<MockupGeo.Contorno> { MockupGeo.Prep(L) };
            // Five candidates: three copies at scale 0.8, one at 0.4, and index 4, which sits
            // where index 1 does and is marked as PowerClip.
            var M = new[] { Mover(L, 0.8, 10, 100, 0), Mover(L, 0.8, 10, 200, 0), Mover(L, 0.8, 10, 300, 0),
                            Mover(L, 0.4, 10, 400, 0), Mover(L, 0.8, 10, 200, 0) }
                .Select(p => MockupGeo.Prep(p)).ToList();
            M[4].PC = true;
            var pares = MockupGeo.CasarTudo(R, M);
            // The PowerClip candidate is paired first.
            Assert.Equal(4, pares[0].Mi);
            // Indices 0, 2 and 4 are kept: 1 is dropped as a repeat of 4, and 3 is dropped because
            // 0.4 differs from the common 0.8.
            Assert.Equal(new[] { 0, 2, 4 }, pares.Select(p => p.Mi).OrderBy(i => i));
            // A mockup three times the reference's size gives no pairs at all.
            Assert.Empty(MockupGeo.CasarTudo(R, new List<MockupGeo.Contorno> { MockupGeo.Prep(Mover(L, 3, 0, 0, 0)) }));
        }

        [Fact]
        public void Deformador_sem_pares_perto_fica_no_afim()
        {
            var R = MockupGeo.Prep(L);
            // The mockup is 1000 units away, so no point pairs lie close enough to bend the map.
            var M = MockupGeo.Prep(Mover(L, 1, 0, 1000, 0));
            var T = new double[] { 2, 0, 5, 0, 2, 7 };
            // T is read as x' = 2·x + 0·y + 5 and y' = 0·x + 2·y + 7, so (2,3) goes to (9,13).
            Assert.Equal(new double[] { 9, 13 }, MockupGeo.Deformador(R, M, T)(2, 3));
        }

        [Theory]
        [InlineData("1.234,5", 1234.5)]
        [InlineData("2.5", 2.5)]
        [InlineData(" 1 000 ", 1000)]
        [InlineData("abc", 0)]
        [InlineData(null, 0)]
        public void Custo_N_le_milhar_com_ponto_e_virgula_decimal(string t, double v)
        {
            // N is private static: the dot is a thousands separator and the comma a decimal one,
            // except that "2.5" still gives 2.5; spaces are dropped, and unparseable text or null
            // gives 0.
            Assert.Equal(v, (double)typeof(CustoFit).GetMethod("N", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { t }));
        }
    }
}
