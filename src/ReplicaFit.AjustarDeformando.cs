/*
 * Fits a list of artwork objects from a source piece onto a destination piece, scaling and moving
 * each object in place. The contours of both pieces are merged, and a deformation map is built
 * between them, with the mode and parameter chosen by the variation index. Each object is then
 * sorted as uniform-scale (text, type 5 or small area) or graphic, and logos is overwritten with
 * that result. Graphics in the same group share one fit sampled through the map, or fall back to
 * the map's local affine. Every object ends up centered on its mapped point, scaled by esc and
 * shifted by the offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    internal sealed partial class ReplicaFit : Ferramenta
    {
        /// Encaixa a arte do molde na peça de destino. Um mapa deformador leva
        /// os contornos da origem aos do destino. Os grafismos de cada pedaço
        /// seguem um ajuste comum do grupo. Logos, textos e objetos pequenos
        /// só escalam por igual, e depois tudo é recentrado.
        private bool AjustarDeformando(List<dynamic> bO, List<dynamic> bD,
            List<dynamic> arte, bool[] logos, double esc, double offX,
            double offY, bool espelhar)
        {
            Deforma.Tps dobra;
            string modo;
            double oMinX, oMinY, oMaxX, oMaxY, dMinX, dMinY, dMaxX, dMaxY;
            List<double[]> origem;
            try
            { var a = bO; var b = bD;
              origem = ContornosDe(a);
              var preO = MiniPlate.Uniao(origem, 3.0);
              var preD = MiniPlate.Uniao(ContornosDe(b), 3.0);
              // Either merged outline missing aborts before bounds or map are computed, so the out
              // values after the try are only read when the whole block succeeded.
              if (preO == null || preD == null) return false;
              Uniao(a, out oMinX, out oMinY, out oMaxX, out oMaxY);
              Uniao(b, out dMinX, out dMinY, out dMaxX, out dMaxY);
              if (ConvencaoAfim() < 0) return false;
              variacoes = VerModo.Length;
              // Double modulo keeps the index in range even for negative variacao: with 3
              // variations, -1 gives ((-1 % 3) + 3) % 3 = 2.
              int v = ((variacao % variacoes) + variacoes) % variacoes;
              modo = VerModo[v];
              dobra = Deforma.Conjunto(preO, preD, 200, VerLam[v], espelhar);
              if (dobra == null) return false;
              Log.Info("replica: deformação do molde, versão " + (v + 1) + " de " + variacoes + " (" + modo + ", " + VerLam[v] + ")"); }
            catch (Exception erDef)
            {
                // Any exception while building the map ends the method with false and leaves the
                // artwork untouched.
                Log.Erro("replica: deformação", erDef);
                return false;
            }

            // Destination-over-source ratio per axis, with the source extent clamped to 1e-6 so a
            // flat source box cannot divide by zero.
            double wPeca = (dMaxX - dMinX) / Math.Max(1e-6, oMaxX - oMinX);
            double hPeca = (dMaxY - dMinY) / Math.Max(1e-6, oMaxY - oMinY);
            double fator = esc / 100.0;
            double cxO = (dMinX + dMaxX) / 2.0, cyO = (dMinY + dMaxY) / 2.0;
            // Source bounding area divided by contour count (at least 1): a 200x100 box over 4
            // contours gives 5000, so objects under 300 area are treated as small.
            double diagPeca = (oMaxX - oMinX) * (oMaxY - oMinY) / Math.Max(1, bO.Count);
            double sLogo = TamanhoLogo(wPeca, hPeca) * fator;

            int n = arte.Count;
            var caixas = new double[n, 4];
            var grupo = new int[n];
            for (int i = 0; i < n; i++)
            {
                Cdr.Caixa(arte[i], out caixas[i, 0], out caixas[i, 1],
                    out double wq, out double hq);
                caixas[i, 2] = caixas[i, 0] + wq;
                caixas[i, 3] = caixas[i, 1] + hq;
                int tm = arte[i].Type;
                logos[i] = (TemTexto(arte[i]) || tm == 5
                            || (wq * hq < 0.06 * diagPeca));
                // The group is the source piece chosen from the object's box, and objects sharing
                // it get one common fit below.
                grupo[i] = PecaDe(origem,
                    caixas[i, 0], caixas[i, 1], caixas[i, 2], caixas[i, 3]);
            }

            // Cores dos grafismos: um objeto pequeno sem texto que só usa
            // essas cores vai junto com o grafismo.
            try
            {
                // A failure in this pass is only logged, and the classification made in the first
                // loop stays as it was.
                var coresGraf = new System.Collections.Generic.HashSet<string>();
                for (int j = 0; j < n; j++)
                    if (!logos[j])
                        foreach (string c in (HashSet<string>)CoresDe(arte[j])) coresGraf.Add(c);
                for (int j = 0; j < n; j++)
                    if (logos[j] && !TemTexto(arte[j]))
                    {
                        HashSet<string> cs = CoresDe(arte[j]);
                        // An empty color set never reclassifies, so objects without detected
                        // colors stay uniform-scale.
                        if (cs.Count > 0 && cs.All(c => coresGraf.Contains(c)))
                        {
                            logos[j] = false;
                            Log.Info("replica: objeto pequeno com as cores do desenho vai junto com o grafismo");
                        }
                    }
            }
            catch (Exception erCor) { Log.Erro("replica: cores", erCor); }

            // Um ajuste por grupo, sobre uma grade 5x5 de cada objeto levada
            // pelo mapa deformador; no modo "bloco" só nos eixos. Sem ajuste
            // do grupo vale o afim local do mapa.
            var combo = new Dictionary<int, double[]>();
            // In "forma" mode no group fit is built, so every graphic takes the local affine
            // branch below.
            if (modo != "forma") foreach (var g in Enumerable.Range(0, n).Where(i => !logos[i]).GroupBy(i => grupo[i]))
            {
                var o = new List<double[]>();
                var d = new List<double[]>();
                foreach (int i in g)
                    for (int u = 0; u <= 4; u++)
                        for (int v = 0; v <= 4; v++)
                        {
                            // u and v step 0..4 in quarters of the box, giving 25 sample points
                            // per object, all pooled for the group's fit.
                            double x = caixas[i, 0] + (caixas[i, 2] - caixas[i, 0]) * u / 4.0;
                            double y = caixas[i, 1] + (caixas[i, 3] - caixas[i, 1]) * v / 4.0;
                            dobra.Map(x, y, out double tx, out double ty);
                            o.Add(new double[] { x, y });
                            d.Add(new double[] { tx, ty });
                        }
                // The coefficients are read back as A, B, C, D followed by the X and Y
                // translations.
                combo[g.Key] = modo == "bloco" ? AjusteEixos(o, d) : AjusteAfim(o, d);
            }

            for (int i = 0; i < n; i++)
            {
                dynamic obj = arte[i];
                double qx = caixas[i, 0], qy = caixas[i, 1];
                double w0 = caixas[i, 2] - caixas[i, 0], h0 = caixas[i, 3] - caixas[i, 1];
                double efx = qx + w0 / 2.0, efy = qy + h0 / 2.0;

                double lA, lB, lC, lD, lex, ley;
                if (!logos[i] && combo.TryGetValue(grupo[i], out double[] c))
                {
                    lA = c[0]; lB = c[1]; lC = c[2]; lD = c[3];
                    // The object's center is pushed through the group fit to get its target
                    // center.
                    lex = c[0] * efx + c[1] * efy + c[4];
                    ley = c[2] * efx + c[3] * efy + c[5];
                }
                else
                {
                    double[] al = dobra.AfimLocal(qx, qy, qx + w0, qy + h0);
                    lA = al[0]; lB = al[1]; lC = al[2]; lD = al[3];
                    lex = al[4]; ley = al[5];
                }

                // The mapped center is scaled about (cxO, cyO) and then offset: fator 0.5, cxO
                // 100, lex 140 and offX 10 give 130.
                double xF = cxO + (lex - cxO) * fator + offX;
                double yF = cyO + (ley - cyO) * fator + offY;

                bool mapeado = false;
                if (logos[i])
                {
                    // Logo, texto e objeto pequeno escalam por igual.
                    if (Math.Abs(sLogo - 1.0) > 1e-6)
                    {
                        obj.Stretch(sLogo, sLogo, true);
                    }
                }
                else if (Math.Abs(lB) < 1e-9 && Math.Abs(lC) < 1e-9)
                {
                    // Sem cisalhamento: basta escalar cada eixo.
                    obj.Stretch(Math.Abs(lA) * fator, Math.Abs(lD) * fator, true);
                    // A negative X coefficient means a mirrored map, which the absolute-value
                    // stretch alone would lose.
                    if (lA < 0) { obj.Flip(1); }
                }
                else
                {
                    // O objeto recebe a matriz (A B;C D) inteira, em torno
                    // do seu centro.
                    mapeado = Afim(obj, lA * fator, lB * fator, lC * fator, lD * fator,
                        efx, efy);
                    if (!mapeado)
                    {
                        // Matriz recusada: só escala pelos eixos.
                        obj.Stretch(Math.Abs(lA) * fator, Math.Abs(lD) * fator, true);
                        // In this fallback the flip follows espelhar, not the sign of lA.
                        if (espelhar) obj.Flip(1);
                    }
                }

                // When Afim succeeded, the box read before the transform is kept.
                if (!mapeado)
                {
                    // A escala mudou a caixa: relê antes de mover.
                    Cdr.Caixa(arte[i], out qx, out qy, out w0, out h0);
                }
                // The shift moves the current box center onto the target (xF, yF).
                obj.Move(xF - (qx + w0 / 2.0), yF - (qy + h0 / 2.0));
            }
            return true;
        }
    }
}
