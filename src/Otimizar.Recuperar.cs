/*
 * Rebuilds a saved nesting result from a folder of .rmx JSON records when the current pieces
 * closely match one, and draws the configuration preview. Recuperar scores candidate records with
 * Mapear and hands the best one to Carregar. Carregar copies quantities, inclusion flags and sheet
 * options back into pecas and the form fields, rebuilds the placements and runs Encaixe.Layout. It
 * stores the outcome in res, which PreviaConfig draws. With no result, PreviaConfig falls back to
 * DesenharOriginal or a prompt to select pieces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace BriveVo
{
    sealed partial class Otimizar : Ferramenta
    {
        // ---------------- memória de encaixes ----------------

        // Procura, entre os encaixes já calculados, um com peças praticamente iguais (90% ou mais)
        // e o remonta com a configuração que foi salva com ele.
        bool Recuperar()
        {
            try
            {
                var exato = Path.Combine(PastaMemoria, Chave(pecas) + ".rmx");
                // Descending order on a bool puts true first, so the file named by the exact key
                // of the current pieces is scanned first. Ties go to the newest file, and at most
                // 300 files are read.
                string melhorArq = null; double melhorSim = 0; Dictionary<string, object> melhor = null;
                // Primeiro o arquivo com a chave exata, depois os mais recentes.
                foreach (var f in Directory.GetFiles(PastaMemoria, "*.rmx").OrderByDescending(x => x == exato).ThenByDescending(File.GetLastWriteTimeUtc).Take(300))
                {
                    Dictionary<string, object> d;
                    // A record that cannot be read or parsed is skipped instead of ending the
                    // scan.
                    try { d = Json.Ler(File.ReadAllText(f)); } catch { continue; }
                    var regs = ((IEnumerable<object>)(object[])d["pecas"]).Cast<Dictionary<string, object>>().ToList();
                    // Count tolerance is a tenth of the current count, at least 1. With 25 pieces,
                    // only records holding 23 to 27 pieces are scored.
                    if (Math.Abs(regs.Count - pecas.Count) > Math.Max(1, pecas.Count / 10)) continue;
                    var m = Mapear(regs);
                    // Dividing by the larger count penalises both missing and extra pieces. With
                    // 19 matches, a record of 20 and 21 current pieces, the score is 19/21 ≈
                    // 0.905, which passes the 0.9 threshold.
                    double sim = (double)m.Count / Math.Max(regs.Count, pecas.Count);
                    // The strict comparison keeps the first of equal scores, and the ordering
                    // above makes that the exact-key or the newest file.
                    if (sim > melhorSim) { melhorSim = sim; melhorArq = f; melhor = d; }
                    if (sim >= 0.999) break; // não vai achar melhor: encerra a varredura
                }
                if (melhor == null || melhorSim < 0.9) return false;
                // An AvisoException from Carregar lands in the catch below, which logs it and
                // returns false.
                Carregar(melhor);
                // memArq records which file the current layout came from.
                memArq = melhorArq;
                Painel.Status("Peças reconhecidas: encaixe montado com a configuração salva (" + Ui.Br(res.Util, "0.0") + "%). Não gostou? Clique em REFAZER.", Estilos.Verde);
                return true;
            }
            catch (Exception e) { Log.Erro("memoria ler", e); return false; }
        }

        // Remonta os cálculos a partir de um registro gravado.
        void Carregar(Dictionary<string, object> d)
        {
            var regs = ((IEnumerable<object>)(object[])d["pecas"]).Cast<Dictionary<string, object>>().ToList();
            // The keys are indexes into regs and the values are indexes into pecas.
            var m = Mapear(regs); // registro -> posição no desenho atual
            if (m.Count == 0) throw new AvisoException("Nenhuma peça da seleção bate com esse encaixe.");
            foreach (var kv in m)
            {
                // A missing "qtd" or "incluir" key leaves the piece's current value unchanged.
                object q; if (regs[kv.Key].TryGetValue("qtd", out q)) pecas[kv.Value].Qtd = Convert.ToInt32(q);
                object inc; if (regs[kv.Key].TryGetValue("incluir", out inc)) pecas[kv.Value].Incluir = Convert.ToBoolean(inc);
            }
            // Options not stored in the record keep what the form currently holds, while w, h, sp
            // and mg are overwritten.
            var o = LerOpcoes();
            o.W = Convert.ToDouble(d["w"]); o.H = Convert.ToDouble(d["h"]);
            o.Sp = Convert.ToDouble(d["sp"]); o.Mg = Convert.ToDouble(d["mg"]);
            object giro;
            if (d.TryGetValue("giro", out giro))
            {
                o.Giro = Convert.ToInt32(giro);
                El("cbGiro").SelectedIndex = o.Giro;
            }
            // W and H are stored at ten times the value typed in the boxes, so a stored 3200 shows
            // as "320".
            El("tbW").Text = Ui.Br(o.W / 10.0, "0.#");
            El("tbH").Text = Ui.Br(o.H / 10.0, "0.#");
            El("tbSp").Text = Ui.Br(o.Sp, "0.##");
            El("tbMg").Text = Ui.Br(o.Mg, "0.##");
            // Every piece goes through Encaixe.Preparar with the current bleed option before
            // Layout uses it.
            foreach (var pe in pecas) Encaixe.Preparar(pe, o.SangriaPorBaixo);
            var r = new Resultado();
            foreach (var cd in (object[])d["cartelas"])
            {
                var cli = (Dictionary<string, object>)cd;
                var c = new Cartela();
                foreach (var itj in (object[])cli["itens"])
                {
                    var it = (Dictionary<string, object>)itj;
                    int ri = Convert.ToInt32(it["p"]), pi;
                    // Placements of record pieces with no match in the current selection are
                    // dropped.
                    if (!m.TryGetValue(ri, out pi)) continue;
                    c.Itens.Add(new Colocado { Pi = pi, X = Convert.ToDouble(it["x"]), Y = Convert.ToDouble(it["y"]), Rot = Convert.ToDouble(it["r"]) });
                }
                // A sheet whose placements were all dropped is not kept.
                if (c.Itens.Count > 0) r.Cartelas.Add(c);
            }
            // Included pieces that no record piece matched are listed as left out.
            for (int i = 0; i < pecas.Count; i++) { if (!m.ContainsValue(i) && pecas[i].Incluir) r.Fora.Add(i); }
            Encaixe.Layout(pecas, r, o);
            if (o.Conferir) Encaixe.Conferir(pecas, r, o);
            // Display restarts at the first sheet.
            res = r; cartela = 0; mostrarPerto = false;
            ZoomInicial(); MostrarResultado();
        }

        // ---------------- UI ----------------
        Opcoes LerOpcoesSeguro() { try { return LerOpcoes(); } catch { return new Opcoes(); } }

        /// <summary>
        /// Priority order: the computed layout, then the included pieces, then the empty-selection
        /// prompt.
        /// </summary>
        void PreviaConfig() // mostra o resultado, as peças selecionadas ou o aviso de seleção
        {
            if (Raiz == null) return; // interface ainda não carregada
            // Clamps cartela, since a new result may have fewer sheets than the index being shown.
            if (res != null && res.Cartelas.Count > 0) { if (cartela >= res.Cartelas.Count) cartela = 0; Desenhar(); return; }
            // sem encaixe calculado: mostra as peças selecionadas
            if (pecas.Count > 0 && pecas.Any(p => p.Incluir)) { DesenharOriginal(); return; }
            El("desenho").Content = Ui.Parse("<Grid xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'><StackPanel VerticalAlignment='Center' HorizontalAlignment='Center' Opacity='0.8'>" + Icones.Xaml("otimizar", 34, Estilos.Apagado, "#1b1a18") + "<TextBlock Text='Selecione as peças no CorelDRAW e clique em Atualizar.' Foreground='{DynamicResource CorSuave}' FontSize='12.5' TextAlignment='Center' TextWrapping='Wrap' MaxWidth='240' Margin='0,10,0,0'/></StackPanel></Grid>");
            El("pnNav").Visibility = Visibility.Collapsed;
            El("txMedida").Text = "";
            El("txAprov").Text = "";
        }

        // Prévia das peças originais selecionadas; pulsar = esmaecida e piscando.
        void DesenharOriginal() { DesenharOriginal(false); }
        /// <summary>
        /// Min and Max throw on an empty list, so pecas must hold at least one piece; PreviaConfig
        /// checks this before calling.
        /// </summary>
        void DesenharOriginal(bool pulsar)
        {
            double x0 = pecas.Min(p => p.X0), y0 = pecas.Min(p => p.Y0);
            double x1 = pecas.Max(p => p.X0 + p.W), y1 = pecas.Max(p => p.Y0 + p.H);
            // f keeps stroke width proportional to the drawing. A 2200-unit extent gives strokes 2
            // units thick, which stay constant on screen after the Viewbox scales.
            double f = Math.Max(x1 - x0, y1 - y0) / 1100.0;
            bool pisca = pulsar && Movimento.Atual != Movimento.Modo.Desligado;
            // With motion enabled, the pulsing preview blinks between 0.55 and 0.3 opacity. The
            // normal preview starts invisible and fades in over 0.25 s.
            bool noLE = !pulsar && Movimento.Atual != Movimento.Modo.Desligado;
            // The canvas is padded by 10 units, and each piece is shifted 5 units in from the
            // top-left.
            var sb = new StringBuilder("<Viewbox xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Stretch='Uniform'>" +
                "<Canvas Width='" + Ui.N(x1 - x0 + 10) + "' Height='" + Ui.N(y1 - y0 + 10) +
                "' Opacity='" + (pulsar ? "0.55" : (noLE ? "0" : "1")) + "'>");
            if (pisca) sb.Append("<Canvas.Triggers><EventTrigger RoutedEvent='FrameworkElement.Loaded'>" +
                "<BeginStoryboard><Storyboard RepeatBehavior='Forever' AutoReverse='True'>" +
                "<DoubleAnimation Storyboard.TargetProperty='Opacity' From='0.55' To='0.3' Duration='0:0:0.9'/>" +
                "</Storyboard></BeginStoryboard></EventTrigger></Canvas.Triggers>");
            else if (noLE) sb.Append("<Canvas.Triggers><EventTrigger RoutedEvent='FrameworkElement.Loaded'><BeginStoryboard>" +
                "<Storyboard><DoubleAnimation Storyboard.TargetProperty='Opacity' From='0' To='1' Duration='0:0:0.25'/></Storyboard>" +
                "</BeginStoryboard></EventTrigger></Canvas.Triggers>");
            AtualizarCkGuias();
            foreach (var pe in pecas)
            {
                if (!pe.Incluir) continue;
                double[] tudo = pe.Tudo ?? Encaixe.Retangulo(pe);
                // at is the padded canvas height, handed to every path builder together with the
                // piece's centre in canvas coordinates.
                double cx = pe.X0 + pe.W / 2 - x0 + 5, cy = pe.Y0 + pe.H / 2 - y0 + 5, at = y1 - y0 + 10;
                bool temArte; string arte = ArteXaml(pe, r => r, cx, cy, at, out temArte);
                // The grey silhouette is drawn only when the piece has no artwork to show.
                if (!temArte) sb.Append("<Path Fill='#cfc9c0' Data='" + DadosPoly(tudo, cx, cy, at, 1) + "'/>"); // sem arte: silhueta da peça
                sb.Append(arte);
                foreach (var g in GuiasDe(pe))
                    sb.Append(LinhaGuia(DadosLinha(g, cx, cy, at), f, HexGuia));
                // The cut outline is appended last, so it draws over the art and the guides.
                if (pe.Corte != null)
                    sb.Append("<Path Stroke='#e6007e' StrokeThickness='" + Ui.N(f) + "' StrokeLineJoin='Round' Data='" + DadosPoly(pe.Corte, cx, cy, at, 1) + "'/>");
            }
            sb.Append("</Canvas></Viewbox>");
            El("desenho").Content = Ui.Parse(sb.ToString());
            El("pnNav").Visibility = Visibility.Collapsed;
            El("txMedida").Text = "";
            El("txAprov").Text = "";
        }
    }
}
