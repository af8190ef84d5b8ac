/*
 * Turns the current CorelDRAW selection into one or more Mini Plates. It reads size, bleed and
 * smoothing from the form, saves them to config with comma decimals, and analyses the selection in
 * millimetres. From the analysed objects it builds pieces, keeps only those with cut lines, orders
 * them by X0, and hands each one to CriarMini along with its share of the progress bar. The flags
 * rodando, calculandoMini and calculandoSobras keep this from overlapping other runs.
 * calculandoMini also tells the finally block whether the loading indicator still needs closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Size = System.Windows.Size;

namespace BriveVo
{
    // ==================== A ABA "OTIMIZAR" ====================
    internal sealed partial class Otimizar : Ferramenta
    {
        async void MinisDaSelecao()
        {
            // Returns silently while any other calculation is running, so two async runs never
            // work on the same state.
            if (rodando || calculandoMini || calculandoSobras) return;
            try
            {
                Cdr.ExigirDoc();
                List<object> sel = Cdr.Selecao();
                if (sel.Count == 0) throw new AvisoException("Selecione no CorelDRAW as peças do mini (sangria, linha de corte e guias).");
                // The size field is in centimetres, so 7.0 becomes 70 mm.
                double tam = Num("tbLogoTam", 7.0) * 10.0;                 // cm -> mm
                double sang = Math.Max(0, Num("tbMiniSang", 2.0));
                double alisar = Math.Max(0, Num("tbMiniAlisar", 1.5));
                // With the defaults, tam is 70 against a limit of 2·2+2 = 6, so it passes; a 0.5
                // cm mini gives 5 mm, which fails.
                if (tam <= 2 * sang + 2) throw new AvisoException("O tamanho do mini precisa ser maior que a sangria dos dois lados.");
                Config.Gravar("mini_largura", Ui.N(tam / 10.0).Replace('.', ','));
                Config.Gravar("mini_sang", Ui.N(sang).Replace('.', ','));
                Config.Gravar("mini_alisar", Ui.N(alisar).Replace('.', ','));

                // a seleção vira a PEÇA
                var r = new Analise { Mini = true };
                using (new Cdr.Mm()) r.Rodar(sel);

                // ids únicos por geração
                int baseI = BaseMini + (++miniSeq) * 1000 + 500;
                foreach (var o in r.Objs) { o.I += baseI; foreach (var f in o.Folhas) f.Obj += baseI; }
                var novas = Encaixe.Montar(r.Objs).Where(p => p.NCorte > 0).OrderBy(p => p.X0).ToList();
                if (novas.Count == 0) throw new AvisoException("Não achei linha de corte na seleção.");

                // ToDictionary throws if two objects share the same I.
                var byI = r.Objs.ToDictionary(o => o.I);       // antes de qualquer await
                calculandoMini = true; IniciarCarga(novas.Count == 1 ? "Gerando o Mini Plate…" : "Gerando " + novas.Count + " Mini Plates…");
                await Respirar(); ProgressoCarga(0.05);

                int feitos = 0, n = 1;
                for (int i = 0; i < novas.Count; i++)
                {
                    var p = novas[i];
                    // nome da peça selecionada = nome do grupo/curva no CorelDRAW (só nome auto-gerado -> "Peça n")
                    string nmCdr = ""; try { nmCdr = (string)byI[p.Objs[0]].Shape.Name; } catch { }
                    // n advances only for fallback names, so numbering stays consecutive among
                    // unnamed pieces.
                    p.Nome = !string.IsNullOrWhiteSpace(nmCdr) && !nmCdr.StartsWith("Grupo") && !nmCdr.StartsWith("Group")
                             && !nmCdr.StartsWith("Curva") && !nmCdr.StartsWith("Curve") && !nmCdr.StartsWith("Mini Plate") ? nmCdr : "Peça " + (n++);
                    // With 4 pieces, the third gets f0 0.5 and fw 0.25.
                    double f0 = (double)i / novas.Count, fw = 1.0 / novas.Count;
                    if (await CriarMini(p, byI, tam, sang, alisar, f0, fw)) feitos++;
                }
                ProgressoCarga(1.0);
                // The flag is cleared before the zero-count throw, so finally does not call
                // PararCarga again.
                calculandoMini = false; PararCarga();
                logAberto = true; Abertos(); ListaLogos();
                if (res != null) Desenhar();                                // preview volta a mostrar as peças
                if (feitos == 0) throw new AvisoException("Não consegui montar o contorno do mini.");
                Aviso((feitos == 1 ? "Mini Plate criado" : feitos + " Mini Plates criados") + " ao lado da peça e colocado" + (feitos == 1 ? "" : "s") + " na lista."
                      + (res != null ? " Clique em Preencher sobras." : " Encaixe as peças e depois clique em Preencher sobras."), true);
            }
            catch (AvisoException ax) { Aviso(ax.Message, false); }
            catch (Exception ex) { Log.Erro("mini plate", ex); Aviso("Não consegui gerar o mini: " + ex.Message, false); }
            finally
            {
                // Runs only when an exception left the flag set; redraw errors are swallowed so
                // the earlier message stands.
                if (calculandoMini) { calculandoMini = false; PararCarga(); try { if (res != null) Desenhar(); else if (pecas.Any(q => q.Incluir)) DesenharOriginal(); } catch { } }
            }
        }
    }
}
