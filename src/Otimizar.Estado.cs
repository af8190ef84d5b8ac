/*
 * Drives the optimiser panel's state: opening the tool, starting a new selection, and refreshing
 * buttons and alerts from the loaded pieces and the nesting result. AoAbrir and NovaSelecao do
 * nothing while a run is in progress. Otherwise they either read the CorelDRAW selection through
 * LerComCarga or reset to the idle "pronto" state. Estado is where buttons are enabled from the
 * busy flag and from whether res exists, and when idle it also rebuilds the list, alerts and
 * drawing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        // Preenche largura e altura (em cm) com o tamanho da página ativa do CorelDRAW.
        void UsarPagina()
        {
            Cdr.ExigirDoc();
            using (new Cdr.Mm())
            {
                // A page width of 297 becomes 29.7, and the "0.#" format keeps at most one
                // decimal.
                dynamic doc = Cdr.App.ActivePage; El("tbW").Text = Ui.Br((double)doc.SizeWidth / 10d, "0.#"); El("tbH").Text = Ui.Br((double)doc.SizeHeight / 10d, "0.#");
            }
        }
        public override void AoAbrir()
        {
            AbrirJanela();
            if (rodando) return;
            bool novoPedido = false;
            // Reads again only when the selection is not empty and either no pieces are loaded or
            // there is no result and the signature changed. Any exception leaves this false, so
            // the panel just shows as ready.
            try { novoPedido = Cdr.TemDoc && Cdr.Selecao().Count > 0 && (pecas.Count == 0 || (res == null && Assinatura() != assinatura)); } catch { }
            // An automatic read: recognised pieces get their remembered nesting back (Recuperar).
            if (novoPedido) LerComCarga(false); else Estado("pronto"); Vigiar();
        }
        void NovaSelecao()
        {
            if (rodando) return;
            // The previous result and its related flags are dropped before anything is read.
            res = null; cartela = 0; mostrarPerto = false; memArq = null;
            Cdr.ExigirDoc();
            if (Cdr.Selecao().Count == 0)
            { pecas = new List<Peca>(); objs = new List<Objeto>(); guiasCache.Clear(); PerguntaSemCorte(0); Estado("pronto"); Painel.Status("Selecione as peças da nova cartela no CorelDRAW e clique em Nova seleção (ou Atualizar).", Estilos.Suave, false); return; }
            LerComCarga(true);
        }
        void Estado(string e)
        {
            // Any state other than "rodando" counts as idle.
            bool ocupado = e == "rodando";
            El("btEncaixar").IsEnabled = !ocupado; El("btParar").Visibility = ocupado ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; El("btNova").Visibility = ocupado ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible; El("btParar").IsEnabled = ocupado;
            // Apply and Save need both an idle panel and an existing result.
            El("btAplicar").IsEnabled = El("btSalvar").IsEnabled = !ocupado && res != null; El("btAtualizar").IsEnabled = !ocupado; El("barra").Visibility = ocupado ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            El("txPecas").Text = pecas.Count == 0 ? "Nenhuma peça" : (pecas.Count + (pecas.Count == 1 ? " peça" : " peças"));
            try { El("txBtEnc").Text = res != null ? "REFAZER" : "ENCAIXAR"; } catch { }
            if (!ocupado)
            {
                Lista(); Alertas();
                // Shows the nesting when there is one, otherwise the configuration preview.
                if (res != null) Desenhar(); else PreviaConfig();
                AtualizarCkGuias(); ListaLogos();
            }
            DefinirSub(Sub);
        }
        void Alertas()
        {
            var sb = new List<string>();
            if (res != null && res.Pertos.Count > 0) sb.Add(res.Pertos.Count + (res.Pertos.Count == 1 ? " par de cortes muito perto" : " pares de cortes muito perto"));
            if (res != null && res.Fora.Count > 0) sb.Add(res.Fora.Count + (res.Fora.Count == 1 ? " peça não coube" : " peças não couberam"));
            El("pnAlerta").Visibility = sb.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // With 2 close pairs and 1 piece left out, the text reads "2 pares de cortes muito
            // perto · 1 peça não coube". The show-close button depends only on close pairs.
            El("txAlerta").Text = string.Join(" · ", sb); El("btMostrarPerto").Visibility = (res != null && res.Pertos.Count > 0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
        void Analisar() => Analisar(true);
    }
}
