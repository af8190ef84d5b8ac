/*
 * Builds XAML path strings for a piece's cut guides, outline and art, runs the nesting on a worker
 * thread while posting progress to the UI, and stores the result as JSON. Results go to a memory
 * file named by a hash of the pieces, or to a named file in Encaixes. Encaixar fills res and then
 * calls Lembrar and MostrarResultado, so Serializar, Lembrar and Salvar depend on res already
 * being set. Mapear matches pieces from a saved layout to the current pieces by size and area
 * within a tolerance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        // ── Guias de corte ──
        private bool VerGuias { get { try { return El("ckOcultarGuias").IsChecked != true; } catch { return true; } } }
        /// <summary>
        /// Falls back to the fixed green when corGuia is null or the conversion throws.
        /// </summary>
        private string HexGuia { get { try { return corGuia == null ? "#31b25e" : Cdr.Hex(corGuia); } catch { return "#31b25e"; } } }
        private void AtualizarCkGuias()
        {
            // só mostra quando existe pelo menos 1 peça de fato com guias
            try
            {
                // The panel is shown only if at least one piece has a guide. GuiasDe caches its
                // lists, so calling it again for every piece costs little.
                El("pnGuias").Visibility = pecas.Any(p => GuiasDe(p).Count > 0) ? Visibility.Visible : Visibility.Collapsed;
                El("btCorGuia").Background = Ui.Pincel(HexGuia);
            }
            catch { }
        }
        /// <summary>
        /// Gathers the subpaths of leaves with role "g". The result is cached per piece, so later
        /// changes to p.Folhas are not seen while the cache entry exists.
        /// </summary>
        private List<double[]> GuiasDe(Peca p)
        {
            List<double[]> lst;
            if (guiasCache.TryGetValue(p, out lst)) return lst;
            lst = new List<double[]>();
            foreach (var f in p.Folhas)
            {
                if (f.Papel != "g") continue;
                // Clone keeps the piece's stored coordinates untouched while the points are
                // centred. Subpaths with fewer than 4 numbers (under two points) are skipped.
                // Example: W=100, H=50, point (10,5) becomes (-40,-20).
                foreach (var s in f.Subs) { if (s.Length < 4) continue; var l = (double[])s.Clone(); for (int i = 0; i < l.Length; i += 2) { l[i] -= p.W / 2.0; l[i + 1] -= p.H / 2.0; } lst.Add(l); }
            }
            guiasCache[p] = lst;
            return lst;
        }
        private static string DadosLinha(double[] a, double ox, double oy, double alturaY)
        {
            var sb = new StringBuilder();
            // Draws an open polyline with no closing Z. Y is flipped as alturaY-(y+oy): y=-20,
            // oy=25, alturaY=50 gives 45.
            for (int i = 0; i < a.Length; i += 2) sb.Append(i == 0 ? "M" : " L").Append(Ui.N(Math.Round(a[i] + ox, 2))).Append(',').Append(Ui.N(Math.Round(alturaY - (a[i + 1] + oy), 2)));
            return sb.ToString();
        }
        private static string LinhaGuia(string dados, double lw, string cor)
        {
            // The dash pattern is 5,4 and the stroke is 1.3 times the given line width.
            return "<Path Stroke='" + cor + "' StrokeThickness='" + Ui.N(lw * 1.3) + "' StrokeDashArray='5,4' StrokeLineJoin='Round' Data='" + dados + "'/>";
        }
        // miniatura SVG da peça (fallback do preview 3D)
        private static string Miniatura(Peca p)
        {
            // Uses a plain rectangle when p.Tudo is null. Offsets of W/2 and H/2 with height H
            // move the centred coordinates back into a 0..W by 0..H canvas with Y flipped. The
            // stroke is 1/40 of the larger side.
            var a = p.Tudo ?? Encaixe.Retangulo(p);
            return "<Viewbox Stretch='Uniform'><Canvas Width='" + Ui.N(p.W) + "' Height='" + Ui.N(p.H) + "'>"
                + "<Path Fill='#cfc9c0' Stroke='#e6007e' StrokeThickness='" + Ui.N(Math.Max(p.W, p.H) / 40.0) + "' Data='" + DadosPoly(a, p.W / 2.0, p.H / 2.0, p.H, 1) + "'/></Canvas></Viewbox>";
        }

        // arte da shape (coords da shape) como XAML. temArte indica se houve arte real
        // (para decidir o fallback de miniatura).
        private static string ArteXaml(Peca p, Func<double[], double[]> tf, double ox, double oy, double alt, out bool temArte)
        {
            var sb = new StringBuilder();
            temArte = false;
            // Neutral candidates are art leaves that are drawn, have a fill and are not bleed.
            var neutras = p.Folhas.Where(x => x.Papel == "a" && x.Desenha && x.Fill != null && !x.Sangria).ToList();
            Func<int[], bool> neutro = c => Math.Max(c[0], Math.Max(c[1], c[2])) - Math.Min(c[0], Math.Min(c[1], c[2])) < 25; // cinza/bege
            Func<int[], bool> branco = c => c[0] > 215 && c[1] > 215 && c[2] > 215;
            // Counts distinct fill tones with each channel cut into steps of 8. For example
            // (200,195,190) becomes "25,24,23".
            int tons = neutras.Select(x => (x.Fill[0] / 8) + "," + (x.Fill[1] / 8) + "," + (x.Fill[2] / 8)).Distinct().Count();
            // True only for at most 8 leaves, at most 2 tones, and all fills greyish (channel
            // spread under 25) and not near white.
            bool chapada = neutras.Count <= 8 && tons <= 2 && neutras.All(x => neutro(x.Fill) && !branco(x.Fill));
            // Walks the leaves from last to first. Later XAML elements draw on top, so the first
            // leaf in Folhas ends up on top.
            for (int fi = p.Folhas.Count - 1; fi >= 0; fi--)
            {
                var f = p.Folhas[fi];
                // && binds before ||, so bleed leaves are still drawn without a fill. A leaf is
                // skipped if it is not art, is not drawn, or has no fill and is not bleed.
                if (f.Papel != "a" || !f.Desenha || f.Fill == null && !f.Sangria) continue;
                var path = new StringBuilder("F0 ");
                foreach (var s in f.Subs)
                {
                    // Fewer than 6 numbers means fewer than three points, which cannot enclose an
                    // area.
                    if (s.Length < 6) continue;
                    var loc = (double[])s.Clone();
                    for (int i = 0; i < loc.Length; i += 2) { loc[i] -= p.W / 2.0; loc[i + 1] -= p.H / 2.0; }
                    // tf is applied to the centred coordinates before the offset and Y flip.
                    var comp = tf(loc);
                    path.Append(DadosPoly(comp, ox, oy, alt, 1)).Append(' ');
                }
                // "F0 " is 3 characters, so a length of 3 or less means no subpath was added. F0
                // selects the EvenOdd fill rule.
                if (path.Length <= 3) continue;
                sb.Append("<Path Fill='#cfc9c0' Data='" + path.ToString().Trim() + "'/>");
                temArte = true;
            }
            return sb.ToString();
        }

        // polígono em coordenadas locais → data XAML com Y invertido para a área
        private static string DadosPoly(double[] a, double ox, double oy, double alturaY, double k)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < a.Length; i += 2)
                sb.Append(i == 0 ? "M" : " L").Append(Ui.N(Math.Round((a[i] + ox) * k, 2))).Append(',').Append(Ui.N(Math.Round((alturaY - (a[i + 1] + oy)) * k, 2)));
            return sb.Append(" Z").ToString();
        }

        /// <summary>
        /// async void, so every exception has to be caught inside; otherwise it would reach the
        /// dispatcher.
        /// </summary>
        private async void Encaixar()
        {
            // Blocks a second run while one is in progress.
            if (rodando) return;
            try
            {
                // Analyses once if no pieces are loaded, then gives up if there are still none.
                if (pecas.Count == 0) Analisar();
                if (pecas.Count == 0) return;
                // Lê as opções, grava o lembrete e adapta as peças antes de rodar.
                var o = LerOpcoes();
                GravarOpcoes();
                if (!pecas.Any(p => p.Incluir && p.Qtd > 0)) throw new AvisoException("Marque ao menos uma peça.");
                // Prepares every piece, including those not marked for inclusion.
                foreach (var p in pecas) Encaixe.Preparar(p, o.SangriaPorBaixo);
                Motor.Carregar();

                rodando = true;
                cts = new CancellationTokenSource();
                ZoomInicial();
                Estado("rodando");
                El("barra").Value = 0;
                DesenharOriginal(true);
                El("txMedida").Text = "Encaixando…";
                El("txAprov").Text = "";
                Painel.Status("Encaixando…", Estilos.Laranja, true);

                // The seed comes from the clock, so each run can give a different layout.
                ulong semente = (ulong)DateTime.Now.Ticks;
                // Captured on the UI thread before Task.Run. BeginInvoke posts the progress update
                // without blocking the worker.
                var disp = Dispatcher.CurrentDispatcher;
                var t0 = DateTime.Now;
                var tk = cts.Token;
                var a = await Task.Run(() => Encaixe.Rodar(pecas, o, semente, tk, (f, d, t) =>
                    disp.BeginInvoke(new Action(() => {
                        try
                        {
                            El("barra").Value = f;
                            // Elapsed whole seconds, truncated.
                            int s = (int)(DateTime.Now - t0).TotalSeconds;
                            El("txMedida").Text = "Encaixando… " + s + " s";
                            // d is a fraction: 0.853 is shown as 85.3 with one decimal, followed
                            // by %.
                            if (d > 0) El("txAprov").Text = Ui.Br(d * 100, "0.0") + "%";
                        }
                        catch { }
                    }))));
                // After the await, execution is back on the UI context, so the fields and controls
                // can be set directly.
                rodando = false;
                res = a;
                // Resets the view to the first sheet.
                cartela = 0;
                mostrarPerto = false;
                // Writes the memory file before drawing the result.
                Lembrar();
                MostrarResultado();
                int seg = (int)(DateTime.Now - t0).TotalSeconds;
                // The sheet count is mentioned only when there is more than one sheet.
                Painel.Status("Pronto em " + seg + " s" + (res.Cartelas.Count > 1 ? " · " + res.Cartelas.Count + " cartelas" : "")
                    + ". Confira e clique em APLICAR.", Estilos.Verde, false);
            }
            catch (AvisoException e)
            {
                // AvisoException carries a message meant for the user and is not logged. Any other
                // exception is logged first.
                rodando = false;
                Estado("pronto");
                Aviso(e.Message, false);
            }
            catch (Exception e)
            {
                rodando = false;
                Log.Erro("encaixar", e);
                Estado("pronto");
                Aviso("Erro no encaixe: " + e.Message, false);
            }
        }

        private void MostrarResultado()
        {
            Estado("pronto");
            // Set before Desenhar so the drawing of the new result can use it.
            animarMontagem = true;
            Desenhar();
        }

        // ── Memória ────────────────────────────────────────────────────────
        private static string PastaMemoria { get { return Pastas.Criar(Path.Combine(Pastas.Dados, "memoria")); } }

        private static string Chave(IEnumerable<Peca> ps)
        {
            // Signatures are sorted ordinally, so the key does not depend on piece order;
            // duplicates are kept. The MD5 is written as 32 lowercase hex characters.
            string s = string.Join(";", ps.Select(Assinatura).OrderBy(x => x, StringComparer.Ordinal));
            using (var md5 = MD5.Create())
            {
                var h = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
                return string.Concat(h.Select(b => b.ToString("x2")));
            }
        }

        private Dictionary<string, object> Serializar(Opcoes o, string nome)
        {
            // Reads res.Util and res.Cartelas, so res must not be null. Items keep the piece index
            // it.Pi, which is why Mapear is needed to reuse them.
            return new Dictionary<string, object>
            {
                { "nome", nome },
                { "data", DateTime.Now.ToString("yyyy-MM-dd HH:mm") },
                { "versao", "1.0.23" },
                { "w", o.W },
                { "h", o.H },
                { "sp", o.Sp },
                { "mg", o.Mg },
                { "giro", o.Giro },
                { "util", Math.Round(res.Util, 1) },
                { "pecas", pecas.Select(p => (object)new Dictionary<string, object>
                    {
                        { "sig", Assinatura(p) }, { "nome", p.Nome }, { "w", p.W }, { "h", p.H }, { "area", p.AreaPoly }, { "qtd", p.Qtd }, { "incluir", p.Incluir },
                    }).ToArray() },
                { "cartelas", res.Cartelas.Select(c => (object)new Dictionary<string, object>
                    {
                        { "rw", c.Rw }, { "rh", c.Rh },
                        { "itens", c.Itens.Select(it => (object)new Dictionary<string, object>
                            { { "p", it.Pi }, { "x", it.X }, { "y", it.Y }, { "r", it.Rot } }).ToArray() },
                    }).ToArray() },
                { "fora", res.Fora.Cast<object>().ToArray() },
            };
        }

        private void Lembrar()
        {
            try
            {
                if (res == null || pecas.Count == 0) return;
                var o = LerOpcoes();
                // Once memArq is set, it is reused, so later writes overwrite the same file even
                // if the pieces have changed since. It is assigned only after a successful write.
                string arq = memArq ?? Path.Combine(PastaMemoria, Chave(pecas) + ".rmx");
                File.WriteAllText(arq, Json.Escrever(Serializar(o, pecas.Count + " peças")), Encoding.UTF8);
                memArq = arq;
            }
            catch (Exception e) { Log.Erro("memoria gravar", e); }
        }

        // SALVAR: o encaixe vai para Encaixes, onde Encaixes salvos e o Custo fit o listam.
        private void Salvar()
        {
            // Saving needs an existing result, the same as Lembrar.
            if (res == null || pecas.Count == 0) throw new AvisoException("Encaixe as peças antes de salvar.");
            string nome = null;
            if (!Dialogo.Abrir("Salvar encaixe", "Dê um nome para este encaixe.",
                Xb.Um(Xb.Rot("Nome", null), "<TextBox Name='dlgFoco'/>"), "Salvar", "salvar", false, null, r =>
                {
                    // The name is cleaned first. An empty name throws AvisoException inside the
                    // dialog callback.
                    nome = LogoMx.Limpar((string)Ui.Achar(r, "dlgFoco").Text);
                    if (nome.Length == 0) throw new AvisoException("Dê um nome ao encaixe.");
                }, false)) return;
            // A file with the same name in Encaixes is overwritten.
            File.WriteAllText(Path.Combine(Pastas.Encaixes, nome + ".rmx"), Json.Escrever(Serializar(LerOpcoes(), nome)), Encoding.UTF8);
            Painel.Status("Encaixe " + nome + " salvo em Encaixes salvos.", Estilos.Verde);
        }

        // Mapeia a cartela salva para as peças atuais: tamanho + área.
        private Dictionary<int, int> Mapear(List<Dictionary<string, object>> salvas)
        {
            // Greedy matching: each saved piece, in order, takes the closest unused current piece.
            // Saved pieces with no match are left out of the map.
            var map = new Dictionary<int, int>();
            var usados = new HashSet<int>();
            for (int si = 0; si < salvas.Count; si++)
            {
                double w = Convert.ToDouble(salvas[si]["w"]), h = Convert.ToDouble(salvas[si]["h"]), area = Convert.ToDouble(salvas[si]["area"]);
                int melhor = -1;
                double erro = 0.04; // até 4% de diferença
                for (int i = 0; i < pecas.Count; i++)
                {
                    if (usados.Contains(i)) continue;
                    var pe = pecas[i];
                    // Math.Max(1, …) avoids dividing by zero and limits relative error for very
                    // small values.
                    double da = Math.Abs(pe.AreaPoly - area) / Math.Max(1, area);
                    // Sums the relative width and height differences, taking the lower value of
                    // the straight and the rotated orientation.
                    double dd = Math.Min(Math.Abs(pe.W - w) / Math.Max(1, w) + Math.Abs(pe.H - h) / Math.Max(1, h),
                                         Math.Abs(pe.W - h) / Math.Max(1, h) + Math.Abs(pe.H - w) / Math.Max(1, w));
                    // Example: saved 100×50, area 4000; current 51×99, area 4050. da=0.0125. The
                    // rotated dd is 1/50+1/100=0.03, so e=0.03, which is under 0.04, and the
                    // pieces match.
                    double e = Math.Max(da, dd);
                    // The comparison is strict and erro shrinks with each match found, so on a tie
                    // the earlier index wins.
                    if (e < erro) { erro = e; melhor = i; }
                }
                if (melhor >= 0) { map[si] = melhor; usados.Add(melhor); }
            }
            return map;
        }

    }
}
