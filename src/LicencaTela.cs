/*
 * Builds the licence screen as a XAML string from the current licence info, parses it and places
 * it in the 'conteudo' control, then wires its buttons to open the plans page, check the licence
 * again, sign in, or move the licence to this computer. Redesenhar is subscribed to Licenca.Mudou
 * in Ligar and AoAbrir and removed in AoFechar, so licence changes redraw the screen while it is
 * open. Verificar and Trazer share the ocupado flag, and both redraw in their finally blocks once
 * the awaited call ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    /// <summary>
    /// Tela da licença: o cartão de situação, os planos e o "Já assinei · verificar".
    /// </summary>
    internal sealed class LicencaTela : Ferramenta
    {
        /// <summary>
        /// Fallback plans shown when the licence info yields no plan with both a name and a price;
        /// each row holds name, price and period text.
        /// </summary>
        private static readonly string[][] PlanosPadrao = new[]
        {
            new[] { "Mensal", "R$ 27", "por mês" },
            new[] { "Anual", "R$ 97", "por ano" },
            new[] { "Vitalício", "R$ 257", "pagamento único" },
        };

        /// <summary>
        /// Set while a check or transfer is awaited, so further clicks on either button are ignored
        /// until the finally block clears it.
        /// </summary>
        private bool ocupado = false;

        public override string Titulo { get { return "Licença"; } }
        protected override string Corpo { get { return "<ContentControl Name='conteudo' Focusable='False'/>"; } }

        protected override void Ligar() { Licenca.Mudou += Redesenhar; }

        public override void AoFechar() { Licenca.Mudou -= Redesenhar; }

        public override void AoAbrir()
        {
            // Removing before adding leaves a single subscription even when Ligar has already
            // subscribed or AoAbrir runs again, so one change does not trigger several redraws.
            Licenca.Mudou -= Redesenhar;
            Licenca.Mudou += Redesenhar;
            Desenhar();
        }

        /// <summary>
        /// Skips drawing while Raiz is null.
        /// </summary>
        private void Redesenhar() { if (Raiz != null) Desenhar(); }

        internal static string Xaml(Licenca.Info i, bool liberado, bool logado)
        {
            // Not liberado gives red whatever the state; liberado in Tolerancia gives orange; any
            // other liberado state gives green.
            var cor = !liberado ? Estilos.Vermelho : i.Estado == Licenca.Estado.Tolerancia ? Estilos.Laranja : Estilos.Verde;

            var x = Xb.Cartao(
                "<Grid><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/></Grid.ColumnDefinitions>"
                + "<Ellipse Width='10' Height='10' Fill='" + cor + "' VerticalAlignment='Top' Margin='0,5,10,0'/>"
                + "<StackPanel Grid.Column='1'>"
                + "<TextBlock Text='" + Ui.Esc(Licenca.Resumo()) + "' FontSize='15' FontWeight='SemiBold' TextWrapping='Wrap'/>"
                + (string.IsNullOrEmpty(i.Mensagem) ? "" : "<TextBlock Text='" + Ui.Esc(i.Mensagem) + "' Style='{DynamicResource Dica}' Margin='0,4,0,0'/>")
                + "<TextBlock Text='" + Ui.Esc("Este computador: " + Licenca.Maquina) + "' Style='{DynamicResource Dica}' Margin='0,4,0,0'/>"
                + "</StackPanel></Grid>", "cdSituacao", "14", "0");

            // Both the state and liberado must agree: state Ativa with liberado false is not
            // active, so plans appear and the button reads "Já assinei · verificar".
            bool ativa = (i.Estado == Licenca.Estado.Ativa || i.Estado == Licenca.Estado.Tolerancia) && liberado;

            // Em dia não aparecem os planos.
            if (!ativa || i.Estado == Licenca.Estado.Tolerancia)
            {
                x += Xb.Secao("Planos", null, null, 14);

                var planos = new List<string[]>();
                foreach (Dictionary<string, object> p in i.Planos)
                {
                    var nome = Json.Texto(p, "nome");
                    var preco = Json.Texto(p, "preco");
                    var per = Json.Texto(p, "periodo");
                    // Entries missing a name or price are dropped; a missing period becomes an
                    // empty string.
                    if (!string.IsNullOrEmpty(nome) && !string.IsNullOrEmpty(preco)) planos.Add(new[] { nome, preco, per ?? "" });
                }
                if (planos.Count == 0) planos.AddRange(PlanosPadrao);

                foreach (var p in planos)
                {
                    x += "<Grid Margin='0,0,0,6'><Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>"
                        + "<TextBlock Text='" + Ui.Esc(p[0]) + "' FontSize='12.5' FontWeight='Medium'/>"
                        + "<TextBlock Grid.Column='1' FontSize='12.5'><Run Text='" + Ui.Esc(p[1]) + "' FontWeight='SemiBold' Foreground='" + Estilos.Laranja + "'/>"
                        + "<Run Text='" + Ui.Esc(" " + p[2]) + "' Foreground='" + Estilos.Suave + "'/></TextBlock></Grid>";
                }

                // In Tolerancia the plans section is shown too, but the button asks the user to
                // settle payment instead of subscribing.
                x += Xb.Linha(10,
                    Xb.Bt("btPlanos", i.Estado == Licenca.Estado.Tolerancia ? "Regularizar pagamento" : "Ver planos e assinar", "pri"));
            }

            // The transfer button appears only when the licence belongs to another machine and a
            // saved session exists.
            if (i.Estado == Licenca.Estado.OutraMaquina && logado)
            {
                x += Xb.Linha(8, Xb.Bt("btTrazer", "Usar neste computador", "sec"))
                     + Xb.Dica("A licença sai do outro computador e passa a valer neste. Você mesmo pode trocar quando precisar.");
            }

            x += Xb.Linha(8, Xb.Bt("btVerificar", ativa ? "Verificar agora" : "Já assinei · verificar", "sec"));

            if (!logado)
            {
                x += Xb.Dica("Para usar um plano pago, entre com a conta do site usada na compra.")
                     + Xb.Linha(8, Xb.Bt("btEntrar", "Entrar na conta", "sec"));
            }

            return x;
        }

        private void Desenhar()
        {
            var info = Licenca.Atual;
            // Counts as signed in only when the account object exists and reports a saved session.
            bool logado = ContaFerramenta.Wix != null && ContaFerramenta.Wix.TemSessaoSalva;

            // The generated fragment has no namespace declarations, so it is wrapped in a
            // StackPanel that declares the WPF XAML namespaces before parsing.
            object raiz = Ui.Parse("<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>"
                + Xaml(info, Licenca.Liberado, logado) + "</StackPanel>");

            Ui.Clique(raiz, "btPlanos", () => Process.Start(new ProcessStartInfo(Licenca.UrlPlanos) { UseShellExecute = true }));
            Ui.Clique(raiz, "btVerificar", Verificar);
            Ui.Clique(raiz, "btEntrar", delegate { Painel.Abrir(new ContaFerramenta()); });
            Ui.Clique(raiz, "btTrazer", Trazer);

            // Each draw replaces the whole previous tree, so handlers are wired again every time.
            El("conteudo").Content = raiz;
        }

        private async void Verificar()
        {
            if (ocupado) return;
            ocupado = true;
            try
            {
                Painel.Status("Verificando a licença...", Estilos.Laranja, true);
                await Licenca.VerificarAsync();
                // The summary is read after the await, so it reflects the freshly verified state.
                Painel.Aviso(Licenca.Resumo(), Licenca.Liberado);
            }
            finally { ocupado = false; Ui.Seguro("licença", Desenhar); }
        }

        private async void Trazer()
        {
            if (ocupado) return;
            // Confirmation comes before ocupado is set, so cancelling leaves the flag untouched.
            if (!Dialogo.Confirmar("Usar neste computador", "A licença deixa de valer no outro computador e passa a valer neste.", "Usar aqui", "cadeado")) return;

            ocupado = true;
            try
            {
                Painel.Status("Trazendo a licença para este computador...", Estilos.Laranja, true);
                await Licenca.AtivarAsync();
                Painel.Aviso(Licenca.Resumo(), Licenca.Liberado);
            }
            catch (Exception e)
            {
                // Failures are shown to the user as a negative notice instead of propagating out
                // of the async void handler.
                Painel.Aviso(e.Message, false);
            }
            finally { ocupado = false; Ui.Seguro("licença", Desenhar); }
        }
    }
}
