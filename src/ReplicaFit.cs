/*
 * Builds the Replica fit tool panel and handles choosing the pieces it works on. Corpo returns
 * markup for two piece cards (origin and destination), option checkboxes, a collapsible
 * adjustments block (scale and X/Y offset) and the action buttons. Ligar then wires those named
 * elements to handlers. Marcar reads the CorelDRAW selection, stores its StaticIDs as origin or
 * destination, and fills that card with a part count, size and thumbnail. The temPrevia flag ties
 * the handlers together: Botoes uses it to set button states and labels, and Marcar commits any
 * pending preview before changing a piece.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BriveVo
{
    internal sealed partial class ReplicaFit : Ferramenta
    {
        bool temPrevia;            // a réplica atual está desenhada e não foi confirmada
        /// <summary>
        /// Starts false, so the adjustments block is collapsed; btAbreAj flips it and Ajustes
        /// redraws from it.
        /// </summary>
        bool ajustesAbertos;

        /// <summary>
        /// Thumbnails made by Miniatura in Marcar, kept next to infoOrig/infoDest for the matching
        /// card.
        /// </summary>
        string imgOrig, imgDest;
        int variacao;              // qual das réplicas possíveis está na prévia
        int variacoes;             // quantas réplicas possíveis existem no total

        public override string Titulo { get { return "Replica fit"; } }

        protected override string Corpo
        {
            get
            {
                // Element names in this markup (btOrig, tbEsc, pnAjustes, txAjResumo, btReplicar…)
                // are the keys that Ligar, Ajustes and Botoes pass to El, so renaming one here
                // means renaming it there too.
                return Xb.Secao("Peças", null, null, 0, false)
                    + "<UniformGrid Columns='2' Margin='-4,0,-4,0'>" + Lado("Orig", "Origem", "com a arte") + Lado("Dest", "Destino", "molde vazio") + "</UniformGrid>"
                    + Xb.Secao("Opções", null, null, 14, false)
                    + "<StackPanel Margin='0,4,0,0'>"
                    + Xb.Check("ckFundo", "Copiar a cor de fundo", true, null)
                    + Xb.Check("ckSoltos", "Levar logos soltos", true, null)
                    + Xb.Check("ckEspelhar", "Espelhar (lado oposto)", false, null)
                    + "</StackPanel>"
                    + "<Button Name='btAbreAj' Style='{DynamicResource Link}' HorizontalContentAlignment='Stretch' Margin='0,10,0,0'><Grid><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions><TextBlock Text='MAIS AJUSTES' Style='{DynamicResource TituloSecao}'/><TextBlock Name='txAjResumo' Grid.Column='1' Margin='10,0' FontSize='11' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center'/><TextBlock Name='txAjSeta' Grid.Column='2' Text='▸' FontSize='13' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center'/></Grid></Button>"
                    + "<StackPanel Name='pnAjustes' Visibility='Collapsed' Margin='0,12,0,0'>"
                    + Xb.Um(Xb.Rot("Escala", null), Xb.Campo("tbEsc", "100", "%", 0, double.NaN, null), 12)
                    + Xb.Par(Xb.Rot("Mover X", null), Xb.Campo("tbDx", "0", "mm", 0, double.NaN, null), Xb.Rot("Mover Y", null), Xb.Campo("tbDy", "0", "mm", 0, double.NaN, null), 0)
                    + "</StackPanel>"
                    + Xb.Linha(16, Xb.Bt("btReplicar", "Replicar", "pri", "replica_fit", null, true))
                    + Xb.Linha(Xb.Bt("btDesfazer", "Desfazer", "sec", "voltar", null, false), Xb.Bt("btConfirmar", "Confirmar", "sec", "aplicar", null, false));
            }
        }

        /// <summary>
        /// The suffix n builds the names imgN, vazioN, infoN and btN; for example "Orig" yields
        /// btOrig, which Ligar binds to Marcar(true).
        /// </summary>
        internal static string Lado(string n, string titulo, string sub)
        {
            return "<Border Style='{DynamicResource Cartao}' Margin='4' Padding='10'><StackPanel>"
                + "<Border Height='76' CornerRadius='6' Background='{DynamicResource CorPrevia}' Margin='0,0,0,8'><Grid>"
                + "<ContentControl Name='img" + n + "' Focusable='False' Margin='6'/>"
                + "<TextBlock Name='vazio" + n + "' Text='—' Foreground='" + Estilos.Apagado + "' HorizontalAlignment='Center' VerticalAlignment='Center'/>"
                + "</Grid></Border>"
                + "<TextBlock Text='" + titulo + "' FontSize='12.5' FontWeight='SemiBold'/>"
                + "<TextBlock Name='info" + n + "' Text='" + sub + "' FontSize='11' Foreground='{DynamicResource CorSuave}' TextTrimming='CharacterEllipsis' Margin='0,1,0,8'/>"
                + Xb.Bt("bt" + n, "Usar seleção", "sec", null, null, true)
                + "</StackPanel></Border>";
        }

        protected override void Ligar()
        {
            Clique("btOrig", () => Marcar(true));
            Clique("btDest", () => Marcar(false));
            Clique("btReplicar", Replicar);
            Clique("btDesfazer", () => { Desfazer(); Aviso("Réplica removida.", null); Botoes(); });
            Clique("btConfirmar", () => { Confirmar(); Aviso("Réplica confirmada.", true); Botoes(); });
            Clique("btAbreAj", () => { ajustesAbertos = !ajustesAbertos; Ajustes(); });
            // Each field refreshes the collapsed summary when it loses focus, not on every
            // keystroke.
            foreach (string c in new[] { "tbEsc", "tbDx", "tbDy" })
            {
                dynamic cmp = El(c);
                cmp.LostFocus += new RoutedEventHandler((object o, RoutedEventArgs e) => Ajustes());
            }
            // Brings the panel and buttons in line with the current fields; pieces already stored
            // in orig or dest are redrawn on their cards.
            Ajustes();
            Botoes();
            if (orig.Count > 0) Mostrar(true);
            if (dest.Count > 0) Mostrar(false);
        }

        void Ajustes()
        {
            El("pnAjustes").Visibility = ajustesAbertos ? Visibility.Visible : Visibility.Collapsed;
            El("txAjSeta").Text = ajustesAbertos ? "▾" : "▸";
            // When collapsed, the summary shows the scale text plus "%" and appends " · movido" if
            // either offset is nonzero, e.g. tbEsc "95" with tbDx 2 gives "95% · movido".
            El("txAjResumo").Text = ajustesAbertos ? ""
                : (string)El("tbEsc").Text + "%" + (Num("tbDx", 0) != 0 || Num("tbDy", 0) != 0 ? " · movido" : "");
        }

        void Botoes()
        {
            El("btDesfazer").IsEnabled = temPrevia;
            El("btConfirmar").IsEnabled = temPrevia;
            // While a preview exists, the same button is labelled as redo and offers another
            // variant.
            TextoBotao("btReplicar", temPrevia ? "REFAZER" : "REPLICAR");
            try { El("btReplicar").ToolTip = temPrevia ? "Troca a prévia por outra versão da réplica (da mais parecida com a origem para a menos)" : null; }
            catch { }
        }

        // troca o texto do botão (o texto fica num TextBlock dentro dele)
        void TextoBotao(string nome, string texto)
        {
            try
            {
                var b = El(nome);
                var cont = b.Content;
                // Content may be a TextBlock itself or a panel holding one; only the first
                // TextBlock found is changed, and any other shape throws inside the try, leaving
                // the label as it was.
                if (cont != null && cont.GetType().Name == "TextBlock") { cont.Text = texto; return; }
                foreach (dynamic x in (System.Collections.IEnumerable)cont.Children)
                    if (x != null && x.GetType().Name == "TextBlock") { x.Text = texto; return; }
            }
            catch { }
        }

        void Marcar(bool eOrig)
        {
            Cdr.ExigirDoc();
            var sel = Cdr.Selecao();
            // An empty selection stops here with a user-facing warning before any state changes.
            if (sel.Count == 0) throw new AvisoException("Selecione a peça no CorelDRAW.");
            var ids = sel.Select(s => (int)s.StaticID).ToList();

            double x0, y0, x1, y1;
            List<dynamic> bases;
            using (new Cdr.Mm())
            {
                bases = BasesDe(ids, eOrig);
                // If no base is recognised, the method aborts before orig, dest or the card info
                // are touched, so the earlier choice survives.
                if (bases.Count == 0) throw new AvisoException("Peça não reconhecida na seleção.");
                Uniao(bases, out x0, out y0, out x1, out y1);
            }
            // A pending preview is committed, not discarded, before the piece it was built from is
            // replaced.
            if (temPrevia) Confirmar();
            if (eOrig) orig = ids; else dest = ids;
            // The union extents are divided by 10 and labelled cm; for example 2 bases spanning
            // 250 × 120 give "2 partes · 25.0 × 12.0 cm" (decimal format per Ui.Br), and a single
            // base gives "1 parte".
            string info = bases.Count + (bases.Count > 1 ? " partes" : " parte") + " · "
                + Ui.Br((x1 - x0) / 10.0, "0.0") + " × " + Ui.Br((y1 - y0) / 10.0, "0.0") + " cm";
            string img = Miniatura(sel, eOrig ? "o" : "d");
            if (eOrig) { infoOrig = info; imgOrig = img; } else { infoDest = info; imgDest = img; }
            Mostrar(eOrig);
            Painel.Status(eOrig ? "Origem definida." : "Destino definido.", Estilos.Verde, false);
            // Refreshes the buttons, since the call at 119 may have cleared the preview.
            Botoes();
        }

    }
}
