using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        // ---------- leitura das peças (com carga visual) ----------

        private async void LerComCarga(bool novo)
        {
            // Guards against re-entry: the timer can tick again during the await below, and this
            // async void method must not start a second read.
            if (lendo || rodando) return;
            lendo = true;
            try
            {
                PerguntaSemCorte(0);
                try { El("desenho").Content = null; El("pnLendo").Visibility = Visibility.Visible; }
                catch { }
                await Task.Delay(60); // deixa o painel aparecer antes do trabalho pesado

                // A new read drops the previous result; with res back to null the watcher can
                // resume its checks.
                if (novo) { res = null; cartela = 0; mostrarPerto = false; memArq = null; }
                Analisar(novo);
            }
            catch (AvisoException a)
            {
                Painel.Status(a.Message, Estilos.Laranja);
                PreviaConfig();
            }
            catch (Exception ex)
            {
                Log.Erro("ler peças", ex);
                Painel.Status("Não consegui ler as peças selecionadas.", Estilos.Laranja);
                PreviaConfig();
            }
            finally
            {
                // Reset in finally so a failed read never leaves the watcher and later reads
                // blocked.
                lendo = false;
                try { El("pnLendo").Visibility = Visibility.Collapsed; }
                catch { }
            }
        }

        // ---------- vigia: olha o próprio desenho sozinho ----------

        private void Vigiar()
        {
            // só um vigia: ligar de cada vez anima o timer mais rápido
            if (vigia != null) return;

            vigia = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(800) };
            ((DispatcherTimer)vigia).Tick += (o, e) =>
            {
                try
                {
                    // janela fechada ou escondida: pausa, sem ler nada
                    if (janela == null || !(bool)janela.IsVisible) return;
                    // The watcher stays idle while any work is running or a result is on screen.
                    if (lendo || rodando || calculandoMini || calculandoSobras || ocupado || res != null || logAberto) return;
                    if (!Cdr.TemDoc) return;

                    string mudou = Assinatura();
                    // An empty signature or an unchanged one means there is nothing new to read.
                    if (mudou.Length == 0 || mudou == assinatura) return;

                    // numa página de cartela não relê a seleção
                    // A null page name counts as empty, so it never matches the prefix.
                    if (((string)Cdr.App.ActivePage.Name ?? "").StartsWith(Prefixo)) return;

                    // An automatic read of a new selection: remembered pieces get their nesting back.
                    LerComCarga(false);
                }
                catch { }
            };
            ((DispatcherTimer)vigia).Start();
        }


        // mostra/esconde o aviso de peças sem corte
        private void PerguntaSemCorte(int semCorte)
        {
            try
            {
                El("pnSemCorte").Visibility = semCorte > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex) { Log.Erro("pergunta sem corte", ex); }
        }

        private bool TemSangria(Peca p)
        {
            // Ids with no matching object are skipped, and empty Objs yields false.
            foreach (int id in p.Objs)
            {
                var o = objs.FirstOrDefault(x => x.I == id);
                if (o != null && o.Shape != null && NomeSangria(o.Shape, 0)) return true;
            }
            return false;
        }
    }
}
