/*
 * Builds the Mockup Fit tool panel and records two CorelDRAW selections: the source shapes and the
 * destination mockup shapes. Marcar stores each selection's StaticIDs and a thumbnail, and shows
 * its combined size in the panel. Mostrar redraws either side from the stored info and image path.
 * After a destination is marked, MoldesMockup turns the stored IDs back into shapes and reads
 * their page. It then passes every shape on the page's layers to ColetarMolde, along with a type
 * worked out from the layer name and the bounding box of the destination shapes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace BriveVo
{
    /// <summary>
    /// Mockup Fit: o usuário marca no CorelDRAW os moldes com a arte (origem) e o mockup da moto
    /// (destino); os moldes do mockup são achados pelas camadas da página (design, plásticos, moto).
    /// </summary>
    internal sealed partial class MockupFit : Ferramenta
    {
        public override string Titulo { get { return "Mockup Fit"; } }

        /// <summary>
        /// The panel markup is concatenated from helper strings: two halves side by side, then the
        /// apply button, then a plastics section that starts collapsed.
        /// </summary>
        protected override string Corpo
        {
            get
            {
                return
                    Xb.Secao("Peças", null, null, 0, false) +
                    "<UniformGrid Columns='2' Margin='-4,0,-4,0'>" +
                    ReplicaFit.Lado("Orig", "Moldes", "com a arte") +
                    ReplicaFit.Lado("Dest", "Mockup", "da moto") +
                    "</UniformGrid>" +
                    Xb.Linha(16, new string[] { Xb.Bt("btAplicar", "Aplicar no mockup", "pri", "mockup_fit", null, true) }) +
                    "<StackPanel Name='pnPlast' Visibility='Collapsed'>" +
                    Xb.Secao("Plásticos", null, null, 14, false) +
                    "<WrapPanel Name='wpPlast'/></StackPanel>";
            }
        }

        private const string Marca = "#010203";
        private const string NomeArte = "RastroMockup";
        /// <summary>
        /// These are thumbnail paths, and they stay null until that side is marked.
        /// </summary>
        private string imgOrig;
        private string imgDest;

        protected override void Ligar()
        {
            Clique("btOrig", new Action(() => Marcar(true)));
            Clique("btDest", new Action(() => Marcar(false)));
            Clique("btAplicar", new Action(Aplicar));
            // When IDs are already held, each side is redrawn, so the panel still shows them after
            // rebinding.
            if (orig.Count > 0) { Mostrar(true); }
            if (dest.Count > 0) { Mostrar(false); Plasticos(); }
        }

        private void Marcar(bool eOrig)
        {
            Cdr.ExigirDoc();
            List<object> sel = Cdr.Selecao();
            if (sel.Count == 0) { throw new AvisoException("Selecione no CorelDRAW primeiro."); }
            // StaticID is read through dynamic binding and cast to int, and it replaces that
            // side's whole ID list.
            List<int> ids = sel.Select(s => (int)((dynamic)s).StaticID).ToList();
            if (eOrig) { orig = ids; } else { dest = ids; }

            double x, y, w, h;
            using (Cdr.Mm listaS = new Cdr.Mm())
            {
                // All selected shapes go into one range so the box measures the whole selection,
                // not one shape.
                dynamic r = Cdr.App.CreateShapeRange();
                foreach (object s in sel) { r.Add(s); }
                Cdr.Caixa(r, out x, out y, out w, out h);
            }
            // Width and height are divided by ten before formatting; for example, w = 125 gives
            // 12.5.
            string info = Ui.Br(w / 10.0, "0.0") + " × " + Ui.Br(h / 10.0, "0.0") + " cm";
            string img = ReplicaFit.Miniatura(sel, eOrig ? "mko" : "mkd");
            if (eOrig) { infoOrig = info; imgOrig = img; }
            else { infoDest = info; imgDest = img; }
            Mostrar(eOrig);
            if (eOrig) { Painel.Status("Moldes com a arte definidos.", Estilos.Verde, false); }
            else
            {
                int n;
                // The status message depends on whether any shapes were found on design layers.
                using (Cdr.Mm listaD = new Cdr.Mm()) { n = MoldesMockup("design").Count; }
                Painel.Status(n > 0
                    ? "Mockup definido: " + n + " molde(s) na camada design."
                    : "Mockup definido (sem camada design: uso os moldes da seleção).", Estilos.Verde, false);
                Plasticos();
            }
        }

        private void Mostrar(bool eOrig)
        {
            string s = eOrig ? "Orig" : "Dest";
            string img = eOrig ? imgOrig : imgDest;
            // The text is always set, but the empty placeholder is hidden only when the image file
            // exists.
            El("info" + s).Text = eOrig ? infoOrig : infoDest;
            if (img != null && File.Exists(img))
            {
                El("img" + s).Content = Ui.Parse(
                    "<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
                    "xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Focusable='False'>" +
                    ReplicaFit.MiniXaml(img) + "</ContentControl>");
                El("vazio" + s).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>Nome de camada reconhecido; "" se não for design, plástico ou a moto do fundo.</summary>
        private static string TipoNome(string n)
        {
            // A null name becomes empty, so it falls through to the "" result.
            n = (n ?? "").Trim().ToLowerInvariant();
            // Design is checked first, so a name containing both "design" and "moto" counts as
            // design.
            if (n.Contains("design") || n.Contains("desenho")) { return "design"; }
            // Lower-casing makes both "Plásticos" and "plastico" start with "pl" and contain
            // "stic", so both give "plast".
            if (n.StartsWith("pl") && n.Contains("stic")) { return "plast"; }      // Plast / Plástico
            if (n.StartsWith("moto") || n.Contains("sombra") || n.StartsWith("luz") || n.Contains("brilho"))
            {
                return "outro";   // a moto (fundo clarinho do mockup)
            }
            return "";
        }

        /// <summary>Os moldes das camadas da página do mockup, coletados para o tipo pedido.</summary>
        private List<object> MoldesMockup(string tipo)
        {
            List<object> resultado = new List<object>();
            List<object> atuais = ReplicaFit.Achar(dest);
            // If none of the stored IDs resolve to shapes, there is no page to search.
            if (atuais.Count == 0) { return resultado; }
            // The union box starts inverted, so the first shape sets all four edges.
            double X0 = double.MaxValue, Y0 = double.MaxValue, X1 = double.MinValue, Y1 = double.MinValue;
            dynamic alvo = null;
            foreach (dynamic sh in atuais)
            {
                double x, y, w, h;
                Cdr.Caixa(sh, out x, out y, out w, out h);
                X0 = Math.Min(X0, x); Y0 = Math.Min(Y0, y); X1 = Math.Max(X1, x + w); Y1 = Math.Max(Y1, y + h);
                // The page comes from the last shape that exposes one; a failing read leaves the
                // earlier value in place.
                try { alvo = sh.Page; } catch { }
            }
            if (alvo == null) { return resultado; }
            foreach (dynamic ly in alvo.Layers)
            {
                string t = "";
                // If reading the name fails, the layer keeps an empty type and its shapes are
                // still passed on.
                try { t = TipoNome((string)ly.Name); } catch { }
                try
                {
                    foreach (dynamic sh in ly.Shapes)
                    {
                        ColetarMolde(sh, t, tipo, resultado, X0, Y0, X1, Y1);
                    }
                }
                catch { }
            }
            return resultado;
        }
    }
}
