/*
 * Encodes the typed or pasted text as a QR code, shows a live vector preview and, on request,
 * draws it as one black curve in the open CorelDRAW document. Each text or level change runs
 * Previa, which regenerates the code and caches it in atual. Gerar reuses that cache, or
 * regenerates it when the cache is empty. The preview path and the document curve both come from
 * the same QrGen.Contornos polygons in module units: the preview scales them with a Viewbox, and
 * Gerar scales them by the module size in millimetres.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace BriveVo
{
    // =====================================================================
    //  Ferramenta que GERA um QR Code em vetor — por dentro do CorelDRAW, sem
    //  site nem app. O QR é desenhado como vetor: um único caminho com os
    //  contornos dos módulos escuros (externo + furos), que par a par resolvem
    //  os furos sem booleanas.
    // =====================================================================
    internal sealed class QrCodeFerramenta : Ferramenta
    {
        /// <summary>
        /// The order must follow the numeric values of QrGen.Nivel, because Nivel() casts the combo
        /// index to that enum and Previa indexes this array with (int)atual.Correcao.
        /// </summary>
        private static readonly string[] Niveis = { "7%", "15%", "25%", "30%" };
        /// <summary>
        /// Previa sets this to null first, so it never outlives a failed or empty generation.
        /// </summary>
        private QrGen atual;   // o último gerado, valendo até o link mudar

        public override string Titulo { get { return "QR Code"; } }

        protected override string Corpo
        {
            get
            {
                // The Name attributes here are the keys that El looks up in the other methods, so
                // a rename has to change both places. SelectedIndex='1' matches the default of 1
                // in Nivel().
                return Xb.Um(Xb.Rot("Link ou texto"),
                        "<TextBox Name='tbLink' Height='60' TextWrapping='Wrap' AcceptsReturn='False' VerticalContentAlignment='Top' Padding='10,8,10,8'/>",
                        10) +
                    "<Border Background='#ffffff' CornerRadius='10' Width='168' Height='168' HorizontalAlignment='Center' Padding='12' Margin='0,2,0,6'>" +
                    "<Grid><ContentControl Name='previa' Focusable='False'/>" +
                    "<TextBlock Name='txVazio' Text='O QR aparece aqui' Foreground='#9a958f' FontSize='11' HorizontalAlignment='Center' VerticalAlignment='Center'/></Grid></Border>" +
                    "<TextBlock Name='txInfo' FontSize='11' Foreground='{DynamicResource CorSuave}' HorizontalAlignment='Center' Margin='0,0,0,12'/>" +
                    Xb.Par(Xb.Rot("Tamanho"), Xb.Campo("tbTam", "30", "mm"),
                           Xb.Rot("Correção"), "<ComboBox Name='cbNivel' SelectedIndex='1'>" +
                               string.Join("", Array.ConvertAll(Niveis, n => "<ComboBoxItem Content='" + n + "'/>")) + "</ComboBox>") +
                    "<Grid Margin='0,4,0,0'><TextBlock Text='Fundo branco' VerticalAlignment='Center'/>" +
                    Xb.Chave("ckFundo", false).Replace("VerticalAlignment='Center'", "HorizontalAlignment='Right' VerticalAlignment='Center'") + "</Grid>" +
                    Xb.Linha(14, Xb.Bt("btGerar", "Gerar QR Code", "pri", "qr_code"));
            }
        }

        protected override void Ligar()
        {
            // Each keystroke and each level change rebuilds the preview, so atual stays in step
            // with the current text and level.
            dynamic tb = El("tbLink"); tb.TextChanged += new System.Windows.Controls.TextChangedEventHandler((object o, System.Windows.Controls.TextChangedEventArgs e) => Ui.Seguro("qr", Previa));
            El("cbNivel").SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler((object o, System.Windows.Controls.SelectionChangedEventArgs e) => Ui.Seguro("qr", Previa));
            Clique("btGerar", Gerar);
        }

        public override void AoAbrir()
        {
            // Se tem link na área de transferência e o campo está vazio, já vem
            // preenchido.
            try
            {
                // The clipboard type is resolved by name. If it cannot be resolved, t is null and
                // nothing is filled in; any exception is swallowed, so opening never fails because
                // of the clipboard.
                Type t = Type.GetType("System.Windows.Clipboard, PresentationCore");
                if (t != null && ((string)El("tbLink").Text ?? "").Length == 0 && (bool)t.GetMethod("ContainsText", Type.EmptyTypes).Invoke(null, null))
                {
                    string txt = ((string)t.GetMethod("GetText", Type.EmptyTypes).Invoke(null, null) ?? "").Trim();
                    if (txt.Length < 600 && (txt.StartsWith("http", StringComparison.OrdinalIgnoreCase) || txt.StartsWith("www.", StringComparison.OrdinalIgnoreCase)))
                        El("tbLink").Text = txt;
                }
            }
            catch { }
            // Runs in every case, so the preview matches whatever text the box holds.
            Previa();
        }

        private QrGen.Nivel Nivel()
        {
            int i = 1;
            try { i = (int)El("cbNivel").SelectedIndex; } catch { }
            // The index is clamped to 0..3. A missing selection (-1) becomes 0, and a failed read
            // keeps 1.
            return (QrGen.Nivel)Math.Max(0, Math.Min(3, i));
        }

        private void Previa()
        {
            string txt = ((string)El("tbLink").Text ?? "").Trim();
            atual = null;
            if (txt.Length == 0)
            {
                El("previa").Content = null; El("txVazio").Visibility = System.Windows.Visibility.Visible; El("txInfo").Text = "";
                return;
            }
            // The ArgumentException is treated as text too large to fit in a QR code.
            try { atual = QrGen.Gerar(txt, Nivel()); }
            catch (ArgumentException) { El("previa").Content = null; El("txVazio").Visibility = System.Windows.Visibility.Collapsed; El("txInfo").Text = "Texto grande demais para um QR Code."; return; }

            El("txVazio").Visibility = System.Windows.Visibility.Collapsed;
            int n = atual.Tamanho;
            // The canvas is n by n in module units, and the Viewbox scales it uniformly into the
            // fixed-size white border.
            El("previa").Content = Ui.Parse("<Viewbox xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Stretch='Uniform'>" +
                "<Canvas Width='" + n + "' Height='" + n + "'><Path Fill='#111111' Data='" + Caminho(atual) + "'/></Canvas></Viewbox>");
            // The note appears only when the generator reports a correction level different from
            // the one requested, and it names the level actually used.
            El("txInfo").Text = n + " × " + n + " módulos" + (atual.Correcao != Nivel() ? " · correção " + Niveis[(int)atual.Correcao] + " (cabe no mesmo tamanho)" : "");
        }

        // Todo o contorno num caminho só, em par/ímpar (F0): "quadrado dentro
        // do quadrado" vira anel, sem boolean nenhum.
        private static string Caminho(QrGen q)
        {
            var s = new StringBuilder("F0 ");
            foreach (List<int[]> poly in q.Contornos())
            {
                // Each polygon becomes one closed figure. For example, the points (0,0) (1,0)
                // (1,1) (0,1) produce "M0,0 L1,0 L1,1 L0,1 Z".
                for (int i = 0; i < poly.Count; i++)
                    s.Append(i == 0 ? "M" : "L").Append(poly[i][0]).Append(',').Append(poly[i][1]).Append(' ');
                s.Append("Z ");
            }
            return s.ToString();
        }

        private void Gerar()
        {
            string txt = ((string)El("tbLink").Text ?? "").Trim();
            if (txt.Length == 0) throw new AvisoException("Cole um link ou digite um texto.");
            // Falls back to a fresh generation when Previa left atual null.
            QrGen q = atual ?? QrGen.Gerar(txt, Nivel());
            double tam = Num("tbTam", 30);
            // Sizes are in millimetres and accepted only from 5 to 2000 inclusive.
            if (tam < 5 || tam > 2000) throw new AvisoException("Tamanho entre 5 e 2000 mm.");
            bool fundo = Marcado("ckFundo");

            dynamic doc = Cdr.ExigirDoc();
            dynamic corel = Painel.Corel.App;
            // Both disposable scopes wrap all the drawing, so they are closed even if a step
            // throws.
            using (new Cdr.Mm())
            using (new Cdr.Desfazer("BriveVo: QR Code"))
            {
                dynamic layer = doc.ActiveLayer;
                // Falls back to the page's active layer when the document layer is null, special
                // or not editable.
                try { if (layer == null || layer.IsSpecialLayer || !(bool)layer.Editable) layer = doc.ActivePage.ActiveLayer; } catch { }

                double cx, cy; Cdr.CentroTela(out cx, out cy);
                // Module size in millimetres. For example, 30 mm over 25 modules gives 1.2 mm per
                // module.
                double mod = tam / q.Tamanho;
                // Module rows grow downward while document y grows upward, so y1 is the top edge
                // and row coordinates are subtracted from it. At 30 mm the top-left corner is
                // (cx−15, cy+15).
                double x0 = cx - tam / 2, y1 = cy + tam / 2;
                dynamic shape;
                try { shape = doc.CreateCurve(); }
                catch { shape = corel.CreateCurve(doc); }
                foreach (List<int[]> poly in q.Contornos())
                {
                    dynamic sp = shape.CreateSubPath(x0 + poly[0][0] * mod, y1 - poly[0][1] * mod);
                    for (int i = 1; i < poly.Count; i++) sp.AppendLineSegment(x0 + poly[i][0] * mod, y1 - poly[i][1] * mod);
                    // Appending the first point again closes the outline geometrically before it
                    // is marked closed.
                    sp.AppendLineSegment(x0 + poly[0][0] * mod, y1 - poly[0][1] * mod);   // volta ao começo e fecha
                    sp.Closed = true;
                }
                dynamic pintura = layer.CreateCurve(shape);
                pintura.Fill.ApplyUniformFill(corel.CreateCMYKColor(0, 0, 0, 100));   // preto puro
                pintura.Outline.SetNoOutline();
                try { pintura.Name = "QR Code"; } catch { }
                dynamic pintado = pintura;
                if (fundo)
                {
                    double b = 4 * mod;   // quietude: quatro módulos de branco em volta
                    // The rectangle is given by its lower-left corner, width and height. With mod
                    // 1.2 the margin b is 4.8 mm, so the square measures 39.6 mm.
                    dynamic quadro = layer.CreateRectangle2(x0 - b, y1 - tam - b, tam + 2 * b, tam + 2 * b);
                    quadro.Fill.ApplyUniformFill(corel.CreateCMYKColor(0, 0, 0, 0));   // branco puro
                    quadro.Outline.SetNoOutline();
                    // The background is put behind the code before both are grouped.
                    quadro.OrderBackOf(pintura);
                    dynamic grupo = corel.CreateShapeRange(); grupo.Add(quadro); grupo.Add(pintura);
                    pintado = grupo.Group();
                    try { pintado.Name = "QR Code"; } catch { }
                }
                // Only the newly drawn result is left selected, whether that is the group or the
                // bare curve.
                doc.ClearSelection();
                pintado.Selected = true;
            }
            Aviso("QR Code de " + Ui.N(tam) + " mm no CorelDRAW.", true);
        }
    }
}
