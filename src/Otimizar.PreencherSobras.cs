/*
 * Fills the empty space left on already-nested sheets with logos, then lists the logos with how
 * many of each were placed. PreencherSobras checks the inputs and saves the logo options. It turns
 * each sheet's placed pieces into shifted polygons and scales the logo shapes, then runs
 * Sobras.Preencher sheet by sheet on a background task, sending progress back through the
 * dispatcher. IniciarCarga, ProgressoCarga and PararCarga lock the buttons, drive the progress bar
 * and run the elapsed-time timer around that work. A result is kept only if res is still the
 * object captured at the start, and sobrasDe records which result the stored counts belong to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shapes;
using Controls = System.Windows.Controls;
using Path = System.Windows.Shapes.Path;

namespace BriveVo
{
    // ABA OTIMIZAR: sobras com logos.
    internal sealed partial class Otimizar : Ferramenta
    {
        // Logos das sobras, em lista.
        private void ListaLogos()
        {
            if (Raiz == null) return;
            StringBuilder s = new StringBuilder(
                "<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>");
            // Only logos whose EhMini matches the current ModoMini are listed, and n counts them
            // so the hint shows when the list is empty.
            bool minis = ModoMini; int n = 0;
            for (int i = 0; i < logos.Count; i++)
            {
                var lg = logos[i];
                if (EhMini(lg) != minis) continue;
                n++;
                // Counts are shown only when they belong to the current res and the index is in
                // range. For example, with sobrasCont {3,0} the first logo shows ×3 and the second
                // shows ×0 in the danger colour with the tooltip.
                string cont = sobrasCont != null && ReferenceEquals(sobrasDe, res) && i < sobrasCont.Length
                    ? "×" + sobrasCont[i] : "";
                bool zero = sobrasCont != null && ReferenceEquals(sobrasDe, res) && i < sobrasCont.Length && sobrasCont[i] == 0;
                s.Append(
                    "<Border Background='{DynamicResource CorCartao}' CornerRadius='8' Padding='8,6' Margin='0,0,0,6'><Grid><Grid.ColumnDefinitions>"
                    + "<ColumnDefinition Width='34'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>"
                    + "<Border Width='30' Height='24'>" + Miniatura(lg) + "</Border>"
                    + "<StackPanel Grid.Column='1' Margin='8,0' VerticalAlignment='Center'>"
                    + "<TextBlock Text='" + Ui.Esc(lg.Nome ?? ("Logo " + (i + 1))) + "' FontSize='12.5' TextTrimming='CharacterEllipsis'/>"
                    + "<TextBlock Text='" + Ui.Br(lg.W * EscalaLogo(lg) / 10.0, "0.0") + " × " + Ui.Br(lg.H * EscalaLogo(lg) / 10.0, "0.0")
                    + " cm' FontSize='11' Foreground='{DynamicResource CorSuave}'/></StackPanel>"
                    + "<TextBlock Grid.Column='2' Text='" + cont + "' FontSize='12.5' FontWeight='SemiBold' Foreground='" + (zero ? Estilos.Perigo : Estilos.Laranja) + "' VerticalAlignment='Center'"
                    + (zero ? " ToolTip='Não coube: diminua o logo ou o espaço entre logos'" : "") + "/></Grid></Border>");
            }
            s.Append("</StackPanel>");
            El("listaLogos").Content = Ui.Parse(s.ToString());
            El("txLogDica").Visibility = n == 0 ? Visibility.Visible : Visibility.Collapsed;
            // The total placed is used only while the counts belong to the current res; otherwise
            // it is 0.
            int nNoSobra = sobrasCont != null && ReferenceEquals(sobrasDe, res) ? sobrasCont.Sum() : 0;
            // Here minis are counted by the "Mini " name prefix, not by EhMini.
            int ml = logos.Count(l => l.Nome != null && l.Nome.StartsWith("Mini "));
            int mini = ml, log = logos.Count - ml;
            var uso = new List<string>();
            if (log > 0) uso.Add(log + (log == 1 ? " logo" : " logos"));
            if (mini > 0) uso.Add(mini + (mini == 1 ? " mini" : " minis"));
            // The summary is empty with no logos and shows the placed total when it is above 0.
            // Otherwise it reads like "2 logos · 1 mini".
            El("txLogResumo").Text = logos.Count == 0 ? "" : nNoSobra > 0 ? nNoSobra + " nas sobras" : string.Join(" · ", uso);
        }

        private void IniciarCarga(string texto)
        {
            // 1) trava tudo: ninguém mexe enquanto manda
            foreach (var b in BotoesCarga) { try { El(b).IsEnabled = false; } catch { } }
            // Stays true until PararCarga clears it.
            pulsarPrevia = true;
            // Prévia na hora: as cartelas já montadas seguem na tela.
            try { if (res != null && res.Cartelas.Count > 0) Desenhar(); else if (pecas != null && pecas.Any(x => x.Incluir)) DesenharOriginal(true); } catch { }
            // 2) a sobrinha APARECE JÁ
            try
            {
                // The bar restarts at 0 because ProgressoCarga only ever moves it forward.
                El("barra").Value = 0;
                El("barra").Visibility = Visibility.Visible;
            }
            catch { }
            var t0 = DateTime.Now;
            try { El("txMedida").Text = texto; El("txAprov").Text = ""; } catch { }
            // 3) Status
            Painel.Status(texto, Estilos.Laranja, true);
            // 4) conta o tempo no texto de baixo
            if (cargaRelogio is System.Windows.Threading.DispatcherTimer antigo) antigo.Stop();
            // Any earlier timer was stopped above. This one rewrites the text every 500 ms with
            // whole elapsed seconds, such as "… 3 s".
            var rel = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            rel.Tick += (s, e) =>
            {
                try { El("txMedida").Text = texto + " " + (int)(DateTime.Now - t0).TotalSeconds + " s"; } catch { }
            };
            rel.Start();
            // Kept so that PararCarga or the next IniciarCarga can stop it.
            cargaRelogio = rel;
        }

        private void ProgressoCarga(double f)
        {
            try
            {
                // Moves the bar forward only, capped at 1. With the bar at 0.4, a call with 0.3 is
                // ignored.
                if (f > (double)El("barra").Value) El("barra").Value = Math.Min(1, f);
            }
            catch { }
        }

        private void PararCarga()
        {
            if (cargaRelogio is System.Windows.Threading.DispatcherTimer t) { t.Stop(); cargaRelogio = null; }
            pulsarPrevia = false;
            try { El("barra").Visibility = Visibility.Collapsed; } catch { }
            foreach (var b in BotoesCarga)
            {
                // btAplicar is re-enabled only when a result exists; every other button is always
                // re-enabled.
                try { El(b).IsEnabled = b == "btAplicar" ? res != null : true; }
                catch { }
            }
        }
        private static Task Respirar() => Task.Delay(40);

        // Logos/sobras --------------------------------------------------------
        private async void PreencherSobras()
        {
            // Ignores the call while any nesting or fill calculation is running.
            if (rodando || calculandoSobras || calculandoMini) return;
            try
            {
                if (res == null || res.Cartelas.Count == 0)
                    throw new AvisoException("Encaixe as peças primeiro; depois preencha as sobras.");
                if (logos.Count == 0)
                    throw new AvisoException("Selecione os logos ou as peças do mini no CorelDRAW e clique em Usar seleção.");
                var o = LerOpcoesSeguro();
                // Negative spacing is treated as 0.
                double esp = Math.Max(0, o.Sp);
                double ta = TamanhoLogo();
                if (ta < 0.5) throw new AvisoException("Tamanho dos logos muito pequeno.");
                bool rep = Marcado("ckLogoRepetir"), gir = Marcado("ckLogoGirar");
                // The size is saved only outside mini mode, with its decimal point written as a
                // comma.
                if (!ModoMini) Config.Gravar("imp_logo_tam", Ui.N(ta).Replace('.', ','));
                Config.Gravar("imp_logo_rep", rep ? "1" : "0");
                Config.Gravar("imp_logo_gir", gir ? "1" : "0");
                // res is captured here and compared after the background work to detect a new
                // nesting.
                var esse = res; // só aplica se nada mudou enquanto trabalhava
                // Preparar o que rodar fora da UI (Task.Run): formas por cartela e dos logos.
                var cart = new List<KeyValuePair<double[], List<double[]>>>();
                foreach (var c in esse.Cartelas)
                {
                    // Each point is shifted by Dx−Ix and Dy−Iy. For example, Dx 10 and Ix 2 move x
                    // by 8.
                    double dx = c.Dx - c.Ix, dy = c.Dy - c.Iy;
                    var poly = new List<double[]>();
                    foreach (var it in c.Itens)
                    {
                        var p = pecas[it.Pi];
                        // Pieces without a Tudo shape use the rectangle from Encaixe.Retangulo.
                        var ponto = Geo.Transformar(p.Tudo ?? Encaixe.Retangulo(p), it.Rot, it.X, it.Y);
                        for (int k = 0; k < ponto.Length; k += 2) { ponto[k] += dx; ponto[k + 1] += dy; }
                        poly.Add(ponto);
                    }
                    cart.Add(new KeyValuePair<double[], List<double[]>>(new[] { c.Rw, c.Rh }, poly));
                }
                // The scales are computed once and reused for the shapes and for each placement's
                // Escala.
                double[] esc = logos.Select(p => EscalaLogo(p)).ToArray();
                var formasBase = logos.Select((p, i) => Escalar(p.Tudo ?? Encaixe.Retangulo(p), esc[i])).ToList();
                double mg = o.Mg; int nl = logos.Count;
                calculandoSobras = true;
                IniciarCarga("Procurando espaço para os logos…");
                // The dispatcher is captured on the UI thread so that progress from Task.Run can
                // be sent back to it.
                var disp = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                int nc = cart.Count;
                double ultimo = 0;
                Action<double> avanco = f =>
                {
                    // Skips updates smaller than 1% unless f has reached 1, and sends the rest to
                    // the UI thread asynchronously.
                    if (f - ultimo < 0.01 && f < 1) return;
                    ultimo = f;
                    disp.BeginInvoke(new Action(() => ProgressoCarga(f)));
                };
                var d = await Task.Run(() =>
                {
                    var total = new int[nl];
                    var mapa = new Dictionary<int, List<Sobras.Colocacao>>();
                    for (int i = 0; i < cart.Count; i++)
                    {
                        // sem repetir: logo já colocado fica fora das próximas cartelas
                        var forCart = formasBase.Select((f, k) => rep || total[k] <= 0 ? f : null).ToList();
                        int qq = i;
                        var col = Sobras.Preencher(cart[i].Key[0], cart[i].Key[1], mg, cart[i].Value, forCart,
                            esp, rep, gir, out var cont, 2000, f => avanco((qq + f) / nc));
                        // Per-sheet counts add into the totals that drive the no-repeat filter
                        // above.
                        for (int k = 0; k < cont.Length; k++) total[k] += cont[k];
                        foreach (var clg in col) clg.Escala = esc[clg.Logo];
                        // Only sheets that received placements get an entry in the map.
                        if (col.Count > 0) mapa[i] = col;
                    }
                    return new KeyValuePair<int[], Dictionary<int, List<Sobras.Colocacao>>>(total, mapa);
                });
                ProgressoCarga(1);
                // Returning here leaves calculandoSobras true, so the finally block stops the load
                // and redraws.
                if (!ReferenceEquals(res, esse)) return; // mudou enquanto trabalhava: descarta
                PararCarga();
                calculandoSobras = false;
                // Sets sobrasDe to the captured result so ListaLogos treats these counts as
                // current.
                sobras = d.Value; sobrasDe = esse; sobrasCont = d.Key;
                animarLogos = true;
                ListaLogos();
                Desenhar();
                int tot = d.Key.Sum();
                // Counts the logos that fit nowhere, which the message reports as ×0.
                int n0 = d.Key.Count(c => c == 0);
                Aviso(tot == 0 ? "Nada coube nas sobras. Diminua o tamanho dos logos ou dos minis."
                    : tot + (tot == 1 ? " colocado" : " colocados") + " nas sobras" + (n0 > 0 ? " · " + n0 + " não couberam (×0)" : "") + ". Confira e clique em APLICAR.", tot > 0);
            }
            catch (AvisoException ex) { Aviso(ex.Message, false); }
            catch (Exception ex) { Log.Erro("logos nas sobras", ex); Aviso("Não consegui preencher as sobras.", false); }
            finally
            {
                // Still true only after an exception or a discarded result. A successful run
                // already cleared it and stopped the load.
                if (calculandoSobras) // deu erro ou descartou: libera os botões
                {
                    calculandoSobras = false;
                    PararCarga();
                    try { if (res != null) Desenhar(); } catch { }
                }
            }
        }
    }
}
