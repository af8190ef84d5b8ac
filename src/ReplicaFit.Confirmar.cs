using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BriveVo
{
    /// <summary>
    /// Replica fit - remonta logos partidos em peças e controla o desfazer da última criação.
    /// </summary>
    internal sealed partial class ReplicaFit : Ferramenta
    {
        // controle "desfazer criação": guarda o que foi criado para a próxima chamada da ferramenta
        // poder apagar. Confirmar esvazia as quatro listas juntas, para o fundo de cada destino
        // continuar no mesmo índice da sua base.
        private void Confirmar() { temPrevia = false; prevIds.Clear(); prevBases.Clear(); fundoTipo.Clear(); fundoCor.Clear(); prevPar = ""; }
        private void Desfazer()
        {
            if (!temPrevia) return;
            using (new Cdr.Desfazer("Replica fit - desfazer")) Limpar();
            prevPar = "";
        }
        // Agrupa as peças de logo partido em logos remontados: peças de texto ou de área pequena,
        // da mesma parte, que se tocam numa caixa expandida de 1pt. Se um grupo ficar grande
        // demais, a maior peça sai e a busca se repete.
        private static void AgruparLogos(List<dynamic> arte, List<int> parte, double areaParte)
        {
            int n = arte.Count;
            var cx = new double[n, 4];   // l, b, r, t
            var peq = new bool[n];
            for (int i = 0; i < n; i++)
            {
                double l = 0, b = 0, w = 0, h = 0; Cdr.Caixa(arte[i], out l, out b, out w, out h);
                cx[i, 0] = l; cx[i, 1] = b; cx[i, 2] = l + w; cx[i, 3] = b + h;
                // texto ou área pequena - peça de logo, não uma ilustração
                peq[i] = TemTexto(arte[i]) || w * h < 0.06 * areaParte;
            }
            var pai = Enumerable.ToArray(Enumerable.Range(0, n));
            Func<int, int> raiz = null;
            // Path compression points each visited node straight at its root, so later lookups are
            // shorter.
            raiz = a => pai[a] == a ? a : (pai[a] = raiz(pai[a]));
            // Each pass drops at most one piece per oversized group, for up to 8 passes.
            for (int passo = 0; passo < 8; passo++)
            {
                // peq changes between passes, so the union-find is rebuilt from scratch each time.
                for (int i = 0; i < n; i++) pai[i] = i;
                for (int i = 0; i < n; i++) for (int j = i + 1; j < n; j++)
                {
                    if (!peq[i] || !peq[j] || parte[i] != parte[j]) continue;
                    double holgura = 1.0;   // margem que as peças dão na montagem
                    // Boxes overlap or lie within 1pt of each other on both axes.
                    if (cx[i, 0] - holgura <= cx[j, 2] && cx[j, 0] - holgura <= cx[i, 2]
                        && cx[i, 1] - holgura <= cx[j, 3] && cx[j, 1] - holgura <= cx[i, 3])
                        pai[raiz(i)] = raiz(j);
                }
                // grupo resultante; se ficar grande demais, libera a maior peça e tenta de novo
                bool fundiu = false;
                foreach (var g in Enumerable.Range(0, n).Where(i => peq[i]).GroupBy(i => raiz(i)))
                {
                    if (g.Count() < 2) continue;
                    double x0 = g.Min(i => cx[i, 0]), y0 = g.Min(i => cx[i, 1]),
                           x1 = g.Max(i => cx[i, 2]), y1 = g.Max(i => cx[i, 3]);
                    // The merged box is measured, not the sum of the pieces. With areaParte 10000,
                    // a group box of 600 or more is too big.
                    if ((x1 - x0) * (y1 - y0) >= 0.06 * areaParte)
                    {
                        // OrderByDescending is stable, so the lowest index wins a tie.
                        int maior = g.OrderByDescending(i => (cx[i, 2] - cx[i, 0]) * (cx[i, 3] - cx[i, 1])).First();
                        peq[maior] = false;   // essa peça fica de fora da próxima passada
                        fundiu = true;
                    }
                }
                if (!fundiu) break;
            }
            var grupos = new Dictionary<int, System.Collections.Generic.List<int>>();
            for (int i = 0; i < n; i++) if (peq[i])
            {
                int nRaiz = raiz(i);
                if (!grupos.ContainsKey(nRaiz)) grupos[nRaiz] = new System.Collections.Generic.List<int>();
                grupos[nRaiz].Add(i);
            }
            var usados = new HashSet<int>();
            var novos = new List<object>();
            var novosParte = new List<int>();
            foreach (var ids in grupos.Values)
            {
                if (ids.Count < 2) continue;
                try
                {
                    dynamic sel = Cdr.App.CreateShapeRange();
                    foreach (int i in ids) sel.Add(arte[i]);
                    dynamic grupo = sel.Group();
                    novos.Add(grupo);
                    // Pieces only join within the same parte, so the first id stands for the
                    // group.
                    novosParte.Add(parte[ids[0]]);
                    foreach (int i in ids) usados.Add(i);
                }
                catch (Exception ex) { Log.Erro("replica: agrupar logo", ex); }
            }
            // When nothing was grouped, arte and parte are left as they were.
            if (usados.Count == 0) return;
            // Removing from the end keeps the remaining indices valid, and arte and parte must
            // stay parallel.
            for (int i = n - 1; i >= 0; i--) if (usados.Contains(i)) { arte.RemoveAt(i); parte.RemoveAt(i); }
            arte.AddRange(novos);
            parte.AddRange(novosParte);
            Log.Info("replica: " + novos.Count + " logo(s) remontado(s) a partir de " + usados.Count + " partes");
        }
    }
}
