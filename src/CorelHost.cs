/*
 * Wraps a late-bound CorelDRAW application object, exposing its version and a selection-changed
 * event. The host raises no such event, so a 450 ms dispatcher timer samples the active selection
 * into a signature string and notifies subscribers only when it differs. The timer runs only while
 * handlers are attached.
 */
using System;
using System.Windows.Threading;

namespace BriveVo
{
    /// <summary>
    /// Ponte fina com o CorelDRAW: app, selecao ativa e versao, por late binding.
    /// </summary>
    internal sealed class CorelHost
    {
        public readonly dynamic App;
        private readonly DispatcherTimer relogio;
        private Action selecaoMudou;
        private string assinatura = "";

        public CorelHost(object app)
        {
            App = app;
            // With a null app no timer is created, so the event accessors only touch the delegate.
            if (App == null) { return; }
            Cdr.App = App;
            // o CorelDRAW nao avisa quando o objeto selecionado muda: observa por amostragem
            relogio = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(450) };
            relogio.Tick += (s, e) => Conferir();
        }

        private void Conferir()
        {
            string assin;
            try
            {
                if (!Cdr.TemDoc)
                {
                    assin = "-";
                }
                else
                {
                    dynamic sel = App.ActiveSelectionRange;
                    int n = sel.Count;
                    // Signature is count plus first and last StaticID, e.g. three shapes with IDs
                    // 7 and 12 give "3:7:12", one gives "1:7:", none gives "0:".
                    assin = n + ":" + (n > 0 ? (string)(Cdr.Item(sel, 1).StaticID + "")
                                + ":" + (n > 1 ? Cdr.Item(sel, n).StaticID + "" : "") : "");
                }
            }
            catch { assin = "?"; }
            if (assin == assinatura) { return; }
            assinatura = assin;
            // The local copy keeps a concurrent removal from nulling the delegate between check
            // and call.
            var cb = selecaoMudou;
            if (cb != null) { Ui.Seguro("selecao", cb); }
        }

        public event Action SelecaoMudou
        {
            add
            {
                selecaoMudou += value;
                // No sampled signature is empty, so clearing it makes the first tick always
                // notify.
                if (relogio != null && !relogio.IsEnabled) { assinatura = ""; relogio.Start(); }
            }
            remove
            {
                selecaoMudou -= value;
                if (selecaoMudou == null && relogio != null) { relogio.Stop(); }
            }
        }

        public bool Ok { get { return App != null; } }

        public int VersaoMaior
        {
            get { try { return (int)App.VersionMajor; } catch { return 0; } }
        }

        public string VersaoCurta()
        {
            try { return App.VersionMajor + "." + App.VersionMinor; }
            catch { return ""; }
        }
    }
}
