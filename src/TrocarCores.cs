/*
 * Builds the color-swap tool panel and wires its buttons to CorelDRAW. The user picks a scope
 * (selection or project), then picks the color to replace from the list of colors found. The
 * palette opened by NOVA COR or Inverter returns the new color, which is applied at once through
 * Trocar. Highlighting of the two color cards is driven by alvoNova and redrawn by Marcar. AoAbrir
 * subscribes to selection changes once and relists; AoFechar increments geracao and stops any
 * reading in progress.
 */
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    /// <summary>
    /// Troca cores em todo o arquivo (ou só na seleção).
    /// </summary>
    internal sealed partial class TrocarCores : Ferramenta
    {
        /// <summary>
        /// The color to be replaced; EscolherNova and Inverter throw a warning while it is null.
        /// </summary>
        private Cor atual;
        /// <summary>
        /// Last palette result; a cancelled pick leaves the previous value untouched.
        /// </summary>
        private dynamic novaCorel;
        /// <summary>
        /// Chooses which card Marcar paints orange: true only while the palette is open, reset in
        /// each finally.
        /// </summary>
        private bool alvoNova;
        /// <summary>
        /// Keeps SelecaoMudou subscribed only once, so reopening the tab does not stack handlers
        /// that would relist several times per change.
        /// </summary>
        private bool ligado;
        private int geracao;
        /// <summary>
        /// While true, EscolherNova and Inverter return without doing anything.
        /// </summary>
        private bool lendo;
        private dynamic txCarga;
        private dynamic barCarga;

        public override string Titulo => "Trocar cores";

        /// <summary>
        /// Element names in this XAML (rbSel, rbDoc, btAtual, btNova, btPermutar, btAtualizar) must
        /// match the names looked up by El, Clique and Marcar.
        /// </summary>
        protected override string Corpo =>
            Xb.Seletor("esc", new[] { "rbSel", "rbDoc" }, new[] { "Seleção", "Projeto" }) +
            Xb.Secao("Cores encontradas", "", "txLista", 14) +
            Xb.Cartao("<WrapPanel Name='lista' MinHeight='30'/>", null, "14,14,6,8") +
            @"<Grid Margin='0,14,0,0'>
  <Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width='36'/><ColumnDefinition/></Grid.ColumnDefinitions>
  <Button Name='btAtual' Style='{DynamicResource CartaoBt}' BorderBrush='{DynamicResource CorLaranja}' ToolTip='Cor que vai ser trocada (escolha na lista)'>
    <StackPanel><TextBlock Text='COR ATUAL' Style='{DynamicResource Rotulo}'/><Border Name='swAtual' Height='34' CornerRadius='7' Margin='0,8,0,8' Background='{DynamicResource CorBotao}'/><TextBlock Name='txAtual' Text='Escolha na lista' FontSize='11' FontWeight='Medium' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap'/></StackPanel>
  </Button>
  <Border Grid.Column='1' HorizontalAlignment='Center' VerticalAlignment='Center'>" + Icones.Xaml("seta_dir", 18, Estilos.Laranja, Estilos.Fundo) + @"</Border>
  <Button Name='btNova' Grid.Column='2' Style='{DynamicResource CartaoBt}' ToolTip='Abre a paleta do CorelDRAW (CMYK, RGB ou spot): escolheu, a cor atual já é trocada (Ctrl+Z desfaz)'>
    <StackPanel><TextBlock Text='NOVA COR' Style='{DynamicResource Rotulo}'/><Border Name='swNova' Height='34' CornerRadius='7' Margin='0,8,0,8' Background='{DynamicResource CorBotao}'/><TextBlock Name='txNova' Text='Clique para escolher' FontSize='11' FontWeight='Medium' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap'/></StackPanel>
  </Button>
</Grid>" +
            Xb.Linha(14, Xb.Bt("btPermutar", "Inverter", "sec", dica: "Abre a paleta: a cor atual vira a escolhida e a escolhida (se já estiver no arquivo) vira a atual")) +
            Xb.Linha(8, Xb.Bt("btAtualizar", "Ler cores de novo", "sec", dica: "Use quando você alterou cores direto no CorelDRAW: a lista não percebe sozinha mudança de cor sem mudar a seleção")) +
            Xb.Info("Clique numa cor da lista e depois em NOVA COR: escolheu na paleta, já troca. Ctrl+Z desfaz. A linha de corte e as linhas guia ficam de fora.");

        protected override void Ligar()
        {
            foreach (var nome in new[] { "rbSel", "rbDoc" })
            {
                dynamic r = El(nome);
                var ehSel = nome == "rbSel";
                // ehSel is computed per iteration, so each radio button sets its own scope: "sel"
                // or "doc".
                r.Checked += new RoutedEventHandler((s, e2) => Ui.Seguro("escopo", () => { escopo = ehSel ? "sel" : "doc"; Listar(); }));
            }
            // Clicking the current-color card only moves the orange border back to it.
            Clique("btAtual", () => { alvoNova = false; Marcar(); });
            Clique("btNova", EscolherNova);
            Clique("btPermutar", Inverter);
            Clique("btAtualizar", Listar);
        }

        public override void AoAbrir()
        {
            if (!ligado)
            {
                Painel.Corel.SelecaoMudou += AoMudarSelecao;
                ligado = true;
            }
            Listar();
        }

        /// <summary>
        /// Clearing lendo here lets the pick buttons work again after the tab is reopened.
        /// </summary>
        public override void AoFechar() { geracao++; PararLeitura(); lendo = false; }

        /// <summary>
        /// In project scope a selection change is ignored; the list is refreshed with the reread
        /// button.
        /// </summary>
        private void AoMudarSelecao() { if (escopo == "sel" && Visivel()) Listar(); }

        /// <summary>True se a aba está visível.</summary>
        private bool Visivel()
        {
            // Any failure reading IsVisible counts as hidden, so no relisting happens.
            try { return (bool)Raiz.IsVisible; } catch { return false; }
        }

        private void EscolherNova()
        {
            Cdr.ExigirDoc();
            if (lendo) return;
            if (atual == null) throw new AvisoException("Clique primeiro numa cor da lista (a cor que vai ser trocada).");
            alvoNova = true;
            Marcar();
            try
            {
                dynamic res = Cdr.Escolher(atual.Amostra);
                // A cancel returns early, but the finally block still restores the highlight.
                if (res == null) return; // cancelou
                novaCorel = res;
                Desenhar();
                // False is the plain replace; Inverter passes true.
                Trocar(false);
            }
            finally { alvoNova = false; try { Marcar(); } catch { } }
        }

        private void Inverter()
        {
            Cdr.ExigirDoc();
            if (lendo) return;
            if (atual == null) throw new AvisoException("Clique primeiro numa cor da lista.");
            alvoNova = true;
            Marcar();
            try
            {
                dynamic res = Cdr.Escolher(atual.Amostra);
                if (res == null) return;
                novaCorel = res;
                Desenhar();
                Trocar(true);
            }
            finally { alvoNova = false; try { Marcar(); } catch { } }
        }

        private void Marcar()
        {
            // The orange border marks the card being chosen. For example, alvoNova true makes
            // btNova orange and btAtual the neutral line color.
            El("btAtual").BorderBrush = Ui.Pincel(alvoNova ? Estilos.Linha : Estilos.Laranja);
            El("btNova").BorderBrush = Ui.Pincel(alvoNova ? Estilos.Laranja : Estilos.Linha);
        }
    }
}
